/*
 * A UI graphic that draws _mainTexture and hands a second alpha texture and an inverted range
 * value to shader properties of its material. Start pushes the serialized values; later changes go
 * through AlphaRange or SetAlphaTexture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.UI
{
    public class CombineCutoutAlphaImage : Graphic
    {
        public override Texture mainTexture
        {
            get { return _mainTexture; }
        }

        [SerializeField]
        private Texture _mainTexture;

        [SerializeField]
        private Texture alphaTexture;

        public float AlphaRange
        {
            get { return alphaRange; }
            set
            {
                alphaRange = value;
                UpdateAlphaRange(alphaRange);
            }
        }

        [Range(0f, 1f)]
        [SerializeField]
        private float alphaRange;

        protected override void Start()
        {
            base.Start();

            SetAlphaTexture(alphaTexture);
            UpdateAlphaRange(alphaRange);
        }

        private void UpdateAlphaRange(float range)
        {
            // The value is inverted before it reaches the shader, so 0.25 is sent as 0.75; the
            // setter does not clamp, unlike the inspector slider.
            material.SetFloat("_AlphaRange", 1f - range);
        }

        public void SetAlphaTexture(Texture texture)
        {
            material.SetTexture("_AlphaTex", texture);
        }
    }
}
