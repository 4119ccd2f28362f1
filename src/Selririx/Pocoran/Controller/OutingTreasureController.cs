/*
 * Runs a treasure pickup that can sit at a random preset point and shows a particle effect only
 * while the player, or the main camera, is near it. A random-location object starts a coroutine
 * after base initialization. The coroutine moves the object to one of the preset points, builds
 * the particle as a hidden child and starts a repeating check. OnRecastStart and OnRecastEnd turn
 * the collider off and on, and that check uses the collider's state to tell an active treasure
 * from a recasting one. When the check sees the collider off while the particle is showing, it
 * hides the particle and moves the treasure to a new random point.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UniRx;

using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;

using Selririx.Pocoran.Managers.Outing;
using Selririx.Framework;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
    public class OutingTreasureController : OutingFoodController
    {

        [SerializeField]
        private List<Vector3> randomPoints;
        [SerializeField]
        private Collider2D collider;
        [SerializeField]
        float distance = 5f;
        [SerializeField]
        float checkSpan = 1f;
        [SerializeField]
        private GameObject particlePrefab;
        GameObject particleInstance;
        [SerializeField]
        private long addParticleOrder = 30;
        [SerializeField]
        private bool usePlayer = true;


        /// <summary>
        /// Fixed-location objects get their coordinates set to 999 before base initialization runs.
        /// The random-point coroutine starts only afterwards, so Reposition overrides whatever
        /// position the base call applied.
        /// </summary>
        public override void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
        {
            if (!mappedFieldObject.isRandomLocation)
            {
                mappedFieldObject.x = 999;
                mappedFieldObject.y = 999;
            }
            base.Initialize(parent, fieldObject, mappedFieldObject);
            if (mappedFieldObject.isRandomLocation)
            {
                StartCoroutine(Initialize());
            }
        }


        /// <summary>
        /// This coroutine never yields a value, so the whole body runs in the first step of
        /// StartCoroutine. If any of the four serialized references is missing, it exits and no
        /// particle or check is ever created.
        /// </summary>
        IEnumerator Initialize()
        {

            if (randomPoints == null || randomPoints.Count == 0 || collider == null || particlePrefab == null)
            {
                yield break;
            }

            Reposition();


            particleInstance = Instantiate(particlePrefab);
            particleInstance.transform.SetParent(transform, false);
            particleInstance.transform.localScale = Vector3.one; //ゼロなどのとき用
            particleInstance.SetActive(false);
            UpdateSortingOrderParticle();
            StartParticle();

            // Ticks are skipped until the player manager has a player controller. AddTo ties the
            // subscription to this game object, so it is disposed when the object is destroyed.
            Observable.Interval(TimeSpan.FromSeconds(checkSpan)).Where(_ => SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController != null).Subscribe(_ =>
                {
                    bool isApproach = IsApproach();
                    // A disabled collider means a recast is running. The treasure moves only when
                    // the particle was showing at the moment the recast was detected. If the
                    // player was far away then, the treasure stays where it is.
                    if (collider.enabled)
                    {
                        if (isApproach)
                        {
                            if (!particleInstance.gameObject.activeSelf)
                            {
                                particleInstance.SetActive(true);
                            }
                        }
                        else
                        {
                            if (particleInstance.gameObject.activeSelf)
                            {
                                particleInstance.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        if (particleInstance.gameObject.activeSelf)
                        {
                            particleInstance.SetActive(false);
                            Reposition();
                            // The sorting order depends on the world y, so it must be recomputed
                            // after every move.
                            UpdateSortingOrderParticle();
                        }
                    }
                }
                ).AddTo(gameObject);
        }

        /// <summary>
        /// Disabling the collider is the signal that the interval check in the coroutine reads.
        /// </summary>
        public override void OnRecastStart()
        {
            collider.enabled = false;
        }

        public override void OnRecastEnd()
        {
            collider.enabled = true;
        }


        void Reposition()
        {
            Vector3 pos = randomPoints.GetRandom();
            gameObject.transform.SetPositionXY(pos.x, pos.y);
        }


        /// <summary>
        /// The comparison is strict: with distance 5, a target exactly 5 units away counts as not
        /// near. The camera branch uses Vector2, so z is ignored, while the player branch measures
        /// in 3D.
        /// </summary>
        bool IsApproach()
        {
            if (usePlayer)
            {
                return distance > Vector3.Distance(transform.position, SingletonMonoBehaviour<OutingPlayerManager>.Instance.GetMyPlayerPosition()); //this or player

            }
            else
            {
                return distance > Vector2.Distance(transform.position, Camera.main.transform.position);
            }
        }

        void StartParticle()
        {
            ParticleSystem[] particleSystems = particleInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Play();
            }
        }

        void UpdateSortingOrderParticle()
        {
            ParticleSystem[] particleSystems = particleInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                // Lower objects draw on top. For example, at y = 2.5 the order is -250 + 30 =
                // -220, and at y = -1.234 it is 123.4 + 30, which the cast truncates to 153.
                particleSystem.GetComponent<Renderer>().sortingOrder = (int)(-particleInstance.transform.position.y * 100 + addParticleOrder);
            }
        }
    }
}
