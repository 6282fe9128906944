using Events;
using Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// Base for a row of the settings page. One component to a row, bound to its option by key.
    ///
    /// Every value is read from SettingsService, so the row components differ only in how they
    /// show the value and how they let the player change it. A row for an option that is
    /// missing or not available hides itself. The key is looked up each time the row is enabled.
    /// </summary>
    public abstract class SettingRow : MonoBehaviour
    {
        [Tooltip("The option's key, as declared in SettingsCatalog / SettingsKeys.")]
        [SerializeField] protected string _key;

        [Tooltip("Optional. While this boolean option is on, the row is shown but cannot be used - the FPS limit while VSync is on.")]
        [SerializeField] private string _disabledWhileOnKey;

        [Tooltip("Optional. Dimmed and made non-interactive while the row is disabled - by the option above, or by its own option being declared Disabled.")]
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// The option this row is bound to, or null when no key is set or when the key is one no
        /// option declares - in which case the row has hidden itself.
        /// </summary>
        protected SettingDefinition Definition { get; private set; }

        /// <summary>
        /// True when the row has a key and that key is one an option declares - the only state
        /// in which the row reads or writes anything.
        /// </summary>
        protected bool IsBound => !string.IsNullOrEmpty(_key) && Definition != null;

        /// <summary>Shows the given value. Called whenever it might have changed.</summary>
        protected abstract void Refresh(string value);

        /// <summary>
        /// A row with no key binds to nothing and stays visible, but it never subscribes to changes
        /// or draws a value.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (string.IsNullOrEmpty(_key))
            {
                Definition = null;
                return;
            }

            Definition = SettingsCatalog.Find(_key);
            if (Definition == null)
            {
                Debug.LogError($"SETTINGS ROW : '{name}' names the option '{_key}', which no option declares - hidden.", this);
                // The row deactivates itself, and since OnEnable runs only on activation, it stays
                // hidden until something activates it again.
                gameObject.SetActive(false);
                return;
            }
            if (!Definition.IsAvailable)
            {
                // An option not available here hides its row.
                gameObject.SetActive(false);
                return;
            }

            // Subscriptions are made only on the bound path. OnDisable removes them in every case,
            // which is harmless when none were added.
            SettingsService.OnSettingChanged += OnSettingChanged;
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;
            RefreshAll();
        }

        protected virtual void OnDisable()
        {
            SettingsService.OnSettingChanged -= OnSettingChanged;
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnSettingChanged(string key)
        {
            // A change to the gating option also redraws, because it flips whether the row is
            // usable.
            if (key == _key || key == _disabledWhileOnKey)
                RefreshAll();
        }

        // Shown labels may be localized, so a language change redraws the row.
        private void OnLanguageChanged(LanguageChangedEvent _)
        {
            RefreshAll();
        }

        private void RefreshAll()
        {
            if (Definition == null)
                return;

            Refresh(SettingsService.GetShown(_key));

            if (_canvasGroup != null)
            {
                // A declared-disabled option, or an on gating option, greys the row out to 40%
                // alpha and makes it non-interactive.
                bool interactable = !Definition.IsDisabled
                    && (string.IsNullOrEmpty(_disabledWhileOnKey)
                        || !SettingsService.GetShownBool(_disabledWhileOnKey));
                _canvasGroup.interactable = interactable;
                _canvasGroup.alpha = interactable ? 1f : 0.4f;
            }
        }
    }
}
