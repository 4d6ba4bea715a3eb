// Stand-in for TextMeshPro (TMPro): texts, font assets, the input field and the dropdown.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, MidlineLeft, BottomLeft, BottomRight }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public float lineSpacing;

        /// <summary>
        /// Empty here; in TextMesh Pro it regenerates the text mesh and its text info at once.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : FocusableField
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        private string m_Text = "";

        /// <summary>Setting a different text shows it and tells the listeners.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (value == m_Text) return;
                m_Text = value;
                if (textComponent) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText, itemText;
        public RectTransform template;
        public DropdownEvent onValueChanged = new DropdownEvent();
        private int m_Value;

        /// <summary>Choosing another option shows it and tells the listeners.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                // With no options this stub still clamps to 0 and notifies listeners, whereas
                // TextMesh Pro's dropdown returns without any change while playing.
                if (value == m_Value) return;
                SetValueWithoutNotify(value);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            m_Value = Math.Clamp(input, 0, Math.Max(0, options.Count - 1));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText) captionText.text = options.Count > 0 ? options[m_Value].text : "";
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        public void AddOptions(List<string> optionList)
        {
            options.AddRange(optionList.Select(o => new OptionData(o)));
            RefreshShownValue();
        }
    }
}
