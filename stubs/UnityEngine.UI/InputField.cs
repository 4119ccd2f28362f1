// Stand-in for the Unity engine (UnityEngine.UI.InputField): holds its text (cut to characterLimit) and shows it in its
// text component; setting the text raises onValueChanged when it changes; leaving the field (deactivation or losing the
// selection) raises onEndEdit. Typing comes from StandInPointer.Type. Draws nothing and opens no keyboard.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;

        bool m_Focused;
        int m_Caret;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool isFocused { get { return m_Focused; } }
        public bool wasCanceled { get; private set; }
        public int caretPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, text.Length); } }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            // Only null characters are stripped and the content type is never applied. Unity also
            // strips newlines and tabs from single-line text and checks each character against the
            // content type.
            if (m_LineType == LineType.SingleLine) value = value.Replace("\0", string.Empty);
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) { UpdateLabel(); return; }
            m_Text = value;
            if (m_Caret > m_Text.Length) m_Caret = m_Text.Length;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // The field takes focus at once; Unity only marks it and focuses it on its next
            // update.
            m_Focused = true;
            wasCanceled = false;
            m_Caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !m_Focused) ActivateInputField(); }
        /// <summary>
        /// This is empty here; Unity reads the frame's key events here while the field is focused.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
