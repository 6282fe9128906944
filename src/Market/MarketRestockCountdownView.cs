/*
 * Shows the time until the next market restock as minutes and seconds after a localized label,
 * polling the manager each frame but rewriting the text only when the whole-second value changes.
 */
using Managers;
using TMPro;
using UI.Dialogs;
using UI.Inventory;
using UnityEngine;

namespace Market
{
    public class MarketRestockCountdownView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private string _labelKey = "ui_market_restock";

        private string _label;
        private int _shownSeconds = -1;

        private void OnEnable()
        {
            // Without a localization manager the raw key is shown as the label.
            _label = GlobalManager.Instance != null && GlobalManager.LocalizationManager != null
                ? GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_labelKey)
                : _labelKey;
            // Reset so the first Refresh always writes, even if the seconds equal what was last
            // shown.
            _shownSeconds = -1;
            Refresh();
        }

        private void Update()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (_text == null)
            {
                return;
            }

            MarketManager market = GlobalManager.Instance != null ? GlobalManager.MarketManager : null;
            // Rounded up so 0.2 seconds left still shows 1; with no market it shows 0.
            int seconds = market != null ? Mathf.Max(0, Mathf.CeilToInt(market.RemainingRestockSeconds)) : 0;
            if (seconds == _shownSeconds)
            {
                return;
            }

            _shownSeconds = seconds;
            // Example: 125 seconds shows 02:05.
            _text.text = $"{_label} {seconds / 60:00}:{seconds % 60:00}";
        }
    }
}
