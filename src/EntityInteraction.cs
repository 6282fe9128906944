/*
 * Serializable record pairing an entity id and dungeon tag with an integer.
 */
using Enums;

[System.Serializable]
public class EntityInteraction
{
    public GameEntityId EntityId;
    public string DungeonTag;
    public int Value;
}
