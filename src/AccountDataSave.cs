using Enums;
using System.Collections.Generic;

/// <summary>
/// Account-scoped persistent progression: heroes, guild, run/world stats, inventories,
/// market state and world unlocks.
/// </summary>
[System.Serializable]
public class AccountDataSave
{
    // Version of this account save layout.
    public int VersionMajor;
    public int VersionMinor;

    public string CampaignId;
    public int SlotIndex;
    public bool MigratedFromLegacy;

    /// <summary>
    /// UTC timestamps kept as strings; this class neither parses nor checks them.
    /// </summary>
    public string CreatedUtc;
    public string LastSessionUtc;
    public List<HeroId> HeroesPlayed;

    public string GuildName;
    public int GuildLevel;
    public int Xp;
    /// <summary>
    /// Xp and SpendableXp are separate fields, so spending need not lower the total.
    /// </summary>
    public int SpendableXp;
    public bool SpendableXpSeeded;

    public int TotalGamesPlayed;
    public int TotalGamesLost;
    public int TotalGamesRetreated;
    public int TotalGoldLooted;
    public int TotalExploredTileCount;
    public int TotalPlacedTileCount;

    public HeroId SelectedHeroId;
    /// <summary>
    /// Double keeps sub-second precision as the total grows large.
    /// </summary>
    public double PlayTimeSeconds;

    public List<EntityInteraction> InteractedEntities;
    public List<PropertyEntry> Properties;
    public List<Player.PlayerDeck> PlayerDecks;
    public List<InventorySave> Inventories;
    public List<GearCheckoutEntry> GearCheckouts;
    public List<RecipeId> UnlockedRecipeIds;
    public MarketSave Market;

    // Account-scoped UI memory: which tab was last shown per tab-group.
    public List<TabSelectionEntry> LastSelectedTabs;

    // Account-scoped world/POI unlocks.
    public List<LibraryShelfId> UnlockedLibraryShelves;
    public List<CardId> UnlockedCardIds;
    // Level of every card.
    public List<CardLevelEntry> CardLevels;
}
