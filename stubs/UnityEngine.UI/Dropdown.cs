// Stand-in for UnityEngine.UI.Dropdown (Unity UI): a list of options and the chosen index; a new index fires onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // Clamped to the options; ignored when it is the same or there are no options, as in Unity.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        // Shows the chosen option's text in the caption label.
        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : string.Empty;
        }
    }
}
