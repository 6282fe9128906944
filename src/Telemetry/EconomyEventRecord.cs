using System.Collections.Generic;

namespace Telemetry
{
    // One economy event - the buffered line and the payload row are the same
    // shape, so the file round-trips through JsonUtility with no separate DTO.
    [System.Serializable]
    internal class EconomyEventRecord
    {
        // Action names are part of the server-side contract.
        public const string ActionBuy = "buy";
        /// <summary>
        /// The payload switch matches these strings exactly. Any other action gets only the shared
        /// fields and gold_after.
        /// </summary>
        public const string ActionSell = "sell";
        public const string ActionCraft = "craft";
        public const string ActionQuestReward = "quest_reward";
        public const string ActionQuestCompleted = "quest_completed";
        public const string ActionGuildRenamed = "guild_renamed";
        public const string ActionCardResearch = "card_research";
        public const string ActionCardUpgrade = "card_upgrade";
        public const string ActionPxSeeded = "px_seeded";
        public const string ActionCampaignDeleted = "campaign_deleted";

        public long Sequence;
        public long TimeUnixSeconds;
        public long PlayTimeSeconds;
        public int GuildLevel;
        public string Action;
        public int GoldAfter;

        // When HasPxBalanceAfter is false the payload omits px_balance_after entirely.
        public bool HasPxBalanceAfter;
        /// <summary>
        /// Kept apart from the flag because a balance of zero is a real value that must still be
        /// shipped.
        /// </summary>
        public int PxBalanceAfter;

        public string ItemId;
        public int Quantity;
        public int UnitPrice;
        public string RecipeId;
        public int Crafts;
        public int Produced;
        public int PxSpent;
        public string QuestId;
        public int Gold;
        public int Px;
        public string GuildName;
        public string ResearchType;
        public string ShelfId;
        public string HeroId;
        public string CardId;
        /// <summary>
        /// A null list is written as an empty cost array, never omitted.
        /// </summary>
        public List<EconomyCostEntry> Cost;

        // Target level for card_upgrade.
        public int Level;

        /// <summary>
        /// Only a rename or a campaign deletion counts as priority; any other action, null
        /// included, gives false.
        /// </summary>
        internal static bool IsPriority(string action) => action == ActionGuildRenamed || action == ActionCampaignDeleted;
    }

    [System.Serializable]
    internal class EconomyCostEntry
    {
        public string ItemId;
        public int Quantity;
    }
}
