using System;
using System.Collections.Generic;
using Enums;
using Cards.Progression;
using Cards.Upgrades;
using Events;
using Managers;
using Player;
using Telemetry;
using UnityEngine;

namespace Cards.Shelves
{
    /// <summary>
    /// The runtime service of the card library: researches cards (randomly or a chosen one), reports
    /// what is discoverable, and unlocks cards.
    /// </summary>
    /// <remarks>
    /// Every operation has the same shape:  Check* says whether it would succeed and why not, without
    /// changing anything;  Try* re-checks, takes the resources, unlocks the card, saves, and may
    /// therefore still refuse.
    /// </remarks>
    public static class CardLibrary
    {
        /// <summary>
        /// Random research reads through this rather than Random.Range directly, so a test can make the
        /// outcome deterministic:  CardLibrary.RandomIndex = _ => 0.  It still has to go through the
        /// research code, which also takes the resources, unlocks the card, saves and fires the event.
        /// </summary>
        public static Func<int, int> RandomIndex = (int count) => UnityEngine.Random.Range(0, count);

        /// <summary>
        /// Fired once per successful research, after the card is unlocked and the account saved.
        /// </summary>
        public static event Action<LibraryResearchEvent> OnCardResearched;

        /// <summary>
        /// Fired once per successful upgrade, after the resources are taken, the new level stored and
        /// the account saved.
        /// </summary>
        public static event Action<LibraryUpgradeEvent> OnCardUpgraded;

        /// <summary>All the cards of <paramref name="shelf"/> belonging to <paramref name="heroId"/>, discovered or not.</summary>
        public static List<CardDefinition> GetCardsOf(LibraryShelfDefinition shelf, HeroId heroId)
        {
            // A new list on every call, so a caller may filter or sort it without touching the
            // database.
            List<CardDefinition> cards = new List<CardDefinition>();
            // A null shelf yields an empty list rather than an error, so the counts and candidates
            // built on it are simply zero.
            if (shelf == null)
                return cards;

            foreach (CardDefinition card in GlobalManager.CardDatabase.GetCardsByShelf(shelf.Id))
            {
                // Only the exact hero matches; common cards on the shelf are not included for
                // another hero.
                if (card.HeroId == heroId)
                    cards.Add(card);
            }
            return cards;
        }

        /// <summary>What targeted research would reveal — the cards of the shelf for the given hero that are still locked.</summary>
        public static List<CardDefinition> GetCardsToDiscover(LibraryShelfDefinition shelf, HeroId heroId)
        {
            List<CardDefinition> cards = GetCardsOf(shelf, heroId);
            // Run against the current account, so the result changes as soon as a research unlocks
            // a card.
            cards.RemoveAll(cardDefinition => CardCollection.IsUnlocked(cardDefinition.CardId));
            return cards;
        }

        /// <summary>How many of the shelf's cards, for the given hero, are discovered: <c>(discovered, total)</c>.</summary>
        public static (int discovered, int total) GetProgress(LibraryShelfDefinition shelf, HeroId heroId)
        {
            List<CardDefinition> cards = GetCardsOf(shelf, heroId);
            int discovered = 0;
            foreach (CardDefinition card in cards)
            {
                if (CardCollection.IsUnlocked(card.CardId))
                    discovered++;
            }
            // With no account every card counts as undiscovered, e.g. a shelf of 5 cards for the
            // hero gives (0, 5).
            return (discovered, cards.Count);
        }

        /// <summary>The price of targeted research on the card — its own if it has one, else its shelf's.  Null when neither is set.</summary>
        public static LibraryCost GetTargetedCost(CardDefinition cardDefinition)
        {
            if (cardDefinition == null)
                return null;
            // A card overrides; a null or empty override inherits, so clearing one puts it back on the shelf's price.
            if (cardDefinition.TargetedResearchCostOverride != null && cardDefinition.TargetedResearchCostOverride.IsSet)
                return cardDefinition.TargetedResearchCostOverride;
            // The shelf's targeted price is returned as it is, even when it is not set; callers
            // test IsSet.
            LibraryShelfDefinition shelf = GlobalManager.CardDatabase.GetShelfOf(cardDefinition.CardId);
            return shelf != null ? shelf.TargetedResearchCost : null;
        }

        /// <summary>What it costs to reach <paramref name="level"/> — the card's step if it has one, else its shelf's.  Null when neither is set.</summary>
        public static LibraryCost GetUpgradeCost(CardDefinition cardDefinition, int level)
        {
            // A missing step means there is no such level, which comes back as null before any
            // cost is looked at.
            CardUpgradeLevel step = cardDefinition != null ? cardDefinition.GetUpgradeLevel(level) : null;
            if (step == null)
                return null;

            // The card's own step cost wins over the shelf's, in the same way as with the targeted
            // price.
            if (step.Cost != null && step.Cost.IsSet)
                return step.Cost;

            LibraryShelfDefinition shelf = GlobalManager.CardDatabase.GetShelfOf(cardDefinition.CardId);
            LibraryCost shelfCost = shelf != null ? shelf.GetUpgradeCost(level) : null;
            return shelfCost != null && shelfCost.IsSet ? shelfCost : null;
        }

        /// <summary>True when the card cannot be upgraded any further.</summary>
        public static bool IsAtMaxLevel(CardDefinition cardDefinition)
        {
            // A null card counts as at its maximum, so the upgrade path refuses it instead of
            // reading its level.
            return cardDefinition == null || CardCollection.GetLevel(cardDefinition.CardId) >= cardDefinition.MaxUpgradeLevel;
        }

        /// <summary>Whether the guild can pay the cost right now.</summary>
        public static bool CanPay(LibraryCost cost)
        {
            // An unset cost is reported as unpayable rather than free, so nothing is ever granted
            // for nothing.
            if (cost == null || !cost.IsSet)
                return false;

            // Summed totals are checked, so an item listed twice is compared against its full
            // amount: 3 and 2 of one item need 5 in stock.
            foreach ((ItemId item, int quantity) in cost.GetTotals())
            {
                if (GlobalManager.GuildLogic.GetItemQuantity(item) < quantity)
                    return false;
            }
            return true;
        }

        #region Checks

        /// <summary>Whether random research on <paramref name="shelf"/> for <paramref name="heroId"/> could run right now.</summary>
        public static LibraryResearchResult CheckRandomResearch(LibraryShelfDefinition shelf, HeroId heroId)
        {
            // The order of the checks sets which reason is reported when several apply; the
            // account comes first because every later check reads it.
            if (GlobalManager.GameContext == null || GlobalManager.GameContext.AccountData == null)
                return LibraryResearchResult.NO_ACCOUNT;

            if (shelf == null)
                return LibraryResearchResult.UNKNOWN_SHELF;

            if (!LibraryShelves.IsUnlocked(shelf.Id))
                return LibraryResearchResult.SHELF_LOCKED;

            // Checked before the cost so that a completed shelf reports NOTHING_TO_DISCOVER rather
            // than an affordability problem.
            if (GetCardsToDiscover(shelf, heroId).Count == 0)
                return LibraryResearchResult.NOTHING_TO_DISCOVER;

            if (!shelf.RandomResearchCost.IsSet)
                return LibraryResearchResult.NO_COST;

            if (!CanPay(shelf.RandomResearchCost))
                return LibraryResearchResult.CANNOT_PAY;

            return LibraryResearchResult.OK;
        }

        /// <summary>Whether targeted research on <paramref name="cardDefinition"/> could run right now.</summary>
        public static LibraryResearchResult CheckTargetedResearch(CardDefinition cardDefinition)
        {
            if (GlobalManager.GameContext == null || GlobalManager.GameContext.AccountData == null)
                return LibraryResearchResult.NO_ACCOUNT;

            LibraryShelfDefinition shelf = cardDefinition != null ? GlobalManager.CardDatabase.GetShelfOf(cardDefinition.CardId) : null;
            if (shelf == null)
                return LibraryResearchResult.NOT_ON_SHELF;

            // The card's shelf decides the lock state; the hero plays no part in targeted
            // research.
            if (!LibraryShelves.IsUnlocked(shelf.Id))
                return LibraryResearchResult.SHELF_LOCKED;

            if (CardCollection.IsUnlocked(cardDefinition.CardId))
                return LibraryResearchResult.ALREADY_OWNED;

            LibraryCost cost = GetTargetedCost(cardDefinition);
            if (cost == null || !cost.IsSet)
                return LibraryResearchResult.NO_COST;

            if (!CanPay(cost))
                return LibraryResearchResult.CANNOT_PAY;

            return LibraryResearchResult.OK;
        }

        /// <summary>Whether the card could be upgraded one level right now.</summary>
        public static LibraryUpgradeResult CheckUpgrade(CardDefinition cardDefinition)
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            if (accountData == null)
                return LibraryUpgradeResult.NO_ACCOUNT;

            if (cardDefinition == null || !CardCollection.IsUnlocked(cardDefinition.CardId))
                return LibraryUpgradeResult.NOT_OWNED;

            if (IsAtMaxLevel(cardDefinition))
                return LibraryUpgradeResult.AT_MAX;

            int nextLevel = CardCollection.GetLevel(cardDefinition.CardId) + 1;
            // The next step is dereferenced without a null test; IsAtMaxLevel above has already
            // ruled out going past MaxUpgradeLevel.
            if (!cardDefinition.GetUpgradeLevel(nextLevel).RequirementsMet(accountData))
                return LibraryUpgradeResult.REQUIREMENTS_NOT_MET;

            LibraryCost cost = GetUpgradeCost(cardDefinition, nextLevel);
            if (cost == null || !cost.IsSet)
                return LibraryUpgradeResult.NO_COST;

            if (!CanPay(cost))
                return LibraryUpgradeResult.CANNOT_PAY;

            return LibraryUpgradeResult.OK;
        }

        #endregion

        #region Actions

        /// <summary>Researches a random, still locked, card of <paramref name="shelf"/> for <paramref name="heroId"/>.</summary>
        /// <param name="obtained">The card found; null when the research did not run.</param>
        public static LibraryResearchResult TryResearchRandom(LibraryShelfDefinition shelf, HeroId heroId, out CardDefinition obtained)
        {
            obtained = null;

            LibraryResearchResult check = CheckRandomResearch(shelf, heroId);
            if (check != LibraryResearchResult.OK)
                return Refuse(check, $"random research of {(shelf != null ? shelf.Id.ToString() : "<no shelf>")} for {heroId}");

            // Nothing else can have been added since the check without a research running and saving.
            List<CardDefinition> candidates = GetCardsToDiscover(shelf, heroId);
            // The clamp keeps a RandomIndex replacement that returns out of range from indexing
            // outside the list; the check has made sure the count is at least 1.
            int chosen = Mathf.Clamp(RandomIndex(candidates.Count), 0, candidates.Count - 1);

            // The shelf's random price is charged no matter which card is drawn.
            return Complete(LibraryResearchType.RANDOM, shelf, heroId, candidates[chosen], shelf.RandomResearchCost, out obtained);
        }

        /// <summary>Researches a specific card.</summary>
        /// <param name="cardDefinition">The card to unlock; its shelf decides the price.</param>
        public static LibraryResearchResult TryResearchTargeted(CardDefinition cardDefinition)
        {
            LibraryResearchResult check = CheckTargetedResearch(cardDefinition);
            if (check != LibraryResearchResult.OK)
                return Refuse(check, $"targeted research of {(cardDefinition != null ? cardDefinition.CardId.ToString() : "<no card>")}");

            LibraryShelfDefinition shelf = GlobalManager.CardDatabase.GetShelfOf(cardDefinition.CardId);
            // The hero comes from the card itself, since targeted research is not asked for on
            // behalf of a hero.
            return Complete(LibraryResearchType.TARGETED, shelf, cardDefinition.HeroId, cardDefinition, GetTargetedCost(cardDefinition), out _);
        }

        /// <summary>Takes the research cost, unlocks the card, saves, tells the telemetry and fires <see cref="OnCardResearched"/>.</summary>
        private static LibraryResearchResult Complete(LibraryResearchType type, LibraryShelfDefinition shelf, HeroId heroId, CardDefinition card, LibraryCost cost, out CardDefinition obtained)
        {
            obtained = null;
            // The totals are worked out once, so the amount paid, logged, recorded and carried by
            // the event is always the same list.
            List<(ItemId item, int quantity)> totals = cost.GetTotals();

            // The checks have said this is payable; a refusal here is a spend racing another, and stops
            // before anything is unlocked so the card and the resources cannot fall apart.
            if (!Pay(totals))
                return Refuse(LibraryResearchResult.CANNOT_PAY, $"{type} research of {card.CardId}: a spend failed after the check");

            // The return value is not checked: the payment is already made when UnlockCard is
            // reached.
            CardCollection.UnlockCard(card.CardId);
            // Saved immediately: an unlock only counts once it is on disk.
            GlobalManager.GameContext.AccountData.Save();

            Debug.Log($"CARD_LIBRARY : {type} research of shelf {shelf.Id} for {heroId} obtained {card.CardId}");
            // Telemetry and the event run only after the save, so listeners never see a card that
            // is not yet stored.
            TelemetryManager.RecordCardResearch(type, shelf.Id, heroId, card.CardId, totals);

            OnCardResearched?.Invoke(new LibraryResearchEvent(type, shelf, heroId, card, totals));
            obtained = card;
            return LibraryResearchResult.OK;
        }

        /// <summary>Raises the card one level, storing it so it improves the live card.</summary>
        public static LibraryUpgradeResult TryUpgrade(CardDefinition cardDefinition)
        {
            LibraryUpgradeResult check = CheckUpgrade(cardDefinition);
            if (check != LibraryUpgradeResult.OK)
            {
                Debug.Log($"CARD_LIBRARY : upgrade of {(cardDefinition != null ? cardDefinition.CardId.ToString() : "<no card>")} refused - {check}");
                return check;
            }

            // The level is read again rather than passed from the check, so it matches the account
            // at the moment of payment.
            int nextLevel = CardCollection.GetLevel(cardDefinition.CardId) + 1;
            // Even when the checks passed it must be read again: this is the cost that is about to be paid.
            List<(ItemId item, int quantity)> totals = GetUpgradeCost(cardDefinition, nextLevel).GetTotals();

            // The checks said this is payable; a refusal here is a spend racing another, and stops
            // before the level is stored so the card and the resources cannot fall apart.
            if (!Pay(totals))
            {
                Debug.Log($"CARD_LIBRARY : upgrade of {cardDefinition.CardId}: a spend failed after the check - {LibraryUpgradeResult.CANNOT_PAY}");
                return LibraryUpgradeResult.CANNOT_PAY;
            }

            AccountData accountData = GlobalManager.GameContext.AccountData;
            // The level only moves one step at a time; nextLevel is always the current level plus
            // one.
            accountData.SetCardLevel(cardDefinition.CardId, nextLevel);
            // Saved immediately: an upgrade only counts once it is on disk.
            accountData.Save();

            Debug.Log($"CARD_LIBRARY : {cardDefinition.CardId} upgraded to level {nextLevel}");
            TelemetryManager.RecordCardUpgrade(cardDefinition.CardId, cardDefinition.HeroId, nextLevel, totals);

            OnCardUpgraded?.Invoke(new LibraryUpgradeEvent(cardDefinition, nextLevel, totals));
            return LibraryUpgradeResult.OK;
        }

        /// <summary>Takes an already checked total; returns false, having put back what was spent, when some item was missing.</summary>
        private static bool Pay(List<(ItemId item, int quantity)> totals)
        {
            // Items are spent one at a time, in the order of the totals, and whatever was taken is
            // tracked so a failure partway can be undone.
            Guild.GuildLogic guild = GlobalManager.GuildLogic;
            List<(ItemId item, int quantity)> spent = new List<(ItemId item, int quantity)>();

            foreach ((ItemId item, int quantity) in totals)
            {
                if (!guild.SpendItem(item, quantity))
                {
                    Debug.LogError($"CARD_LIBRARY : failed to spend {quantity}x {item}; putting back what was spent.");
                    // Only the entries that went through are refunded; the one that failed took
                    // nothing.
                    foreach ((ItemId given, int amount) in spent)
                        guild.RefundItem(given, amount);
                    return false;
                }
                spent.Add((item, quantity));
            }
            return true;
        }

        /// <summary>Logs a refusal and hands the result back, so an entry point can end in one line.</summary>
        private static LibraryResearchResult Refuse(LibraryResearchResult result, string what)
        {
            Debug.Log($"CARD_LIBRARY : {what} refused - {result}");
            return result;
        }

        #endregion
    }
}
