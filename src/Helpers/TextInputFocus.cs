using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Helpers
{
    /// <summary>
    /// Tracks whether a text input field currently owns EventSystem focus, by checking
    /// EventSystem.currentSelectedGameObject and that field's isFocused.
    /// </summary>
    public static class TextInputFocus
    {
        public static bool AnyFieldHasFocus()
        {
            EventSystem eventSystem = EventSystem.current;
            GameObject selectedGameObject = eventSystem != null ? eventSystem.currentSelectedGameObject : null;

            // Having no EventSystem counts the same as having nothing selected.
            if (selectedGameObject == null)
            {
                return false;
            }

            // The field also has to be focused, not just selected, to count.
            if (selectedGameObject.TryGetComponent(out TMP_InputField tmpInputField) && tmpInputField.isFocused)
            {
                return true;
            }

            // Also covers the legacy Unity UI field.
            return selectedGameObject.TryGetComponent(out InputField legacyInputField) && legacyInputField.isFocused;
        }
    }
}
