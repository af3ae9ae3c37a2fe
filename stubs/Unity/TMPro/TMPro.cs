// Stand-in for TextMesh Pro as the scripts use it: texts keep their string, colour, size and style
// (nothing is drawn); the input field and the dropdown keep their value and raise their events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] FontStyles m_fontStyle;

        public virtual string text { get => m_text; set => m_text = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    /// <summary>Focused (taking input) from its selection in the EventSystem, or ActivateInputField,
    /// until it is deselected or DeactivateInputField.</summary>
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_AllowInput;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>0 means no limit; typing stops at the limit.</summary>
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool isFocused => m_AllowInput;

        /// <summary>Null is stored as ""; a change raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (value == m_Text) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
        }

        public void DeactivateInputField() => m_AllowInput = false;

        public virtual void OnSelect(BaseEventData eventData) => ActivateInputField();
        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        void OnDisable() => DeactivateInputField();
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Clamped to the options; ignored while there are none; a change raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (m_Options.Count == 0 || (value = Mathf.Clamp(value, 0, m_Options.Count - 1)) == m_Value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro.SpriteAssetUtilities
{
    // The scripts import this namespace without using it; this enum is the namespace's content.
    public enum SpriteAssetImportFormats { None = 0, TexturePackerJsonArray = 1 }
}
