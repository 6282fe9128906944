/*
 * Integer identifiers for the damage-number spawners, with NONE at zero and the others numbered 1
 * to 5.
 */
namespace Enums
{
    public enum DamageNumberSpawnerId
    {
        NONE = 0,
        HEALING_3D = 1,
        DAMAGE_3D = 2,
        ACTION_POINTS_3D = 3,
        CARD_REJECTION_3D = 4,
        ENCOUNTER_REFUSAL_3D = 5,
    }
}
