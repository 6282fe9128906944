using System;
using System.Collections.Generic;
using Enums;
using Managers;
using Player;
using UnityEngine;

namespace Cards.Shelves
{
    /// <summary>
    /// The library's shelves: which are available, and the pass that opens the ones whose conditions hold.
    /// </summary>
    public static class LibraryShelves
    {
        /// <summary>Fired once per shelf, when its conditions first hold and it becomes available. Its reward cards are unlocked in the same pass.</summary>
        public static event Action<LibraryShelfDefinition> OnShelfUnlocked;

        /// <summary>True when the shelf is unlocked on the current account.</summary>
        public static bool IsUnlocked(LibraryShelfId shelfId)
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            return accountData != null && accountData.IsLibraryShelfUnlocked(shelfId);
        }

        /// <summary>
        /// Opens every shelf whose conditions hold, then unlocks the cards of every unlocked shelf that are
        /// available immediately.
        /// </summary>
        /// <returns>True when anything changed; the caller saves.</returns>
        public static bool EvaluateUnlocks(AccountData accountData)
        {
            if (accountData == null)
                return false;

            bool changed = false;
            IReadOnlyList<LibraryShelfDefinition> shelves = GlobalManager.CardDatabase.GetShelves();

            foreach (LibraryShelfDefinition shelf in shelves)
            {
                // Shelves that are already open are skipped, so OnShelfUnlocked fires only once
                // per shelf over the life of the account.
                if (accountData.IsLibraryShelfUnlocked(shelf.Id) || !shelf.ConditionsMet(accountData))
                    continue;

                accountData.AddUnlockedLibraryShelf(shelf.Id);
                changed = true;
                Debug.Log($"LIBRARY_SHELVES : shelf {shelf.Id} unlocked");
                OnShelfUnlocked?.Invoke(shelf);
            }

            // A second pass, so that cards on shelves opened in the first pass are handed out in
            // the same call.
            foreach (LibraryShelfDefinition shelf in shelves)
            {
                if (!accountData.IsLibraryShelfUnlocked(shelf.Id))
                    continue;

                foreach (CardDefinition card in GlobalManager.CardDatabase.GetCardsByShelf(shelf.Id))
                {
                    // Goes straight to the account and skips the database check in
                    // CardCollection.UnlockCard; a card already held reports no change.
                    if (card.AvailableImmediately)
                        changed |= accountData.AddUnlockedCard(card.CardId);
                }
            }

            return changed;
        }

        /// <summary>Evaluates on the current account and saves when something changed.</summary>
        public static bool EvaluateAndSave()
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            // Nothing is saved when nothing changed; a null account also ends up here, because
            // EvaluateUnlocks returns false for it.
            if (!EvaluateUnlocks(accountData))
                return false;

            accountData.Save();
            return true;
        }
    }
}
