using Enums;
using System;
using System.Collections.Generic;

namespace Game.Save
{
    /// <summary>
    /// Hero state applied before the dungeon is rebuilt; buffs are cleared and re-added from Buffs
    /// afterwards.
    /// </summary>
    [Serializable]
    public class PlayerSnapshot
    {
        public HeroId HeroId;
        public int Level;
        public List<StatEntry> Stats = new List<StatEntry>();
        public List<ResourceEntry> Resources = new List<ResourceEntry>();
        public List<ItemStackSave> Inventory = new List<ItemStackSave>();
        public List<ItemStackSave> Gear = new List<ItemStackSave>();
        public List<GuildItemEntry> GuildItems = new List<GuildItemEntry>();

        // Preserved draw order of the long-term card pool.
        public List<CardId> AvailableCards = new List<CardId>();
        /// <summary>
        /// Saved separately from Hand because a hand can be smaller than the hero's hand size.
        /// </summary>
        public int CardHandSize;

        // How many leading AvailableCards entries are class cards, which sit
        // ahead of the paid cards. The underlying CardSet keeps no record of
        // this; the split end ran once at PlayerInstance.Load and only its
        // count survived. -1 on pre-v5 snapshots, where the boundary must be
        // recomputed by counting the entries the hero can still draw.
        public int StartingCardCount;

        // Per-card upgrade level by card name, sparse: absent cards are level 0.
        public List<CardLevelEntry> CardLevels = new List<CardLevelEntry>();
        /// <summary>
        /// Each entry is resolved by prefab key on restore, and an unresolvable key is logged and
        /// skipped.
        /// </summary>
        public List<BuffSnapshot> Buffs = new List<BuffSnapshot>();
    }

    [Serializable]
    public class GuildItemEntry
    {
        public ItemId ItemId;
        public int Quantity;
    }

    [Serializable]
    public class StatEntry
    {
        /// <summary>
        /// Only base values are stored; modified values come back from the restored buffs.
        /// </summary>
        public Stats.StatID Id;
        public float BaseValue;
    }

    [Serializable]
    public class ResourceEntry
    {
        public ResourceTypeEnum Type;
        public int Amount;
    }

    [Serializable]
    public class BuffSnapshot
    {
        // Resolved through RunContentRegistry.TryResolveBuff / TryResolveBuffAt
        // on restore.
        public string BuffPrefabKey;

        public int StartTurn;
        public int Duration;
        public int PrimaryAmount;
        public int Features;
        public string DungeonUniqueTag;
        public string TargetUniqueTag;

        // 0 for every current buff. Lets a buff expire on charge lists.
        public int Charges;

        // CardId.None on buffs that did not come from a card: every stat
        // effect and almost every status. Used when restoring ValueOverride,
        // which has no prefab of its own to resolve.
        public CardId SourceCardId;
    }
}
