/*
 * Drives the library's research screen for the hero selected in GuildLibraryController: a shelf
 * list, the selected shelf's detail, and a study panel for one card that temporarily replaces the
 * shelf detail. While enabled it listens to hero, vault, XP, research and shelf-unlock events, and
 * each of them ends in Redraw, which shows the list and shelf detail again and hides the study
 * panel. Random and targeted research both check first, ask through the confirmation dialog with
 * the cost, and only spend inside the confirm callback.
 */
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Cards.Shelves;
using Enums;
using Managers;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// A hero's library shelves and what it costs to research their cards, shown as the library's own screen next to the
    /// hero list.
    /// </summary>
    public class LibraryResearchViewController : MonoBehaviour
    {
        [SerializeField] private GuildLibraryController _library;

        [SerializeField] private LibraryShelfListController _shelfList;
        [SerializeField] private LibraryShelfDetailController _shelfDetail;
        [SerializeField] private LibraryCardResearchDetailController _cardDetail;

        /// <summary>
        /// Falls back to WITCH when no library is linked.
        /// </summary>
        private Enums.HeroId Hero => _library != null ? _library.SelectedHero : Enums.HeroId.WITCH;
        private LibraryShelfDefinition _selectedShelf;
        private CardDefinition _studiedCard;
        /// <summary>
        /// True only once OnEnable got past the GlobalManager check, so OnDisable never
        /// unsubscribes handlers that were never added.
        /// </summary>
        private bool _subscribed;

        private void Awake()
        {
            _shelfList.OnShelfClicked += SelectShelf;
            _shelfDetail.OnResearchClicked += ResearchRandom;
            _shelfDetail.OnCardClicked += ShowCardDetail;
            // Reads _studiedCard when Study is clicked, which ShowCardDetail set before showing
            // the panel.
            _cardDetail.OnStudyClicked += () => ResearchTargeted(_studiedCard);
            _cardDetail.OnBackClicked += Redraw;
        }

        private void OnDestroy()
        {
            _shelfList.OnShelfClicked -= SelectShelf;
            _shelfDetail.OnResearchClicked -= ResearchRandom;
            _shelfDetail.OnCardClicked -= ShowCardDetail;
        }

        // Subscribed only while the screen is active, so redraws only run while it is shown.
        private void OnEnable()
        {
            if (Managers.GlobalManager.Instance == null)
            {
                return;
            }

            _library.OnHeroChanged += OnHeroChanged;
            Managers.GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged += OnVaultSlotChanged;
            Player.AccountData.OnSpendableXpChanged += Redraw;
            CardLibrary.OnCardResearched += OnCardResearched;
            LibraryShelves.OnShelfUnlocked += OnShelfUnlocked;
            _subscribed = true;

            // Events were not received while disabled, so every enable re-validates the shelf and
            // draws from scratch.
            OnHeroChanged(Hero);
        }

        private void OnDisable()
        {
            if (!_subscribed)
            {
                return;
            }

            _library.OnHeroChanged -= OnHeroChanged;
            if (Managers.GlobalManager.Instance != null)
            {
                Managers.GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged -= OnVaultSlotChanged;
            }
            Player.AccountData.OnSpendableXpChanged -= Redraw;
            CardLibrary.OnCardResearched -= OnCardResearched;
            LibraryShelves.OnShelfUnlocked -= OnShelfUnlocked;
            _subscribed = false;
        }

        private void OnHeroChanged(Enums.HeroId heroId)
        {
            // Keep the remembered shelf while it is still unlocked, otherwise pick one for this hero.
            if (_selectedShelf == null || !LibraryShelves.IsUnlocked(_selectedShelf.Id))
            {
                // A shelf chosen for one hero is kept across hero switches as long as it stays
                // unlocked.
                _selectedShelf = PreselectShelf(heroId);
            }
            Redraw();
        }

        private void OnVaultSlotChanged(int slotIndex)
        {
            Redraw();
        }

        private void OnCardResearched(LibraryResearchEvent research)
        {
            Redraw();
        }

        private void OnShelfUnlocked(LibraryShelfDefinition shelf)
        {
            Redraw();
        }

        /// <summary>
        /// The first unlocked shelf with something left to discover for this hero, otherwise the base shelf, otherwise the
        /// first unlocked shelf.
        /// </summary>
        private static LibraryShelfDefinition PreselectShelf(Enums.HeroId heroId)
        {
            List<LibraryShelfDefinition> unlocked = GlobalManager.CardDatabase.GetShelves()
                .Where(shelf => LibraryShelves.IsUnlocked(shelf.Id))
                .ToList();

            // First match wins. Example: if every unlocked shelf has nothing left to discover for
            // this hero, the BASE shelf is returned; the last fallback is only reached when
            // GetShelf yields null for BASE.
            return unlocked.FirstOrDefault(shelf => CardLibrary.GetCardsToDiscover(shelf, heroId).Count > 0)
                   ?? GlobalManager.CardDatabase.GetShelf(LibraryShelfId.BASE)
                   ?? unlocked.FirstOrDefault();
        }

        private void SelectShelf(LibraryShelfDefinition shelf)
        {
            // A null or locked shelf leaves the current selection and the page unchanged.
            if (shelf == null || !LibraryShelves.IsUnlocked(shelf.Id))
            {
                return;
            }

            _selectedShelf = shelf;
            Redraw();
        }

        /// <summary>
        /// The research buttons ask before spending, but only for a research that is affordable or merely unaffordable;
        /// any other outcome redraws the page instead.
        /// </summary>
        /// <param name="check">OK or CANNOT_PAY, the two outcomes knowable before anything is spent.</param>
        public static bool CanAsk(LibraryResearchResult check)
        {
            return check == LibraryResearchResult.OK || check == LibraryResearchResult.CANNOT_PAY;
        }

        private void ResearchRandom()
        {
            // Captured so the confirm callback researches the shelf and hero shown when asking,
            // even if the selection changes while the dialog is open.
            LibraryShelfDefinition shelf = _selectedShelf;
            Enums.HeroId hero = Hero;
            LibraryResearchResult check = CardLibrary.CheckRandomResearch(shelf, hero);
            if (!CanAsk(check))
            {
                Redraw();
                return;
            }

            // With CANNOT_PAY the dialog still opens to show the cost, but its confirm is disabled
            // through canPay.
            Ask("ui_library_random_title", "ui_library_random_confirm", null, shelf.RandomResearchCost, "ui_library_research_button", check == LibraryResearchResult.OK,
                () => RunRandomResearch(shelf, hero));
        }

        private void RunRandomResearch(LibraryShelfDefinition shelf, Enums.HeroId hero)
        {
            // The research re-checks at spend time; on failure or no card it only redraws, and on
            // success it does not redraw here but shows the discovered-card dialog if one exists.
            if (CardLibrary.TryResearchRandom(shelf, hero, out CardDefinition card) != LibraryResearchResult.OK || card == null)
            {
                Redraw();
                return;
            }

            LibraryCardDiscoveredDialogController dialog = Managers.GlobalManager.LibraryCardDiscoveredDialogController;
            if (dialog != null)
            {
                dialog.Show(shelf, hero, card);
            }
        }

        // A card to discover opens its study screen in place of the shelf; its Study asks as below, and a redraw closes it.
        private void ShowCardDetail(CardDefinition card)
        {
            // An unlocked card has nothing to study, so the shelf detail stays.
            if (card == null || CardCollection.IsUnlocked(card.CardId))
            {
                return;
            }

            _studiedCard = card;
            // Redraw reverses this swap, so any redraw, such as a vault or XP change, closes the
            // study panel.
            _shelfDetail.gameObject.SetActive(false);
            _cardDetail.gameObject.SetActive(true);
            _cardDetail.Show(card, _selectedShelf);
        }

        private void ResearchTargeted(CardDefinition card)
        {
            if (card == null || CardCollection.IsUnlocked(card.CardId))
            {
                // Already unlocked: nothing to ask, nothing to spend.
                return;
            }

            LibraryResearchResult check = CardLibrary.CheckTargetedResearch(card);
            if (!CanAsk(check))
            {
                Redraw();
                return;
            }

            // Localized here and passed to Ask, which sets it as the dialog's entity_name
            // variable.
            string cardName = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(card.Title);
            Ask("ui_library_targeted_confirm_title", "ui_library_targeted_confirm", cardName, CardLibrary.GetTargetedCost(card), "ui_library_study_button",
                check == LibraryResearchResult.OK,
                () =>
                {
                    LibraryCardDiscoveredDialogController targetedDialog = GlobalManager.LibraryCardDiscoveredDialogController;
                    // Only a successful research plays the sound; Redraw runs either way and
                    // returns to the shelf view.
                    if (CardLibrary.TryResearchTargeted(card) == LibraryResearchResult.OK && targetedDialog != null)
                    {
                        targetedDialog.PlayDiscoveredSound();
                    }
                    Redraw();
                });
        }

        /// <param name="entityName">Set as the entity_name variable of the dialog's text; null leaves the previous value.</param>
        private static void Ask(string titleKey, string textKey, string entityName, LibraryCost cost, string confirmKey, bool canPay, System.Action onConfirm)
        {
            ConfirmationDialogController dialog = Managers.GlobalManager.ConfirmationDialogController;
            if (dialog == null)
            {
                // With no dialog available the action runs at once when affordable and otherwise
                // nothing happens.
                if (canPay)
                {
                    onConfirm();
                }
                return;
            }

            if (dialog.IsOpen)
            {
                // A request while a dialog is already open is dropped, not queued.
                return;
            }

            if (entityName != null)
            {
                Managers.GlobalManager.LocalizationManager.SetGlobalVariable("entity_name", entityName);
            }

            dialog.Open(textKey, cost != null ? cost.Entries : null, onConfirm, confirmLabel: confirmKey, titleLabel: titleKey, confirmEnabled: canPay);
        }

        private void Redraw()
        {
            // A call while the screen is inactive, for example from a confirmation accepted later,
            // draws nothing.
            if (!isActiveAndEnabled)
            {
                return;
            }

            Enums.HeroId hero = Hero;

            _shelfList.Show(GlobalManager.CardDatabase.GetShelves(), hero, _selectedShelf);
            _cardDetail.gameObject.SetActive(false);
            _shelfDetail.gameObject.SetActive(_selectedShelf != null);
            if (_selectedShelf != null)
            {
                _shelfDetail.Show(_selectedShelf, hero);
            }

            // Rebuilds the layout now so the swapped panels and new list sizes are laid out before
            // the next frame is drawn.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }
    }
}
