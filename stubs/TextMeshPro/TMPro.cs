// Stand-in for TextMesh Pro (TMPro): text components that keep their text, and a dropdown's options and value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        // Clamped to the options; a change raises onValueChanged, as a user's pick does.
        public int value
        {
            get => m_Value;
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
                if (clamped == m_Value) return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
