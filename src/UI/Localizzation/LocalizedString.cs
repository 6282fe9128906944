/*
 * Translates a TextMeshPro label, using the label's authored text as the lookup key captured in
 * Start, and translates it again on each language change while enabled.
 */
using Events;
using Managers;
using TMPro;
using UnityEngine;

namespace UI.Localizzation
{
    public class LocalizedString : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _tmpTextToLocalize;

        private string _key;

        private void OnEnable()
        {
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;
            // The key is null until Start runs, so the first enable skips translating and leaves
            // it to Start. Later enables translate again in case the language changed while the
            // label was disabled.
            if (_key != null)
            {
                Translate();
            }
        }

        private void OnDisable()
        {
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
        }

        private void Start()
        {
            _key = _tmpTextToLocalize.text;
            Translate();
        }

        private void OnLanguageChanged(LanguageChangedEvent languageChangedEvent)
        {
            if (_key != null)
            {
                Translate();
            }
        }

        private void Translate()
        {
            _tmpTextToLocalize.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_key, 0);
        }
    }
}
