// Stand-in for TMPro (TextMesh Pro package): text components keeping their text and style, the input field with focus (its text shown in its text component, its whole text selected by the focus, an edit ended by Enter or the focus leaving), and the host's typing hook.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Bold = 1 }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] FontStyles m_fontStyle;

        public virtual string text { get => m_text; set => m_text = value; }
        public void SetText(string sourceText) => text = sourceText;
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_SubMesh : MonoBehaviour { }

    public class TMP_FontAsset : ScriptableObject { }

    public class MaterialReferenceManager
    {
        // No text is drawn, so a registered font is not looked up again.
        public static void AddFontAsset(TMP_FontAsset fontAsset) { }
    }

    public class TMP_InputField : Selectable
    {
        static TMP_InputField s_Focused;

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] UnityEvent<string> m_OnValueChanged = new UnityEvent<string>();
        [SerializeField] UnityEvent<string> m_OnSubmit = new UnityEvent<string>();
        [SerializeField] UnityEvent<string> m_OnEndEdit = new UnityEvent<string>();
        [SerializeField] TMP_Text m_TextComponent;
        bool m_Focused;
        // As TextMeshPro's onFocusSelectAll (on by default): the focus selects the whole text, so what is typed first replaces it.
        bool m_AllSelected;

        internal static TMP_InputField Focused => s_Focused != null && s_Focused.m_Focused && s_Focused.isActiveAndEnabled ? s_Focused : null;

        public UnityEvent<string> onValueChanged => m_OnValueChanged ??= new UnityEvent<string>();
        public UnityEvent<string> onSubmit => m_OnSubmit ??= new UnityEvent<string>();
        public UnityEvent<string> onEndEdit => m_OnEndEdit ??= new UnityEvent<string>();
        // The text the field shows what is typed in.
        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool isFocused => m_Focused;

        // Setting the text cuts it to characterLimit and notifies onValueChanged when it changes.
        public string text { get => m_Text; set => SetText(value); }

        void SetText(string value)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            if (value == m_Text)
            {
                return;
            }
            m_Text = value;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = value;
            }
            onValueChanged.Invoke(value);
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            if (s_Focused != null && s_Focused != this)
            {
                s_Focused.DeactivateInputField();
            }
            s_Focused = this;
            m_Focused = true;
            m_AllSelected = true;
            // As TextMeshPro's: the text component is redrawn from the field's own text.
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }

        // Editing ends when the field loses its focus: onEndEdit gets the text.
        public void DeactivateInputField(bool clearSelection = false)
        {
            var wasFocused = m_Focused;
            m_Focused = false;
            if (ReferenceEquals(s_Focused, this))
            {
                s_Focused = null;
            }
            var eventSystem = EventSystem.current;
            if (clearSelection && eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
            {
                eventSystem.SetSelected(null);
            }
            if (wasFocused)
            {
                onEndEdit.Invoke(m_Text);
            }
        }

        // Enter on the focused field submits its text and ends the edit.
        void Update()
        {
            if (m_Focused && UnityEngine.InputSystem.Keyboard.current.Key("enter").wasPressedThisFrame)
            {
                onSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
        }

        internal override void OnSelected() => ActivateInputField();
        internal override void OnDeselected() => DeactivateInputField();

        internal void TypeText(string typed)
        {
            SetText((m_AllSelected ? "" : m_Text) + typed);
            m_AllSelected = false;
        }

        void OnDisable() => DeactivateInputField();
    }
}

namespace UnityStandIn
{
    // Host hook for the keyboard's text: types into the focused TMP_InputField.
    public static class TextInput
    {
        // Types into the focused field, over its text when the focus has just selected it (cut to its characterLimit), firing
        // onValueChanged; false when none is focused.
        public static bool Type(string typed)
        {
            var field = TMPro.TMP_InputField.Focused;
            if (field == null)
            {
                return false;
            }
            field.TypeText(typed);
            return true;
        }
    }
}
