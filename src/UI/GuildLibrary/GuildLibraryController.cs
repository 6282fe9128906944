using System;

using UnityEngine;

using Enums;

using Cards.Shelves;

using Managers;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The guild library pane: owns the hero chosen through its hero selector and tells the rest
    /// of the pane when that choice changes. On entry it starts from the game's selected hero.
    /// </summary>
    public class GuildLibraryController : MonoBehaviour
    {
        [SerializeField] private LibraryHeroSelectorController _heroSelector;

        /// <summary>
        /// Replaced on every enable; WITCH is only the value before the first enable.
        /// </summary>
        public Enums.HeroId SelectedHero { get; private set; } = Enums.HeroId.WITCH;

        /// <summary>Raised when the selection changes and each time the pane is entered.</summary>
        public event Action<Enums.HeroId> OnHeroChanged;

        private void Awake()
        {
            if (_heroSelector != null)
            {
                // Subscribed in Awake rather than OnEnable so the pane still hears selections made
                // while it is disabled, and removed once in OnDestroy.
                _heroSelector.OnHeroSelected += SelectHero;
            }
        }

        private void OnDestroy()
        {
            if (_heroSelector != null)
            {
                _heroSelector.OnHeroSelected -= SelectHero;
            }
        }

        private void OnEnable()
        {
            LibraryShelves.EvaluateAndSave();

            // Falls back to WITCH when there is no game context yet.
            Enums.HeroId heroId = GlobalManager.GameContext != null
                ? GlobalManager.GameContext.SelectedHeroId
                : Enums.HeroId.WITCH;

            // The selector's Build result wins over the requested hero.
            SelectedHero = _heroSelector != null ? _heroSelector.Build(heroId) : heroId;
            // Raised even when the hero is unchanged, so listeners refresh on each entry.
            OnHeroChanged?.Invoke(SelectedHero);
        }

        public void SelectHero(Enums.HeroId heroId)
        {
            // A repeat of the current hero raises no event.
            if (heroId == SelectedHero)
            {
                return;
            }

            SelectedHero = heroId;
            OnHeroChanged?.Invoke(heroId);
        }
    }
}
