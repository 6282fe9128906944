/*
 * Door entity that adds nothing to the base entity's authored data.
 */
namespace GameEntities
{
    public class GameEntityDoor : GameEntity
    {
    }
}
