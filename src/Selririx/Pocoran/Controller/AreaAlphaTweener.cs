/*
 * Pulses the alpha of a set of renderers while a switch notifier reports true, and restores full
 * opacity when it reports false. The tween reads the first renderer's color and writes each step
 * to all renderers, going back and forth between the start alpha and EffectAlpha.
 */
using System;
using Selririx.Framework;
using UnityEngine;
using UniRx;
using System.Collections;
using DG.Tweening;

namespace Selririx.Pocoran.Controller {
    public class AreaAlphaTweener : CustomMonoBehaviour {

        [SerializeField]
        private Renderer[] targetRenderers;

        public float EffectAlpha = 0.25f;
        public float EffectDuration = 0.8f;
        public Ease EffectEase = Ease.Linear;

        private Tweener effectTween;

        private void Start() {
            var input = GetComponent(typeof(ISwitchNotifier)) as ISwitchNotifier;
            if (input != null) {
                input.OnSwitchAsObservable.Subscribe(i => {
                    StartCoroutine(ShowEffect(i));
                }).AddTo(gameObject);
            }
        }

        /// <summary>
        /// ターゲットオブジェクトのアルファを点滅させる・元に戻す
        /// </summary>
        private IEnumerator ShowEffect(bool inArea) {
            if (inArea) {
                // The tween's source color comes from targetRenderers[0], so the array needs at
                // least one entry. SetLoops(-1, Yoyo) repeats forever, so the pulse ends only
                // through Kill in the false branch.
                effectTween = DOTween.ToAlpha(() => { return targetRenderers[0].material.color; }, c => { SetColor(c); }, EffectAlpha, EffectDuration).SetLoops(-1, LoopType.Yoyo).SetEase(EffectEase);
            } else {
                if (effectTween != null) {
                    effectTween.Kill(false);
                }
                effectTween = null;
                // Alpha goes back to 1, not to whatever value it had before the pulse began.
                SetAlpha(1f);
                
            }
            // All the work happens before this single yield, so it takes effect within the
            // StartCoroutine call itself.
            yield return null;
        }

        private void SetColor(Color color) {
            for (var i = 0; i < targetRenderers.Length; i++) {
                var renderer = targetRenderers[i];
                renderer.material.color = color;
            }
        }

        private void SetAlpha(float alpha) {
            for (var i = 0; i < targetRenderers.Length; i++) {
                var renderer = targetRenderers[i];
                var color = renderer.material.color;
                renderer.material.color = new Color(color.r, color.g, color.b, alpha);
            }
        }
    }
}
