namespace Events
{
    /// <summary>
    /// Enumerates game events. You can trigger/listen on these events.
    /// Every time an event is added, an equivalent data-less event must be added.
    /// </summary>
    public enum GameEventType
    {
        /// <summary>
        /// Adding a type here also needs a matching data-less event, as the summary above says.
        /// </summary>
        GameStart,
        /// <summary>
        /// The members below carry implicit values.
        /// </summary>
        DungeonNextLevelStart,
        GameEnd,
        /// <summary>
        /// Inserting a member shifts the value of every later one.
        /// </summary>
        PlayedCard, // A card (tile or spell) was played
        EncounterEnd,
        PlayerDefeat,
        DungeonExplorationEnd,
        DungeonTilePlaced,
        DungeonTileRotation,
        DungeonTileMoved,
        DungeonBuildEnd,
        BeforePlayerDealDamage,
        BeforePlayerTakeDamage,
        DamageDealt,
        TileInteractionEnd,
        ActionPointsChange,
        PlayerHandReset,
        TurnStart,
        GuildLevelUp,
        LocalizationLoaded,
        ObjectiveAchieved,
        ObjectiveFailed,
        PlayerBuffUpdated,
        DungeonShifted,
        MaxApChanged,
        DungeonTilePlacedMovementEnd,

        // ExperienceManager
        PlayerLevelUp,
        XpGained,

        QuestCompleted,
        EncounterTriggered,
        /// <summary>
        /// Raised once a run's loot has been banked.
        /// </summary>
        RunLootBanked,
        DungeonBoardMoved,
        UiPanelOpened,
        TutorialDialogButton,
        GamePhaseChanged,
        CombatPanelOpened,
    }
}
