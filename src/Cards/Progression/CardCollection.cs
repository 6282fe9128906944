using System.Collections.Generic;
using Cards.Shelves;
using Enums;
using Events;
using Managers;
using Player;
using UnityEngine;

namespace Cards.Progression
{
    /// <summary>
    /// The set of cards unlocked on an account, kept on <see cref="AccountData"/> together with the cards' levels.
    /// </summary>
    /// <remarks>
    /// This is the single place that decides whether a card is part of the collection. Gameplay that
    /// only needs to know whether a card is unlocked should go through <see cref="IsUnlocked"/> rather
    /// than reading the account directly.
    /// </remarks>
    public static class CardCollection
    {
        #region Reconciliation

        /// <summary>
        /// Reconciles an account against everything that may have become true on it since it was saved.
        /// </summary>
        /// <returns>True when the account changed; the caller saves.</returns>
        public static bool Reconcile(AccountData accountData)
        {
            // Reconciling only covers library shelves and the cards they give out right away; it
            // does not clamp card levels.
            return LibraryShelves.EvaluateUnlocks(accountData);
        }

        #endregion

        /// <summary>Adds a card to the collection.</summary>
        /// <returns>True if the card was newly unlocked; false when it was already present, unknown, or the account is unavailable.</returns>
        public static bool UnlockCard(CardId cardId)
        {
            // NONE is rejected before anything else, so it is never looked up in the database or
            // stored.
            if (cardId == CardId.NONE)
                return false;

            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            if (accountData == null)
            {
                Debug.LogError($"CARD_COLLECTION : no account data, cannot unlock card {cardId}");
                return false;
            }

            // A card the database doesn't know can never be displayed; storing it just leaves the
            // collection with an unresolvable hole in it.
            if (GlobalManager.CardDatabase.GetPrefab(cardId) == null)
            {
                Debug.LogWarning($"CARD_COLLECTION : card {cardId} is not in the card database; not unlocked.");
                return false;
            }

            // False when the card is already held, which leaves a repeated unlock as a no-op.
            bool unlocked = accountData.AddUnlockedCard(cardId);
            if (unlocked)
                Debug.Log($"CARD_COLLECTION : card {cardId} unlocked");

            return unlocked;
        }

        /// <summary>True when the card belongs to the collection.</summary>
        public static bool IsUnlocked(CardId cardId)
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            return accountData != null && accountData.IsCardUnlocked(cardId);
        }

        #region Levels

        /// <summary>The card's current level, or 0 when there is no account.</summary>
        public static int GetLevel(CardId cardId)
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            return accountData != null ? accountData.GetCardLevel(cardId) : 0;
        }

        /// <summary>The card as it should appear after the research held in the account.</summary>
        /// <remarks>
        /// One call rather than a database lookup and a level lookup at every site.  May return null:
        /// the database does when the card is unknown or has no prefab.
        /// </remarks>
        public static CardDefinition GetResolved(CardId cardId)
        {
            return GlobalManager.CardDatabase.GetResolved(cardId, GetLevel(cardId));
        }

        /// <summary>Brings every unlocked card within its authored range, fixing a level stored before the cap existed.</summary>
        /// <returns>True when a level changed; the caller saves.</returns>
        public static bool ClampLevels(AccountData accountData)
        {
            bool changed = false;
            // A card whose level was never set does not appear here, so only stored levels get
            // clamped.
            foreach (CardId cardId in accountData.GetLeveledCards())
            {
                CardDefinition card = GlobalManager.CardDatabase.GetPrefab(cardId);
                if (card == null)
                    continue; // a removed card keeps its stored level; it is never displayed

                int level = accountData.GetCardLevel(cardId);
                // Levels are only lowered here, never raised.
                if (level > card.MaxUpgradeLevel)
                {
                    Debug.Log($"CARD_COLLECTION : {cardId} stored at level {level}, above its maximum {card.MaxUpgradeLevel}; clamped.");
                    accountData.SetCardLevel(cardId, card.MaxUpgradeLevel);
                    changed = true;
                }
            }
            return changed;
        }
        #endregion

        #region Queries

        /// <summary>Whether the collected card is usable by the given hero; common cards are usable by all.</summary>
        public static bool IsAvailableTo(CardId cardId, HeroId heroId)
        {
            if (!IsUnlocked(cardId))
                return false;

            CardDefinition card = GlobalManager.CardDatabase.GetPrefab(cardId);
            return card != null && (card.HeroId == heroId || card.HeroId == HeroId.COMMON);
        }

        /// <summary>The collected cards usable by the given hero, the hero's own first and then the common ones.</summary>
        public static List<CardId> GetAvailableCards(HeroId heroId)
        {
            List<CardId> result = new List<CardId>();
            AddUnlockedCardsOf(heroId, result);
            // This stops the common cards from being added a second time when the hero asked for
            // is COMMON itself.
            if (heroId != HeroId.COMMON)
                AddUnlockedCardsOf(HeroId.COMMON, result);
            return result;
        }

        private static void AddUnlockedCardsOf(HeroId heroId, List<CardId> result)
        {
            foreach (CardDefinition card in GlobalManager.CardDatabase.GetCardsByHero(heroId))
            {
                // The Contains check keeps the list free of duplicates, at the cost of a linear
                // scan for each card.
                if (IsUnlocked(card.CardId) && !result.Contains(card.CardId))
                    result.Add(card.CardId);
            }
        }

        #endregion
    }
}
