/*
 * Menu marker flags, where None matches no menu.
 */
namespace Utils.Markers
{
    [System.Flags]
    public enum UIMenuMarkerType
    {
        None             = 0,
        MainMenu         = 1 << 0,
        DeckBuilder      = 1 << 1,
        GuildPageOpened  = 1 << 2,
        CityMarketPage   = 1 << 3,
        /// <summary>
        /// All is ~0, every bit set, so it also covers any marker added later.
        /// </summary>
        All              = ~0
    }
}
