/*
 * Landing target for the slingshot. It supplies the pivot and center point the shooter uses to
 * choose it, pulses with fade and scale tweens while highlighted, and holds the criteria that
 * grade a landing by distance.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Util;
using DG.Tweening;

namespace Selririx.Pocoran.Controller
{
    public class SlingshotTarget : CustomMonoBehaviour
    {
        [SerializeField]
        private GameObject pivot;

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private List<SlingshotCriteria> slingshotCriteriaList;

        [SerializeField]
        private bool useFadeEffect = true;

        [SerializeField]
        private bool useScaleEffect = true;

        public GameObject Pivot
        {
            get
            {
                // Falls back to this object when no pivot is assigned.
                return pivot != null ? pivot : gameObject;
            }
        }

        public List<SlingshotCriteria> SlingshotCriteriaList
        {
            get
            {
                return slingshotCriteriaList;
            }
        }

        DG.Tweening.Tweener _fadeEffectTweener;
        DG.Tweening.Tweener _scaleEffectTweener;

        public Vector2 GetCenterPoint(Vector2 origin)
        {
            // Midpoint between the launch origin and the pivot; origin (0,0) and pivot (4,2) give
            // (2,1).
            return (origin + (Vector2)Pivot.transform.position) / 2;
        }

        public void PlaySelectedEffect()
        {
            if (useFadeEffect)
            {

                // Alpha tweens to 0 over 0.5 s and back, repeating until StopSelectedEffect kills
                // it.
                _fadeEffectTweener = spriteRenderer.DOFade(0, 0.5f).SetEase(DG.Tweening.Ease.InSine).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            }

            if (useScaleEffect)
            {
                var max = Vector3.one * 1.2f;
                // Scale pulses to 1.2 and back every 0.8 s.
                _scaleEffectTweener = spriteRenderer.transform.DOScale(max, 0.8f).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            }
        }

        public void StopSelectedEffect()
        {
            if (useFadeEffect)
            {
                // Alpha and scale are set back to their resting values in the same call that kills
                // the tweens, so a stopped highlight returns to the resting look.
                spriteRenderer.SetColorA(1);

                if (_fadeEffectTweener != null)
                {
                    _fadeEffectTweener.Kill();
                }
            }

            if (useScaleEffect)
            {
                spriteRenderer.transform.localScale = Vector3.one;

                if (_scaleEffectTweener != null)
                {
                    _scaleEffectTweener.Kill();
                }
            }
        }

    }

    [System.Serializable]
    public class SlingshotCriteria
    {
        public int rank;
        public float distance;
        public string description;
        public string apiParameter;

        /// <summary>
        /// Determines whether this instance is satisfy the specified currentDistance.
        /// 
        /// </summary>
        /// <returns><c>true</c> if this instance is satisfy the specified currentDistance; otherwise, <c>false</c>.</returns>
        /// <param name="currentDistance">Current distance.</param>
        public bool IsSatisfy(float currentDistance)
        {
            // A distance strictly below the threshold passes. With a threshold of 1.5, a landing
            // 1.0 away qualifies and one 1.5 away does not.
            return distance > currentDistance;
        }
    }

}
