/*
 * Game metrics fields with implicit values 0 to 5 in declaration order.
 */
namespace UI
{
    public enum GameMetricsField
    {
        TotalTilePlaced,
        TotalExploredTiles,
        TriggeredTraps,
        DefeatedCreatures,
        ExploredFloors,
        ShiftedTiles,
    }
}
