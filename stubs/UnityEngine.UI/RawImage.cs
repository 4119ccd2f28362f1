// Stand-in for the Unity engine (UnityEngine.UI.RawImage): holds its texture and uvRect; draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
        /// <summary>
        /// This gives null without a texture; Unity gives a white texture instead.
        /// </summary>
        public override Texture mainTexture { get { return m_Texture; } }

        public override void SetNativeSize()
        {
            var t = mainTexture;
            if (t == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(t.width * uvRect.width, t.height * uvRect.height);
        }
    }
}
