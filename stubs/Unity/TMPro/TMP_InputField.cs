// Stand-in for TextMesh Pro's TMP_InputField and TMP_Dropdown (part of the Unity engine's packages, which can't run here).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A text box; setting text to a new value raises onValueChanged (the player's "type" command sets it).</summary>
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private TMP_Text m_TextComponent;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>The hint shown while empty (a TMP_Text).</summary>
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text != value)
                {
                    m_Text = value;
                    if (m_TextComponent != null)
                    {
                        m_TextComponent.text = value;
                    }
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>Nothing to do: there is no keyboard focus here.</summary>
        public void ActivateInputField()
        {
        }
    }

    /// <summary>A drop-down list; setting value (clamped to the options) to a new index raises onValueChanged.</summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private TMP_Text m_CaptionText;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        public int value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
                if (m_Value != value)
                {
                    m_Value = value;
                    RefreshShownValue();
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options)
            {
                m_Options.Add(new OptionData(o));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
            }
        }
    }
}
