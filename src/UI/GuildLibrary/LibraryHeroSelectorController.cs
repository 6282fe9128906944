/*
 * Builds the library's list of selectable heroes and tracks which one is selected. Build clears
 * old buttons, adds one per visible, unlocked hero in HeroId order, then always appends the Guild
 * (COMMON) button, and picks the selection. A click goes from the button's callback to
 * OnButtonClicked, which updates every button's frame and the name text, then raises
 * OnHeroSelected. Build does not raise the event; its caller gets the selection from the return
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Shelves;
using Enums;
using Heroes;
using TMPro;
using UnityEngine;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The vertical list of heroes the library can be viewed for, one avatar per hero, with the selected one's name next to it.
    /// Hidden and locked heroes are left out; the Guild (COMMON) comes last.
    /// </summary>
    public class LibraryHeroSelectorController : MonoBehaviour
    {
        /// <summary>
        /// Raised only by a click that changes the selection, never by Build.
        /// </summary>
        public event Action<HeroId> OnHeroSelected;

        [SerializeField] private RectTransform _buttonArea;
        [SerializeField] private LibraryHeroButtonController _buttonPrefab;
        [SerializeField] private TMP_Text _selectedNameText;

        [Tooltip("The Guild's icon, used when the COMMON pseudo-hero has no portrait of its own.")]
        [SerializeField] private Sprite _guildAvatar;

        private readonly List<LibraryHeroButtonController> _buttons = new List<LibraryHeroButtonController>();
        private HeroId _selected;

        /// <param name="preferred">Kept when still in the list, otherwise the first one.</param>
        /// <returns>The hero that ended up selected.</returns>
        public HeroId Build(HeroId preferred)
        {
            Clear();

            foreach (HeroDefinition definition in PickableHeroes())
            {
                AddButton(definition.HeroId, Picture(definition));
            }

            AddButton(HeroId.COMMON, GuildPicture());

            // COMMON is always added, so _buttons is never empty and _buttons[0] exists. Example:
            // the preferred hero has since become locked, so no button matches and the
            // lowest-HeroId pickable hero is selected, or COMMON if no hero is pickable.
            _selected = _buttons.Any(button => button.HeroId == preferred) ? preferred : _buttons[0].HeroId;
            RefreshSelection();
            return _selected;
        }

        private static List<HeroDefinition> PickableHeroes()
        {
            Dictionary<HeroId, HeroDefinition> all = HeroManager.GetHeroDefinitions();
            if (all == null)
            {
                return new List<HeroDefinition>();
            }

            // COMMON is filtered out here because Build appends it separately, keeping it last and
            // never duplicated.
            return all.Values
                .Where(definition => definition != null && !definition.Hidden && !definition.Locked && definition.HeroId != HeroId.COMMON)
                .OrderBy(definition => definition.HeroId)
                .ToList();
        }

        private static Sprite Picture(HeroDefinition definition)
        {
            // The portrait is preferred; the avatar is only the fallback.
            return definition.Portrait != null ? definition.Portrait : definition.Avatar;
        }

        private Sprite GuildPicture()
        {
            Dictionary<HeroId, HeroDefinition> all = HeroManager.GetHeroDefinitions();
            // Unlike other heroes, COMMON's Avatar is never used: without a portrait the
            // serialized _guildAvatar is shown.
            if (all != null && all.TryGetValue(HeroId.COMMON, out HeroDefinition guild) && guild != null && guild.Portrait != null)
            {
                return guild.Portrait;
            }

            return _guildAvatar;
        }

        private void AddButton(HeroId heroId, Sprite avatar)
        {
            LibraryHeroButtonController button = Instantiate(_buttonPrefab, _buttonArea);
            button.Setup(heroId, avatar, OnButtonClicked);
            _buttons.Add(button);
        }

        private void OnButtonClicked(HeroId heroId)
        {
            // Clicking the already selected hero returns early, so listeners see only real
            // changes.
            if (heroId == _selected)
            {
                return;
            }

            _selected = heroId;
            RefreshSelection();
            OnHeroSelected?.Invoke(heroId);
        }

        private void RefreshSelection()
        {
            foreach (LibraryHeroButtonController button in _buttons)
            {
                button.SetSelected(button.HeroId == _selected);
            }

            if (_selectedNameText != null)
            {
                _selectedNameText.text = LibraryTexts.HeroName(_selected);
            }
        }

        private void Clear()
        {
            foreach (LibraryHeroButtonController button in _buttons)
            {
                if (button != null)
                {
                    // Destroy takes effect at the end of the frame, so detaching first removes the
                    // old button from _buttonArea's layout at once.
                    button.transform.SetParent(null, false);
                    Destroy(button.gameObject);
                }
            }
            _buttons.Clear();
        }
    }
}
