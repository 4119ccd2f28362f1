// Stand-in for the Unity engine (UnityEngine.UI.Text): holds its text, font and style; its preferred size is measured
// from the text (a fixed advance for each character, wrapped to the rect's width); draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        /// <summary>
        /// Unity falls back to the material's texture and then the base graphic's when the font
        /// gives none; this gives null instead.
        /// </summary>
        public override Texture mainTexture { get { return m_Font != null ? m_Font.material != null ? m_Font.material.mainTexture : null : null; } }

        Vector2 rectSize { get { return rectTransform != null ? rectTransform.rect.size : Vector2.zero; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unity sets scaleFactor from the canvas's pixelsPerUnit and passes the rect's pivot;
            // here scaleFactor is fixed at 1 and no pivot is given.
            return new TextGenerationSettings
            {
                generationExtents = extents, font = m_Font, fontSize = m_FontSize, fontStyle = m_FontStyle, lineSpacing = m_LineSpacing,
                richText = m_RichText, textAnchor = m_Alignment, alignByGeometry = m_AlignByGeometry, color = color,
                horizontalOverflow = m_HorizontalOverflow, verticalOverflow = m_VerticalOverflow, resizeTextForBestFit = m_BestFit,
                resizeTextMinSize = m_MinSize, resizeTextMaxSize = m_MaxSize, scaleFactor = 1f, updateBounds = true, generateOutOfBounds = true
            };
        }

        public virtual float preferredWidth { get { return new TextGenerator().GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)); } }
        public virtual float preferredHeight { get { return new TextGenerator().GetPreferredHeight(text, GetGenerationSettings(new Vector2(rectSize.x, 0f))); } }

        public override void SetNativeSize()
        {
            if (rectTransform != null) rectTransform.sizeDelta = new Vector2(preferredWidth, preferredHeight);
        }
    }
}
