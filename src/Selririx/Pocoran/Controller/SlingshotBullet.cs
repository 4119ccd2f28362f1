/*
 * Visual and physics shell of one slingshot shot. Initialize picks a random attribute that sets
 * the sprites, tint and distance scaling, and prepares the isometric rigidbody the shooter drives
 * each fixed step. SetOrder places the front and back sprites around a base sorting order, and
 * EnableTrail switches on the trail for the flight.
 */
using Selririx.Framework;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class SlingshotBullet : CustomMonoBehaviour
    {
        /// <summary>
        /// Attribute pool; appearanceRatio acts as a cumulative threshold on a 0 to 100 scale.
        /// </summary>
        [SerializeField]
        private List<SlingshotBulletAttribute> bulletAttributes;

        [SerializeField]
        private SpriteRenderer spriteRendererFront;

        [SerializeField]
        private SpriteRenderer spriteRendererBack;

        [SerializeField]
        private new Animation animation;

        /// <summary>
        /// The front sprite sits 40 orders above the base and the back sprite 40 below; base -235
        /// gives -195 and -275.
        /// </summary>
        [SerializeField]
        private int frontOrderOffset = 40;

        [SerializeField]
        private int backOrderOffset = -40;

        [SerializeField]
        private TrailRenderer trailRenderer;

        [SerializeField]
        private RigidbodyIsometoric rigidbodyIsometoric;

        public RigidbodyIsometoric RigidbodyIsometoric { get { return rigidbodyIsometoric; } }

        SlingshotBulletAttribute _selected;

        public SlingshotBulletAttribute BulletAttribute { get { return _selected; } }

        public void Initialize()
        {
            // Draws an integer from 0 to 99, sorts attributes by ascending ratio and takes the
            // first whose ratio is at least the draw. Ratios 30 and 100 pick the first for draws
            // 0–30 and the second for 31–99. A draw above every ratio matches no entry.
            var range = 100;
            var randomValue = UnityEngine.Random.Range(0, range);
            var list = bulletAttributes.OrderBy(e => e.appearanceRatio);
            _selected = list.ToList().Find(e => e.appearanceRatio >= randomValue);

            SetBullet(_selected);

            if (rigidbodyIsometoric != null)
            {
                rigidbodyIsometoric.Initialize();
            }
        }

        public void PlayAnimation()
        {
            // Nothing plays without an Animation component or an animation name.
            if (animation == null || _selected.animationName.IsNullOrEmpty())
            {
                return;
            }
            animation.Play(_selected.animationName);
        }

        public void SetOrder(int baseOrder, string layerName = null)
        {
            if (spriteRendererFront != null)
            {
                // A null or empty layer keeps the current sorting layer and only changes the
                // order.
                if (!layerName.IsNullOrEmpty())
                {
                    spriteRendererFront.sortingLayerName = layerName;
                }
                spriteRendererFront.sortingOrder = baseOrder + frontOrderOffset;
            }

            if (spriteRendererBack != null)
            {
                if (!layerName.IsNullOrEmpty())
                {
                    spriteRendererBack.sortingLayerName = layerName;
                }
                spriteRendererBack.sortingOrder = baseOrder + backOrderOffset;
            }
        }

        public void EnableTrail()
        {
            if (trailRenderer != null)
            {
                trailRenderer.enabled = true;
            }
        }

        private void SetBullet(SlingshotBulletAttribute attribute)
        {
            if (attribute.spriteFront != null)
            {
                spriteRendererFront.sprite = attribute.spriteFront;
            }

            if (attribute.spriteBack != null)
            {
                spriteRendererBack.sprite = attribute.spriteBack;
            }

            // The tint is applied to both sprites every time. Sprites are only swapped when the
            // attribute supplies them; otherwise the prefab's sprite is kept.
            spriteRendererFront.color = attribute.colorAdjustValue;
            spriteRendererBack.color = attribute.colorAdjustValue;
        }
    }

    [Serializable]
    public class SlingshotBulletAttribute
    {
        public Sprite spriteFront;

        public Sprite spriteBack;

        public string animationName;

        /// <summary>
        /// The default of 100 makes an entry match every draw.
        /// </summary>
        public int appearanceRatio = 100;

        /// <summary>
        /// Multiplies the pull vector into both the launch force and the previewed arc.
        /// </summary>
        public float distanceAdjustValue = 1;

        public float speedAdjustValue = 1;

        public Color colorAdjustValue = Color.white;
    }
}
