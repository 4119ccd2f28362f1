/*
 * Spawns UI effect prefabs under a shared container and keeps the effect panel shown only while
 * that container holds children. Create parents, resets and relayers each instance, and a
 * 0.1-second poll hides the panel again once every effect has been removed.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class EffectManager : SingletonMonoBehaviour<EffectManager>
    {
        public enum Prefab
        {
            QuestClearEffect,
            QuestGenerationEffect,
            LevelUpEffect
        }

        public const string DefaultPath = "Prefabs/Effect/";

        public RectTransform panel;
        public RectTransform container;
        public RectTransform cover;

        // Use this for initialization
        private void Start()
        {
            // The poll is tied to this component's lifetime through AddTo.
            Observable.Interval(TimeSpan.FromSeconds(0.1))
                .Subscribe(_ => { panel.gameObject.SetActive(container.childCount > 0); })
                .AddTo(this);
        }

        public T Create<T>(T prefab) where T : MonoBehaviour
        {
            var ins = Instantiate(prefab);
            ins.transform.SetParent(container);
            ins.transform.localPosition = Vector3.one;
            ins.transform.localEulerAngles = Vector3.zero;
            ins.transform.localScale = Vector3.one;

            // Shown at once so a new effect is visible before the next poll runs.
            panel.gameObject.SetActive(true);

            ins.gameObject.SetLayerRecursive(gameObject.layer);

            return ins;
        }

        public AnimationController CreateFromResources(Prefab prefab)
        {
            // The enum name becomes the resource path, e.g. Prefab.LevelUpEffect loads
            // "Prefabs/Effect/LevelUpEffect".
            return Create(Resources.Load<AnimationController>(DefaultPath + prefab));
        }
    }
}
