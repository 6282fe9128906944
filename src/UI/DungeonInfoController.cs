/*
 * Fills a dungeon's info panel from the GameSetupData passed to SetupByGameData. It shows the
 * localized name and description, the floor or depth widget for the dungeon's game mode, and a
 * tier box with an optional experience-transfer note. On a language change while enabled the text
 * is rebuilt, and on each enable the tier part is rebuilt, because the guild level it compares
 * against can change between openings. Until setup data is given, Start, OnEnable and language
 * changes do nothing.
 */
using Cards.Upgrades;
using Game;
using Game.Experience;
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DungeonInfoController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _dungeonName;
        [SerializeField] private TMP_Text _dungeonDescription;
        [SerializeField] protected Image _illustrationImage;
        [SerializeField] protected GameObject _floorWidget;
        [SerializeField] protected GameObject _deepWidget;

        [Header("Dungeon tier (optional)")]
        [SerializeField] private GameObject _tierWidget;
        [SerializeField] private TMP_Text _tierText;

        [Tooltip("Localization key of the tier box, with {delta} (the guild's Prestige minus the tier, never below 0) and {percent} where they go. Not a smart string.")]
        [SerializeField] private string _tierTransferLabel = "ui_dungeon_tier_malus";

        [SerializeField] private GameObject _tierTransferWidget;
        [SerializeField] private TMP_Text _tierTransferText;


        private GameSetupData _gameSetupData;
        public GameSetupData GameSetupData => _gameSetupData;


        private void Start()
        {
            if (_gameSetupData != null)
            {
                UpdateInfo();
            }
        }


        private void OnEnable()
        {
            Events.GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;

            if (_gameSetupData != null)
            {
                UpdateTier();
            }
        }


        private void OnDisable()
        {
            Events.GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
        }


        private void OnLanguageChanged(Events.LanguageChangedEvent eventData)
        {
            if (_gameSetupData != null)
            {
                UpdateInfo();
            }
        }


        private void UpdateInfo()
        {
            _dungeonName.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_gameSetupData.DungeonNameLabel);
            _dungeonDescription.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_gameSetupData.DungeonDescriptionLabel);

            // A game mode other than FLOORS or INFINITE hides both widgets.
            _floorWidget.SetActive(_gameSetupData.DungeonSource.GameMode == Enums.GameModeEnum.FLOORS);
            _deepWidget.SetActive(_gameSetupData.DungeonSource.GameMode == Enums.GameModeEnum.INFINITE);

            UpdateTier();
        }

        private void UpdateTier()
        {
            int tier = _gameSetupData.Tier;

            // A tier of 0 or below hides both the tier widget and the transfer box.
            bool showTier = tier > 0;
            string numeral = CardUpgradeMark.ToRoman(tier);

            if (_tierWidget != null)
            {
                _tierWidget.SetActive(showTier);
            }

            if (_tierText != null && showTier)
            {
                _tierText.text = numeral;
            }

            AccountData account = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            // Without a context or account the guild level is taken as 1, so any shown tier (1 or
            // more) gives no transfer box.
            int guildLevel = account != null ? account.GuildLevel : 1;

            // The transfer box shows only while the guild level is above the tier.
            int delta = guildLevel - tier;
            // For example, guild level 5 and tier 3 give delta 2 and show the box, while level 3
            // with tier 3 gives 0 and hides it.
            bool showTransfer = showTier && delta > 0;

            if (_tierTransferWidget != null)
            {
                _tierTransferWidget.SetActive(showTransfer);
            }
            if (_tierTransferText == null || !showTransfer) return;

            ExperienceManager experienceManager = GlobalManager.ExperienceManager;
            // Passes a null table when no ExperienceManager exists.
            int percent = ExperienceTransfer.ResolvePercent(
                experienceManager != null ? experienceManager.ExperienceTransferTable : null,
                guildLevel, tier);

            // Plain string replacement: with delta 2 and a percent of 50, "{delta}" and
            // "{percent}" in the localized text become "2" and "50".
            _tierTransferText.text = Localize(_tierTransferLabel)
                .Replace("{delta}", delta.ToString())
                .Replace("{percent}", percent.ToString());
        }

        private static string Localize(string key)
        {
            Managers.LocalizationManager localization = GlobalManager.LocalizationManager;
            // Falls back to the raw key when no localization manager exists.
            return localization != null ? localization.GetLocalizedStringOrDefault(key) : key;
        }

        public void SetupByGameData(GameSetupData gameSetupData)
        {
            _gameSetupData = gameSetupData;
            UpdateInfo();
        }
    }
}
