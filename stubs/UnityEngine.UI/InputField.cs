// Stand-in for UnityEngine.UI.InputField (Unity UI): a text field; text is filtered by its validation and limit,
// a change fires onValueChanged, and ending an edit fires onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        // Digit (digits only) is not in stock uGUI; the code uses it as TextMeshPro's input field has it.
        public enum CharacterValidation { None, Integer, EmailAddress, Digit }

        public enum InputType { Standard, AutoCorrect, Password }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        const string EmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] float m_CaretBlinkRate = 0.85f;
        [SerializeField] int m_CaretWidth = 1;
        [SerializeField] bool m_HideMobileInput;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool focused;

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public TouchScreenKeyboardType keyboardType { get { return m_KeyboardType; } set { m_KeyboardType = value; } }
        public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
        public float caretBlinkRate { get { return m_CaretBlinkRate; } set { m_CaretBlinkRate = value; } }
        public int caretWidth { get { return m_CaretWidth; } set { m_CaretWidth = value; } }
        public bool shouldHideMobileInput { get { return m_HideMobileInput; } set { m_HideMobileInput = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused { get { return focused; } }

        // A new value keeps the characters the validation allows, up to the limit (0: none), and fires onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                if (m_CharacterValidation != CharacterValidation.None)
                {
                    string kept = string.Empty;
                    foreach (char c in v) if (IsValid(kept, c)) kept += c;
                    v = kept;
                }
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                m_Text = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        bool IsValid(string before, char c)
        {
            bool digit = c >= '0' && c <= '9';
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer: return digit || (c == '-' && before.Length == 0);
                case CharacterValidation.Digit: return digit;
                case CharacterValidation.EmailAddress:
                    if (digit || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) return true;
                    if (c == '@') return before.IndexOf('@') == -1;
                    if (c == '.') return !before.EndsWith(".");
                    return EmailSpecialCharacters.IndexOf(c) != -1;
                default: return true;
            }
        }

        // Gives the field focus (an inactive or non-interactable field takes none).
        public void ActivateInputField()
        {
            if (isActiveAndEnabled && interactable) focused = true;
        }

        // Ends the edit of a focused field: focus goes and onEndEdit gets the text.
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
