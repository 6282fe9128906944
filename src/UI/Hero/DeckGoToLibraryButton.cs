/*
 * Wires a button to the guild library shortcut and shows or hides it through a CanvasGroup. Awake
 * sets up the click and the CanvasGroup, and each OnEnable applies the shortcut's current
 * availability.
 */
using UI.GuildLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Hero
{
    /// Button that opens the guild library through the shared shortcut; hidden and not clickable
    /// while the library is unavailable.
    public class DeckGoToLibraryButton : MonoBehaviour
    {
        #region SERIALIZED VARIABLES

        [SerializeField] private Button                     _button;

        [SerializeField] private GuildLibraryShortcut       _shortcut;

        #endregion

        #region GENERAL VARIABLES

        private CanvasGroup _canvasGroup;

        #endregion

        #region CALLBACKS

        #region UNITY

        private void Awake()
        {
            // With either reference missing, nothing is wired and no CanvasGroup is fetched, so
            // OnEnable leaves the button as it is.
            if (_button == null || _shortcut == null)
            {
                Debug.LogError($"DECK_GO_TO_LIBRARY : Missing references on {name}", this);
                return;
            }

            _button.onClick.AddListener(_shortcut.OpenLibrary);
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                // A CanvasGroup is added when absent, so hiding does not depend on scene setup.
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        // Availability is re-read each time the button is enabled.
        private void OnEnable()
        {
            if (_canvasGroup == null || _shortcut == null)
            {
                return;
            }
            bool available = _shortcut.IsAvailable;
            // Alpha, interactable and raycast blocking change together, so an unavailable button
            // is invisible and lets clicks pass through.
            _canvasGroup.alpha = available ? 1f : 0f;
            _canvasGroup.interactable = available;
            _canvasGroup.blocksRaycasts = available;
        }

        #endregion
        #endregion
    }
}
