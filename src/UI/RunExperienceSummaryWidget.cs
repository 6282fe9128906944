using Events;
using Game;
using Game.Experience;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The two figures of how a run's experience transfer landed. Reads the last recorded transfer rather than
    /// computing it again, so it always shows the numbers that were actually granted.
    /// </summary>
    public class RunExperienceSummaryWidget : MonoBehaviour
    {
        [Tooltip("Localization keys, each with {value} where the number goes. Not smart strings.")]
        [SerializeField]
        private string _percentLabel = "ui_run_xp_percent";

        [SerializeField]
        private string _transferredLabel = "ui_run_xp_transferred";

        [SerializeField]
        private TMP_Text _percentText;

        [SerializeField]
        private TMP_Text _transferredText;

        private void OnEnable()
        {
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;
            Refresh();
        }

        private void OnDisable()
        {
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(LanguageChangedEvent eventData)
        {
            Refresh();
        }

        public void Refresh()
        {
            GameContext gameContext = GlobalManager.GameContext;

            if (gameContext == null)
            {
                // With no game context, the texts keep whatever they last showed.
                return;
            }

            RunExperienceTransfer transfer = gameContext.LastRunExperienceTransfer;

            // Shows whatever the last recorded transfer holds. Before any run, that is its default
            // values.
            Write(_percentText, _percentLabel, transfer.Percent);
            Write(_transferredText, _transferredLabel, transfer.TransferredXp);
        }

        private static void Write(TMP_Text text, string key, int value)
        {
            if (text == null)
            {
                return;
            }

            // The widget reads the table itself, falling back to the key when no localization is available.
            LocalizationManager localization = GlobalManager.LocalizationManager;
            // Without a localization manager the raw key is shown, still with {value} substituted
            // if the key contains it.
            string localized = localization != null ? localization.GetLocalizedStringOrDefault(key) : key;

            // A plain text replace: every {value} occurrence gets the number, and other braces are
            // left as they are.
            text.text = localized.Replace("{value}", value.ToString());
        }
    }
}
