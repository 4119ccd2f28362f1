/*
 * A clickable collectible. Each mouse press gets one ray test from the main camera through the
 * cursor against the commodity sprite's bounds, and a hit calls Collect. Collect can spawn a
 * particle effect and swap the sprite for an effect image, tweening each toward collectPoint, then
 * schedules the object's destruction.
 */
using System.Collections;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public class CollectibleCommodity : CustomMonoBehaviour
    {
        public long commodityItemId;
        public long quantity;
        public SpriteRenderer commodityImage;
        public SpriteRenderer effectImage;
        public GameObject effectParticlePrefab;
        public Vector3 collectPoint;
        public float effectDelayParam;
        public float effectDurationParam;

        public float effectLifeTime;

        public void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            var mouseDown = this.UpdateAsObservable().Where(_ => Input.GetMouseButtonDown(0));
            var mouseUp = this.UpdateAsObservable().Where(_ => Input.GetMouseButtonUp(0));

            // UpdateAsObservable emits Unit, so Distinct passes only the first frame after a
            // mouse-down. RepeatSafe resubscribes after mouse-up, so the ray test runs once per
            // press.
            this.UpdateAsObservable()
                .SkipUntil(mouseDown)
                .TakeUntil(mouseUp)
                .Distinct()
                .RepeatSafe()
                .Where(_ => commodityImage.bounds.IntersectRay(Camera.main.ScreenPointToRay(Input.mousePosition)))
                .Subscribe(_ => Collect());
        }

        /// <summary>
        /// Toggles the scale every half second, forever, between one and 1.2 times one. Any scale
        /// that is not exactly one is reset to one.
        /// </summary>
        IEnumerator InnerInit()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.5f);

                if (gameObject.transform.localScale == Vector3.one)
                {
                    gameObject.transform.localScale = gameObject.transform.localScale * 1.2f;
                }
                else
                {
                    gameObject.transform.localScale = Vector3.one;
                }
            }
        }

        public void Collect()
        {
            if (effectParticlePrefab != null)
            {
                GameObject effectParticle = Instantiate(effectParticlePrefab) as GameObject;

                // Passing false keeps the prefab's local position as an offset from this object
                // instead of its world position.
                effectParticle.transform.SetParent(gameObject.transform, false);
                iTween.MoveTo(effectParticle, iTween.Hash("x", collectPoint.x, "y", collectPoint.y, "time", effectDurationParam,
                    "delay", effectDelayParam));
            }

            if (effectImage != null)
            {

                commodityImage.gameObject.SetActive(false);
                effectImage.gameObject.SetActive(true);
                iTween.MoveTo(effectImage.gameObject, iTween.Hash("x", collectPoint.x, "y", collectPoint.y, "time", effectDurationParam,
                    "delay", effectDelayParam));

            }

            // Zero means derive the lifetime from the tween. For example, delay 0.2 plus duration
            // 0.5 gives 0.7 seconds, so destruction comes just as the movement ends.
            float lifeTime = effectLifeTime == 0f ? effectDurationParam + effectDelayParam : effectLifeTime;

            Destroy(gameObject, lifeTime);
        }
    }
}
