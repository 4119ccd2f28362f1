// Stand-in for the Unity engine (UnityEngine.TextGenerator, TextGenerationSettings): measures text without a font: each
// character advances half the font size (ASCII) or the full size (others), lines are 1.15 font sizes high, wrapped to the
// width when wrapping is on. Rich-text tags are not counted.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public sealed class TextGenerator
    {
        static readonly Regex s_Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        readonly List<string> m_Lines = new List<string>();
        Rect m_Extents;

        public TextGenerator() { }

        public int lineCount { get { return m_Lines.Count; } }
        public int fontSizeUsedForBestFit { get; private set; }

        static float Advance(char c, int size) { return c < 0x80 ? size * 0.5f : size; }
        static float LineHeight(TextGenerationSettings s) { return Mathf.Max(1, s.fontSize) * 1.15f * (s.lineSpacing == 0f ? 1f : s.lineSpacing); }

        static List<string> Lines(string text, TextGenerationSettings s)
        {
            var result = new List<string>();
            text = text ?? string.Empty;
            if (s.richText) text = s_Tags.Replace(text, "");
            float width = s.generationExtents.x;
            bool wrap = s.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
            foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (!wrap) { result.Add(raw); continue; }
                int start = 0, lastSpace = -1;
                float w = 0f;
                for (int i = 0; i < raw.Length; i++)
                {
                    if (raw[i] == ' ') lastSpace = i;
                    w += Advance(raw[i], s.fontSize);
                    if (w > width && i > start)
                    {
                        int cut = lastSpace > start ? lastSpace + 1 : i;
                        result.Add(raw.Substring(start, cut - start));
                        start = cut; lastSpace = -1; w = 0f;
                        for (int j = start; j <= i; j++) w += Advance(raw[j], s.fontSize);
                    }
                }
                result.Add(raw.Substring(start));
            }
            return result;
        }

        static float Width(string line, int size) { float w = 0f; foreach (var c in line) w += Advance(c, size); return w; }

        /// <summary>
        /// resizeTextForBestFit is ignored, so the size is never shrunk, fontSizeUsedForBestFit
        /// just repeats settings.fontSize, and the call returns true even when the lines overflow
        /// the extents.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Lines.Clear();
            m_Lines.AddRange(Lines(str, settings));
            float w = 0f;
            foreach (var l in m_Lines) w = Mathf.Max(w, Width(l, settings.fontSize));
            m_Extents = new Rect(0f, 0f, w, m_Lines.Count * LineHeight(settings));
            fontSizeUsedForBestFit = settings.fontSize;
            return true;
        }


        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            Populate(str, settings);
            return m_Extents.width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return m_Extents.height;
        }

    }
}

namespace UnityEngine
{
    // Stand-in for the Unity engine (text and layout enums, RectOffset, TouchScreenKeyboardType): plain values.
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10 }

    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }
}
