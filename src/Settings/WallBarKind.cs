namespace Settings
{
    /// <summary>
    /// Which kind of marking a Wall bar shows on a wall-framed side of a placed tile.
    /// GRID is the entrance on the dungeon grid around a placed tile (tile::grid markings);
    /// TILE marks an authored wall cell (tile:: markings). Grid wins over a tile marking on a
    /// side where both sources could show one.
    /// </summary>
    public enum WallBarKind
    {
        /// <summary>
        /// GRID takes precedence over TILE on a shared side.
        /// </summary>
        GRID,
        TILE
    }
}
