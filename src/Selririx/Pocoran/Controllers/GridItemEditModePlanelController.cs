/*
 * Slides an edit panel between two anchored positions: a long press on the target's renderer
 * slides it in when not in edit mode, and the back button slides it out when in edit mode. Each
 * slide is a coroutine that moves the panel from where it currently is along an animation curve
 * over a fixed duration, then snaps to the end point and flips isInEditMode, so the mode changes
 * only once a slide finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public class GridItemEditModePlanelController : MonoBehaviour
    {
        public GameObject moveTarget;
        public RectTransform itemEditPanelRect;
        public Vector2 inPosition;
        public Vector2 outPosition;
        public float duration = 0.15f;
        public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public bool isInEditMode;
        public Button backButton;

        private void Start()
        {
            // タップ時の移動処理
            var renderer = moveTarget.GetComponent<Renderer>();
            if (renderer == null)
            {
                // Falls back to a renderer in the children when the target has none of its own.
                renderer = moveTarget.GetComponentInChildren<Renderer>();
            }
            renderer.OnLongRendererDownAsObservable().Subscribe(_ =>
            {
                Debug.Log("アイテム移動モードに変更する isInEditMode "+isInEditMode);
                if (!isInEditMode)
                {
                    SlideIn();
                }
            }).AddTo(this);

            backButton.OnClickAsObservable().Subscribe(_ =>
            {
                Debug.Log("modoru ");
                if (isInEditMode)
                {
                    SlideOut();
                }

            }).AddTo(this);
        }

        public void SlideIn()
        {
            StartCoroutine(StartSlidePanel(true));
        }

        public void SlideOut()
        {
            StartCoroutine(StartSlidePanel(false));
        }

        private IEnumerator StartSlidePanel(bool isSlideIn)
        {
            float startTime = Time.time;
            Vector2 startPos = itemEditPanelRect.anchoredPosition;
            Vector2 moveDistance;
            if (isSlideIn)
            {
                // Distance is taken from the current position, so a slide begun mid-way still ends
                // exactly at the target.
                moveDistance = inPosition - startPos;
            }
            else
            {
                moveDistance = outPosition - startPos;
            }

            while ((Time.time - startTime) < duration)
            {
                // With duration 0.15 and the default linear curve, 0.075 seconds in gives
                // Evaluate(0.5) = 0.5, placing the panel halfway along moveDistance.
                var movePerFrame = moveDistance * animCurve.Evaluate((Time.time - startTime) / duration);
                itemEditPanelRect.anchoredPosition = startPos + movePerFrame;
                yield return 0;
            }

            // Snaps to the end point because the loop exits before the curve is sampled at 1.
            itemEditPanelRect.anchoredPosition = startPos + moveDistance;

            isInEditMode = ! isInEditMode;
        }
    }
}
