namespace UI.RootMenu
{
    /// <summary>
    /// How the campaign slots behave when the menu opens for their page.
    /// </summary>
    public enum CampaignListMode
    {
        /// <summary>
        /// Load opens the campaign in a slot; Replace writes over it.
        /// </summary>
        Load,
        Replace
    }
}
