using Enums;
using Heroes;
using Managers;
using UnityEngine;

namespace UI.Hero
{
    /// Opens a hero's deck section: selects the hero, returns to the main page, opens the Heroes page,
    /// clicks its Details and Deck tabs, then closes the Details page its tab opened.
    public class HeroDeckShortcut : MonoBehaviour
    {
        #region SERIALIZED VARIABLES

        [SerializeField] private MenuController     _menu;

        [Tooltip("The page both sections are reached from; everything above it is closed on the way.")]
        [SerializeField] private Page               _mainPage;

        [SerializeField] private Page               _heroesPage;

        [SerializeField] private Page               _detailsPage;

        [Tooltip("The Heroes page's Details tab button: the one it clicks by itself on activation.")]
        [SerializeField] private UnityEngine.UI.Button  _detailsButton;

        [Tooltip("The Heroes page's Deck tab button.")]
        [SerializeField] private UnityEngine.UI.Button  _deckButton;

        #endregion

        #region INTERFACE

        /// True for a known hero that is neither hidden nor locked.
        public static bool HasDeck(HeroId heroId)
        {
            return HeroManager.GetHeroDefinitions().TryGetValue(heroId, out HeroDefinition heroDefinition)
                && heroDefinition != null
                && !heroDefinition.Hidden
                && !heroDefinition.Locked;
        }

        /// <summary>
        /// Does nothing for heroes that HasDeck rejects; missing references are logged and abort.
        /// </summary>
        public void OpenDeck(HeroId heroId)
        {
            if (_menu == null || _mainPage == null || _heroesPage == null || _detailsPage == null
                || _detailsButton == null || _deckButton == null)
            {
                Debug.LogError($"HERO_DECK_SHORTCUT : Missing references on {name}", this);
                return;
            }
            if (!HasDeck(heroId))
            {
                return;
            }

            // Select the hero before the Heroes page opens.
            GlobalManager.GameContext.SelectHeroId(heroId);

            // Pop back to the main page and push the Heroes page onto it.
            _menu.PopToPageAndPush(_mainPage, _heroesPage, true);

            // Cancel the Details button's own delayed click on enable, so the two clicks below
            // are the only activation.
            ClickButtonOnEnable detailsAutoClick = _detailsButton.GetComponent<ClickButtonOnEnable>();
            if (detailsAutoClick != null)
            {
                detailsAutoClick.CancelPendingClick();
            }

            // Details first, Deck second, so the Deck tab ends up shown.
            _detailsButton.onClick.Invoke();
            // Clicked after Details so the Deck tab is the last one activated and stays shown.
            _deckButton.onClick.Invoke();

            // Close the Details page opened by its tab.
            _detailsPage.CloseInstant();
        }

        #endregion
    }
}
