/*
 * Plays the fishing float's skeleton animations, each named kind plus phase. Throw shows the
 * object, hides the caught item and plays the throw once. Hit loops, and End plays once and then
 * calls its callback. When the skeleton or item renderer is missing, the callbacks run at once so
 * calling flows still go on. CatchItem grows the item sprite from zero to full size over
 * catchDuration, and the sorting order always draws the item one above the float.
 */
using System;
using DG.Tweening;
using Selririx.Framework;
using UnityEngine;
using static Selririx.Pocoran.Models.ActionPoint;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 釣りのウキ: 投げ・当たり・終わりのアニメーションと釣れたアイテムの表示
    /// </summary>
    public class FishingFloatController : CustomMonoBehaviour
    {
        [SerializeField]
        SkeletonAnimation skeletonAnimation;

        [SerializeField]
        Transform floatTransform;

        [SerializeField]
        SpriteRenderer itemRenderer;

        /// <summary>
        /// Position for the left-down direction; other directions mirror its x and y.
        /// </summary>
        [SerializeField]
        Vector3 downPosition = new Vector3(-1.5f, -0.75f, 0f);

        /// <summary>
        /// Seconds the caught item takes to grow to full scale.
        /// </summary>
        [SerializeField]
        float catchDuration = 0.5f;

        // アニメーション名は 種類 + 段階 (例: "Rare" + "_Hit")
        [SerializeField]
        string normalKind = "Normal";
        [SerializeField]
        string rareKind = "Rare";
        [SerializeField]
        string superRareKind = "SuperRare";
        [SerializeField]
        string throwPhase = "_Throw";
        [SerializeField]
        string hitPhase = "_Hit";
        [SerializeField]
        string endPhase = "_End";

        /// <summary>
        /// Falls back to this object's transform when no float transform is assigned.
        /// </summary>
        public Transform FloatTransform { get { return floatTransform != null ? floatTransform : transform; } }

        public void NormalThrow() { Throw(normalKind); }
        public void RareThrow() { Throw(rareKind); }
        public void SuperRareThrow() { Throw(superRareKind); }

        /// <summary>
        /// Hit animations loop until another animation replaces them.
        /// </summary>
        public void NormalHit() { Play(normalKind + hitPhase, true, null); }
        public void RareHit() { Play(rareKind + hitPhase, true, null); }
        public void SuperRareHit() { Play(superRareKind + hitPhase, true, null); }

        public void NormalEnd(Action onComplete) { Play(normalKind + endPhase, false, onComplete); }
        public void RareEnd(Action onComplete) { Play(rareKind + endPhase, false, onComplete); }
        public void SuperRareEnd(Action onComplete) { Play(superRareKind + endPhase, false, onComplete); }

        void Throw(string kind)
        {
            gameObject.SetActive(true);
            // Hides any item left from an earlier catch before the new throw.
            if (itemRenderer != null) itemRenderer.enabled = false;
            Play(kind + throwPhase, false, null);
        }

        void Play(string animationName, bool loop, Action onComplete)
        {
            // Without a skeleton the completion callback runs immediately.
            if (skeletonAnimation == null)
            {
                if (onComplete != null) onComplete();
                return;
            }
            skeletonAnimation.SetAnimation(animationName, loop, onComplete);
        }

        /// <summary>
        /// 釣れたアイテムをウキの上に出す
        /// </summary>
        public void CatchItem(Sprite itemSprite, Action onCompleted)
        {
            if (itemRenderer == null)
            {
                if (onCompleted != null) onCompleted();
                return;
            }
            itemRenderer.sprite = itemSprite;
            itemRenderer.enabled = true;
            // Starts from zero scale; with the default 0.5, it reaches full size after half a
            // second, then onCompleted runs.
            itemRenderer.transform.localScale = Vector3.zero;
            itemRenderer.transform.DOScale(Vector3.one, catchDuration).OnComplete(() =>
            {
                if (onCompleted != null) onCompleted();
            });
        }

        /// <summary>
        /// Hides the item and deactivates the float; Throw activates it again.
        /// </summary>
        public void Disable()
        {
            if (itemRenderer != null) itemRenderer.enabled = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys the whole GameObject, not just this component.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(gameObject);
        }

        public void SetSortingOrder(int sortingOrder)
        {
            if (skeletonAnimation != null)
            {
                var meshRenderer = skeletonAnimation.GetComponent<MeshRenderer>();
                if (meshRenderer != null) meshRenderer.sortingOrder = sortingOrder;
            }
            // Example: order 10 puts the skeleton at 10 and the item at 11.
            if (itemRenderer != null) itemRenderer.sortingOrder = sortingOrder + 1;
        }

        public void SetSkin(string skinName)
        {
            if (skeletonAnimation != null) skeletonAnimation.skeleton.SetSkin(skinName);
        }

        /// <summary>
        /// 向きに合わせてウキの落ちる位置を決める (downPosition は左下向きの位置)
        /// </summary>
        public void SetDirectionAndDownPos(Direction direction)
        {
            // Example: with the default (-1.5, -0.75, 0), RightUp gives (1.5, 0.75, 0), RightDown
            // gives (1.5, -0.75, 0), and LeftDown or any other value keeps the default.
            var right = direction == Direction.RightUp || direction == Direction.RightDown;
            var up = direction == Direction.LeftUp || direction == Direction.RightUp;
            FloatTransform.localPosition = new Vector3(right ? -downPosition.x : downPosition.x, up ? -downPosition.y : downPosition.y, downPosition.z);
        }
    }
}
