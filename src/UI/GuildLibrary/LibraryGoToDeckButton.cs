/*
 * Keeps a button that opens the deck screen for the library's selected hero, interactable only
 * when HeroDeckShortcut.HasDeck says that hero has a deck. Awake wires the click once, OnEnable
 * subscribes to hero changes and applies the current hero, and OnDisable unsubscribes.
 */
using Enums;
using UI.Hero;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Opens the Hero's Deck screen for the library's selected hero; not interactable for a hero without a deck.
    /// </summary>
    public class LibraryGoToDeckButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GuildLibraryController _library;
        [SerializeField] private HeroDeckShortcut _shortcut;

        private void Awake()
        {
            if (_button == null || _library == null || _shortcut == null)
            {
                Debug.LogError($"LIBRARY_GO_TO_DECK : Missing references on {name}", this);
                // Without all three references the click is never wired, so the button does
                // nothing.
                return;
            }

            _button.onClick.AddListener(GoToDeck);
        }

        private void OnEnable()
        {
            if (_library == null)
            {
                return;
            }

            _library.OnHeroChanged += Refresh;
            // Applies the hero already selected, which no OnHeroChanged raised before this
            // subscription would have reported.
            Refresh(_library.SelectedHero);
        }

        private void OnDisable()
        {
            if (_library != null)
            {
                _library.OnHeroChanged -= Refresh;
            }
        }

        private void Refresh(HeroId heroId)
        {
            if (_button != null)
            {
                _button.interactable = HeroDeckShortcut.HasDeck(heroId);
            }
        }

        private void GoToDeck()
        {
            if (_library != null && _shortcut != null)
            {
                _shortcut.OpenDeck(_library.SelectedHero);
            }
        }
    }
}
