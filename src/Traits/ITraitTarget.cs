/*
 * A trait acts on a target through this contract. Stats are read back as floats, while the Try
 * methods take integer amounts and report success through a bool.
 */
namespace Traits
{
    public interface ITraitTarget
    {
        UnityEngine.GameObject GetGameObject();

        float GetStat(Stats.StatID statID);
        bool TrySetStat(Stats.StatID statID, int amount);
        bool TryAddResource(Enums.ResourceTypeEnum resourceType, int amount);
        bool TryAddStat(Stats.StatID statID, int amount);
    }
}
