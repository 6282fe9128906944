using Enums;
using System.Collections.Generic;

/// <summary>
/// Resource amounts (gold, keys and similar) keyed by resource type.
/// </summary>
public class ResourceInventory
{
    private Dictionary<ResourceTypeEnum, int> resources = new Dictionary<ResourceTypeEnum, int>();

    public int Get(ResourceTypeEnum type)
    {
        // Missing types read as 0, which matches Set removing entries that reach zero.
        return resources.TryGetValue(type, out int amount) ? amount : 0;
    }

    // Zero and negative amounts are removed so the save stays clean.
    public void Set(ResourceTypeEnum type, int value)
    {
        if (value <= 0)
        {
            resources.Remove(type);
            return;
        }
        resources[type] = value;
    }

    /// <summary>
    /// Add bypasses Set, so the amount is stored as given; Add(type, 0) on a missing type keeps a 0
    /// entry.
    /// </summary>
    public void Add(ResourceTypeEnum type, int amount)
    {
        if (!resources.ContainsKey(type))
        {
            resources[type] = 0;
        }
        resources[type] += amount;
    }

    /// <summary>
    /// Spends the amount if available; returns false (spending nothing) when short.
    /// </summary>
    public bool Spend(ResourceTypeEnum type, int amount)
    {
        // Checks before changing anything: with 5 held, Spend 7 returns false and keeps 5, while
        // Spend 5 removes the entry.
        int current = Get(type);
        if (current < amount)
        {
            return false;
        }

        Set(type, current - amount);
        return true;
    }

    public Dictionary<ResourceTypeEnum, int> GetAll()
    {
        // Returns a copy, so callers can't change stored amounts through it.
        return new Dictionary<ResourceTypeEnum, int>(resources);
    }

    /// <summary>
    /// By default this asks for at least one unit.
    /// </summary>
    public bool Has(ResourceTypeEnum type, int amount = 1)
    {
        return Get(type) >= amount;
    }
}
