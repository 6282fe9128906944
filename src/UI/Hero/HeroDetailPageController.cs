/*
 * Lets the player browse heroes one at a time. On enable it builds the list of heroes that are not
 * hidden, sorted by id, and starts at the game's selected hero. Next and previous wrap around the
 * list and can skip locked heroes. Each move pushes the hero to the detail view, roster and deck
 * slots, can write the choice back as the selected hero, and toggles objects that only make sense
 * for an unlocked hero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Cards.Shelves;

using Heroes;

using Enums;

using Managers;

namespace UI.Hero
{
    public class HeroDetailPageController : MonoBehaviour
    {
        [SerializeField] private HeroDetailController _heroDetailController;
        [SerializeField] private CardRosterController _cardRosterController;
        [SerializeField] private CardDeckSlotsController _cardDeckSlotsController;

        /// <summary>
        /// When set, browsing onto an unlocked hero also makes it the game's selected hero.
        /// </summary>
        [SerializeField] private bool _updateSelectedHero;
        /// <summary>
        /// When set, Next and Previous pass over locked heroes.
        /// </summary>
        [SerializeField] private bool _onlyAvailableHeroes;

        private Dictionary<HeroId, HeroDefinition> _heroDefinitionsById;
        private List<EnabledOnlyOnAvailableHeroMarker> _enabledOnlyOnAvailableHero = new ();

        private HeroId[] _heroIds;
        private int _currentHeroIndex;
        /// <summary>
        /// Refreshed in UpdateHeroDetails and read by the availability markers.
        /// </summary>
        private bool _currentHeroIsLocked;

        private void OnEnable()
        {
            // Hidden heroes are dropped here and so can never be browsed to.
            _heroDefinitionsById = HeroManager.GetHeroDefinitions()
                .Where(def => !def.Value.Hidden)
                .ToDictionary(kv => kv.Key, kv => kv.Value);

            _heroIds = _heroDefinitionsById.Keys.ToArray();
            // Sorting an enum array orders by underlying value, so browsing order follows the
            // enum, not dictionary order.
            Array.Sort(_heroIds);

            HeroId defaultId = GlobalManager.GameContext.SelectedHeroId;
            // A selected hero absent from the list, for example a hidden one, gives IndexOf -1,
            // which the next check turns into 0.
            _currentHeroIndex = defaultId == HeroId.NONE ? 0 : Array.IndexOf(_heroIds, defaultId);
            if (_currentHeroIndex < 0)
            {
                _currentHeroIndex = 0;
            }

            // Gathered on each enable, including inactive children, so the marker list matches the
            // current hierarchy.
            CollectMarkers();
            UpdateHeroDetails();
        }

        private void CollectMarkers()
        {
            _enabledOnlyOnAvailableHero = GetComponentsInChildren<EnabledOnlyOnAvailableHeroMarker>(true).ToList();
        }

        private void UpdateHeroAvailabilityAwareObjects()
        {
            _enabledOnlyOnAvailableHero.ForEach(marker =>
            {
                marker.gameObject.SetActive(!_currentHeroIsLocked);
            });
        }

        /// <summary>
        /// Wraps past the end, skipping locked heroes when only available ones are wanted. With
        /// that flag set and every hero locked, this stops after one full lap; with no heroes at
        /// all it does nothing.
        /// </summary>
        public void NextHero()
        {
            if (_heroIds == null || _heroIds.Length == 0)
                return;

            // Caps the search at one lap: with 3 heroes all locked, the index moves 3 times, lands
            // back where it began and the loop ends.
            int steps = 0;
            do
            {
                _currentHeroIndex++;
                // With 4 heroes, index 3 becomes 4 and wraps to 0.
                _currentHeroIndex %= _heroIds.Length;
                steps++;
            } while (steps < _heroIds.Length && _onlyAvailableHeroes && _heroDefinitionsById[_heroIds[_currentHeroIndex]].Locked);

            UpdateHeroDetails();
        }

        public void PreviousHero()
        {
            if (_heroIds == null || _heroIds.Length == 0)
                return;

            int steps = 0;
            do
            {
                _currentHeroIndex--;
                if (_currentHeroIndex < 0)
                {
                    // Stepping back from 0 wraps to the last hero.
                    _currentHeroIndex = _heroIds.Length - 1;
                }
                steps++;
            } while (steps < _heroIds.Length && _onlyAvailableHeroes && _heroDefinitionsById[_heroIds[_currentHeroIndex]].Locked);

            UpdateHeroDetails();
        }

        private void UpdateHeroDetails()
        {
            if (_heroIds == null || _heroIds.Length == 0)
                return;

            HeroId currentHeroId = _heroIds[_currentHeroIndex];

            if (_heroDefinitionsById.TryGetValue(currentHeroId, out HeroDefinition definition))
            {
                _heroDetailController.SetHeroDetails(definition);
                _currentHeroIsLocked = definition.Locked;

                if (_cardRosterController != null)
                {
                    _cardRosterController.SetCurrentHero(currentHeroId);
                    _cardRosterController.SelectHeroRoster();
                }

                if (_cardDeckSlotsController != null)
                {
                    _cardDeckSlotsController.LoadPlayerDeck("default", definition);
                }

                // Locked heroes can be viewed but are never written as the selected hero.
                if (_updateSelectedHero && !_currentHeroIsLocked)
                {
                    GlobalManager.GameContext.SelectHeroId(currentHeroId);
                }
            }
            else
            {
                Debug.LogError($"Missing HeroDefinition for HeroId: {currentHeroId}");
            }

            // Runs even when the definition is missing, applying whatever locked flag was last
            // set.
            UpdateHeroAvailabilityAwareObjects();
        }
    }
}
