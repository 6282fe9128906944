/*
 * Creature entity that inherits its stats, HP, armor and health-number logic unchanged.
 */
namespace GameEntities
{
    public class GameEntityTrap : GameEntityCreature
    {
    }
}
