/*
 * Places a pointer sprite at a world position with unit scale, either when called or on Start at
 * the serialized pivot position.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 逃走ポインター.
    /// </summary>
    public class OutingPointer : CustomMonoBehaviour
    {
        /// <summary>
        /// ポインタースプライト.
        /// </summary>
        [SerializeField]
        private SpriteRenderer pointerSprite;

        /// <summary>
        /// プロパティ.
        /// </summary>
        public SpriteRenderer PointerSprite
        {
            get { return pointerSprite; }
        }

        /// <summary>
        /// 初期化を自動で行うかのフラグ.
        /// </summary>
        [SerializeField]
        private bool isAutoInit;

        /// <summary>初期化位置.</summary>
        [SerializeField]
        private Vector2 pivotPosition = Vector2.zero;

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            // With isAutoInit off, nothing moves the pointer until Initialize is called from
            // elsewhere.
            if (isAutoInit)
            {
                Initialize(pivotPosition);
            }
        }

        /// <summary>
        /// 逃走ポインターの初期化.
        /// </summary>
        /// <param name="position">初期化位置.</param>
        public void Initialize(Vector2 position)
        {
            // The Vector2 sets z to 0, and the scale is reset so a pointer scaled earlier starts
            // again from its normal size.
            gameObject.transform.position = position;
            gameObject.transform.localScale = Vector3.one;
        }
    }
}
