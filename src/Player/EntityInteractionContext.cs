using Enums;

namespace Player
{
    /// <summary>
    /// Immutable pair naming which entity to resolve and which dungeon it belongs to.
    /// Being a record, it compares by value over both fields and can be copied with
    /// `with` expressions.
    /// </summary>
    public record EntityInteractionContext
    {
        /// <summary>
        /// Public fields, so value equality covers both this field and DungeonTag.
        /// </summary>
        public GameEntityId GameEntityId;
        public string DungeonTag;

        /// <summary>
        /// Both values are stored as given, with no check for null.
        /// </summary>
        public EntityInteractionContext(GameEntityId entityId, string dungeonTag)
        {
            GameEntityId = entityId;
            DungeonTag = dungeonTag;
        }
    }
}
