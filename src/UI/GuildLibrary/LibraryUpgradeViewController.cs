using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Cards.Shelves;
using Enums;
using Helpers;
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    // The upgrade page: the selected hero's unlocked cards that are below their maximum level, with the
    // detail of the selected one.
    public class LibraryUpgradeViewController : MonoBehaviour
    {
        [SerializeField] private GuildLibraryController _library;

        [SerializeField] private TMP_Text _listTitleText;
        [SerializeField] private RectTransform _slotArea;
        [SerializeField] private LibraryUpgradeSlotController _slotPrefab;

        [Tooltip("Shown instead of the page while there is no card of the hero to upgrade.")]
        [SerializeField] private TMP_Text _emptyText;

        [SerializeField] private LibraryUpgradeDetailController _detail;

        private readonly List<LibraryUpgradeSlotController> _slots = new List<LibraryUpgradeSlotController>();

        private CardDefinition _selected;
        private bool _subscribed;

        private void Awake()
        {
            // Subscribed in Awake, not OnEnable, so an upgrade can be raised while the page is
            // being shown again; the detail must be assigned.
            _detail.OnUpgradeClicked += Upgrade;
        }

        private void OnDestroy()
        {
            if (_detail != null)
            {
                _detail.OnUpgradeClicked -= Upgrade;
            }
        }

        private void OnEnable()
        {
            // Without the global manager nothing is subscribed, and the flag keeps OnDisable from
            // unsubscribing what was never added.
            if (GlobalManager.Instance == null)
            {
                return;
            }

            _library.OnHeroChanged += OnHeroChanged;
            GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged += OnVaultSlotChanged;
            AccountData.OnSpendableXpChanged += RefreshStates;
            CardLibrary.OnCardResearched += OnCardResearched;
            CardLibrary.OnCardUpgraded += OnCardUpgraded;
            _subscribed = true;

            OnHeroChanged(_library.SelectedHero);
        }

        private void OnDisable()
        {
            if (!_subscribed)
            {
                return;
            }

            _library.OnHeroChanged -= OnHeroChanged;
            // The vault is reached through the global manager, which may already be gone when the
            // page is disabled at shutdown.
            if (GlobalManager.Instance != null)
            {
                GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged -= OnVaultSlotChanged;
            }
            AccountData.OnSpendableXpChanged -= RefreshStates;
            CardLibrary.OnCardResearched -= OnCardResearched;
            CardLibrary.OnCardUpgraded -= OnCardUpgraded;
            _subscribed = false;
        }

        // Researching or upgrading a card changes the list: it is rebuilt, keeping the selection where possible.
        private void OnCardResearched(LibraryResearchEvent research)
        {
            OnHeroChanged(_library.SelectedHero);
        }

        private void OnCardUpgraded(LibraryUpgradeEvent upgrade)
        {
            OnHeroChanged(_library.SelectedHero);
        }

        // Depositing items changes what counts as present, never the list; only the states move with them.
        private void OnVaultSlotChanged(int slotIndex)
        {
            RefreshStates();
        }

        private void Upgrade()
        {
            if (_selected != null)
            {
                CardLibrary.TryUpgrade(_selected);
            }
        }

        private void OnHeroChanged(HeroId heroId)
        {
            if (_listTitleText != null)
            {
                _listTitleText.text = LibraryTexts.Get("ui_library_owned_cards_title");
            }

            // Cards at their maximum are left out, so every listed card has a next level to show.
            List<CardDefinition> cards = GlobalManager.CardDatabase.GetCardsByHero(heroId)
                .Where(card => CardCollection.IsUnlocked(card.CardId)
                               && CardCollection.GetLevel(card.CardId) < card.MaxUpgradeLevel)
                // Cheapest first at the current level, ties by id.
                .OrderBy(card => CardCollection.GetResolved(card.CardId).ActionPointCost)
                .ThenBy(card => card.CardId)
                .ToList();

            // The selection stays on the same card; when that card is gone, it moves to the card now at its
            // place, or to the first card for another hero.
            int index = _selected != null && _selected.HeroId == heroId
                ? _slots.FindIndex(slot => slot != null && slot.Card == _selected)
                : 0;

            Rebuild(cards);

            if (_emptyText != null)
            {
                _emptyText.gameObject.SetActive(cards.Count == 0);
                _emptyText.text = LibraryTexts.Get("ui_library_upgrade_none_upgradable");
            }

            // Contains uses the same definitions the database returns, so a card still listed
            // keeps its selection across a rebuild.
            if (cards.Contains(_selected))
            {
                Select(_selected);
            }
            else if (cards.Count > 0)
            {
                // Clamped because the list may have shrunk: a selected fourth card removed from a
                // list now of three selects the third.
                Select(cards[Mathf.Clamp(index, 0, cards.Count - 1)]);
            }
            else
            {
                Select(null);
            }
        }

        private void Rebuild(List<CardDefinition> cards)
        {
            // Destroy() puts off until the end of the frame: removed from the hierarchy as well, or its layout
            // would still count in the rows being placed.
            foreach (LibraryUpgradeSlotController slot in _slots)
            {
                if (slot == null) continue;
                slot.transform.SetParent(null, false);
                Destroy(slot.gameObject);
            }
            _slots.Clear();

            foreach (CardDefinition card in cards)
            {
                LibraryUpgradeSlotController slot = Instantiate(_slotPrefab, _slotArea);
                slot.Show(card, Select);
                _slots.Add(slot);
            }
        }

        // Refreshes the states and the detail without rebuilding the list.
        private void RefreshStates()
        {
            foreach (LibraryUpgradeSlotController slot in _slots)
            {
                if (slot != null)
                {
                    slot.Refresh();
                }
            }
            if (_selected != null)
            {
                // The detail is redrawn too, because cost and requirement states shown there
                // depend on the same items and experience.
                _detail.Show(_selected);
            }
        }

        private void Select(CardDefinition card)
        {
            _selected = card;

            foreach (LibraryUpgradeSlotController slot in _slots)
            {
                slot.SetSelected(slot.Card == card);
            }

            // With no card the pane is hidden instead of drawn empty.
            _detail.gameObject.SetActive(card != null);
            if (card != null)
            {
                _detail.Show(card);
            }
        }
    }
}
