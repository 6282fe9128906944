/*
 * Account fields with implicit values 0 to 10 in declaration order, so inserting a member
 * renumbers every one after it.
 */
namespace Player
{
    public enum AccountDataField
    {
        GuildName,
        GuildLevel,
        Px,
        Gold,
        TotalGamesPlayed,
        TotalGamesWon,
        TotalGamesLost,
        TotalGamesRetreated,
        TotalExploredTileCount,
        SelectedHeroId,
        SpendableXp
    }
}
