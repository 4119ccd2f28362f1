/*
 * Keeps one tutorial pointer finger per navigation target and shows at most one at a time. A
 * NaviComponent registers through Add, whose coroutine waits until Init has loaded the current
 * scene's finger definitions. It then instantiates a UI or world finger prefab for the first
 * definition whose target id matches and parents it to the component. Each add or remove pushes
 * into a subject throttled to 0.25 seconds, so a burst of changes collapses into one InnerRefresh
 * that shows only one highest-priority active finger. ReceiveEventKey carries out string commands
 * from finger definitions: camera focus, flowerbed display, and tutorial update or end.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;

namespace Selririx.Pocoran.Manager
{
    public class TutorialFingerManager : SingletonMonoBehaviour<TutorialFingerManager>
    {
        public const string fingerPathUI = "Prefabs/Tutorial/UINaviFinger";
        public const string fingerPathWorld = "Prefabs/Tutorial/SpriteNaviFinger";

        /// <summary>
        /// Every registered target, including ones with no matching definition; Init rebuilds
        /// fingers from this list.
        /// </summary>
        public List<NaviComponent> navis = new List<NaviComponent>();
        /// <summary>
        /// Holds only targets that received a finger; the values are instantiated prefabs,
        /// destroyed by Remove and DestroyFingers.
        /// </summary>
        public Dictionary<NaviComponent, NaviFingerBase> fingers = new Dictionary<NaviComponent, NaviFingerBase>();
        /// <summary>
        /// Null until Init runs; IsInit, and so every pending InnerAdd, waits on this.
        /// </summary>
        public List<NaviFingerModel> infos;

        public const string EventKeyFocus = "focus:";
        public const string EventKeyShowFlowerbed = "show_flowerbed";
        public const string EventKeyTutorial = "tutorial:";

        private float checkTime;

        public bool IsInit()
        {
            return infos != null;
        }
        /// <summary>
        /// Carries the IsInit result from each refresh request; only true values reach
        /// InnerRefresh.
        /// </summary>
        Subject<bool> refresh = new Subject<bool>();

        protected override void Awake()
        {
            base.Awake();

            // Throttle emits only after 0.25 s with no new value, so ten Add calls in one frame
            // lead to a single refresh. AddTo ends the subscription with this object.
            refresh
                .Throttle(System.TimeSpan.FromSeconds(0.25f))
                .Subscribe(initialized =>
                {
                    if (initialized)
                    {
                        InnerRefresh();
                    }
                })
                .AddTo(this);

            checkTime = 1.0f;
        }

        /// <summary>
        /// Loads the definitions for the new package, drops the old fingers and re-adds every known
        /// target; because infos is now set, each re-add proceeds without waiting for another Init.
        /// </summary>
        public void Init(StoryPackageModel package)
        {
            infos = package.GetCurrentSceneFingers();

            // Destroy takes effect at frame end; Clear removes the keys so that InnerAdd builds
            // new fingers instead of skipping these navis.
            DestroyFingers();
            fingers.Clear();

            foreach (var navi in navis)
            {
                Add(navi);
            }
        }

        public void Add(NaviComponent navi)
        {
            StartCoroutine(InnerAdd(navi));
        }

        /// <summary>
        /// A navi added before the first Init waits here; navis and fingers change only after the
        /// wait.
        /// </summary>
        private IEnumerator InnerAdd(NaviComponent navi)
        {
            yield return new WaitUntil(IsInit);

            navis.AddIfNotExists(navi);

            // A navi that already has a finger is left alone, so a duplicate Add creates nothing.
            if (!fingers.ContainsKey(navi))
            {
                foreach (var info in infos)
                {
                    // Only the first matching definition is used; the break skips any later
                    // matches.
                    if (info.TargetId == navi.targetId)
                    {
                        NaviFingerBase prefab;
                        // World navis get the sprite finger and the rest get the UI finger; the
                        // instance is placed at the navi's local origin with unit scale.
                        if (navi.isWorldBehaviour)
                        {
                            prefab = Instantiate(Resources.Load<NaviFingerBase>(fingerPathWorld));
                        }
                        else
                        {
                            prefab = Instantiate(Resources.Load<NaviFingerBase>(fingerPathUI));
                        }
                        fingers[navi] = prefab;
                        prefab.transform.SetParent(navi.transform);
                        prefab.transform.localPosition = Vector3.zero;
                        prefab.transform.localScale = Vector3.one;
                        navi.finger = prefab;
                        prefab.SetNaviComponent(navi);
                        prefab.Init(info);
                        RefreshFingerStatus();
                        break;
                    }
                }
            }
        }

        public void RefreshFingerStatus()
        {
            refresh.OnNext(IsInit());
        }

        private void InnerRefresh()
        {
            // The first pass finds the highest Priority among fingers whose target is active in
            // the hierarchy and enabled. It stays -1 when none qualifies, and then no finger is
            // shown.
            int maxVal = -1;

            foreach (var slider in fingers)
            {
                if (slider.Key == null || slider.Value == null)
                {
                    continue;
                }

                if (slider.Key.gameObject.activeInHierarchy && slider.Value.IsEnable)
                {
                    maxVal = Mathf.Max(slider.Value.info.Priority, maxVal);
                }
            }

            NaviFingerBase showFinger = null;

            // maxValを参照してSlider設定
            foreach (var slider in fingers)
            {
                if (slider.Key != null && slider.Key.gameObject.activeInHierarchy
                    && slider.Value.IsEnable && slider.Value.info.Priority == maxVal)
                {
                    var updatePackage = ApplicationMonoBehaviour<UserDataManager>
                        .Instance.GetStory(104);

                    // In story 101 package 1010006 or story 104 package 1040003, the first
                    // top-priority natural_ target is chosen unless the one whose model sits at x
                    // -6, y -2 comes up, which then takes over; any other top-priority target
                    // simply replaces the choice.
                    if (Tutorial.Is(101, 1010006)
                        || (updatePackage.PackageId == 1040003))
                    {
                        if (slider.Value.info.targetId.StartsWith("natural_"))
                        {
                            var natural = slider.Key.GetComponent<NaturalObjectController>();
                            if (showFinger == null || natural.model.x == -6 && natural.model.y == -2)
                            {
                                showFinger = slider.Value;
                            }
                        }
                        else
                        {
                            showFinger = slider.Value;
                        }
                    }
                    else
                    {
                        // Outside those cases, the last top-priority finger in dictionary order
                        // wins.
                        showFinger = slider.Value;
                    }
                }

                // Every finger is hidden during the loop, so after it only the chosen one is
                // shown.
                slider.Value.TextureEnable(false);
            }

            if (showFinger != null)
            {
                showFinger.TextureEnable(true);
            }
        }

        /// <summary>
        /// Does nothing before Init; after that it drops the navi and destroys its finger, if any.
        /// </summary>
        public void Remove(NaviComponent navi)
        {
            if (!IsInit() || navi == null)
            {
                return;
            }
            navis.Remove(navi);
            if (fingers.ContainsKey(navi))
            {
                var finger = fingers[navi];
                fingers.Remove(navi);
                if (finger != null)
                {
                    Destroy(finger.gameObject);
                }
            }
            RefreshFingerStatus();
        }

        /// <summary>
        /// Destroys the finger objects but keeps the dictionary keys; Init clears them right after
        /// this call.
        /// </summary>
        public void DestroyFingers()
        {
            foreach (var finger in fingers)
            {
                if (finger.Value != null)
                {
                    Destroy(finger.Value.gameObject);
                }
            }
        }

        /// <summary>
        /// Keys are tested in order with Contains, so a key is handled by the first prefix it
        /// includes. Example: "focus:natural_3" moves the camera to the navi whose targetId is
        /// natural_3, passing 1f to Move.
        /// </summary>
        public void ReceiveEventKey(NaviFingerModel finger, string key)
        {
            if (key.Contains(EventKeyFocus))
            {
                var targetId = key.Replace(EventKeyFocus, string.Empty);
                var target = navis.Find(a => a.targetId == targetId);
                if (target != null)
                {
                    CameraMoveManager.Instance.Move(target.transform.position, 1f);
                }
            }
            else if (key.Contains(EventKeyShowFlowerbed))
            {
                TutorialStoryManager.Instance.IsShowFlowerbed = true;
            }
            else if (key.Contains(EventKeyTutorial))
            {
                var val = key.Replace(EventKeyTutorial, string.Empty);
                // update and end are tested separately, so a key containing both runs both. update
                // reaches a brain only in the field, GardenShop and Garden scenes.
                if (val.Contains("update"))
                {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                    if (scene.name == "field")
                    {
                        SingletonMonoBehaviour<OutingBrain>.Instance.UpdateTutorial();
                    }
                    else if (scene.name == "GardenShop")
                    {
                        SingletonMonoBehaviour<GardenShopBrain>.Instance.UpdateTutorial();
                    }
                    else if (scene.name == "Garden")
                    {
                        SingletonMonoBehaviour<GardenBrain>.Instance.UpdateTutorial(false);
                    }
                }
                if (val.Contains("end"))
                {
                    TutorialStoryManager.Instance.ReceiveNormalStoryKey("tutorial:end", () => { });
                }
            }
        }

    }
}
