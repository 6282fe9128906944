/*
 * Copies inspector stat values into a table keyed by StatID when Awake runs. Current action points
 * start equal to the action point maximum.
 */
using System.Collections.Generic;
using Stats;
using UnityEngine;

namespace Units
{
  public class UnitDefinition: MonoBehaviour
  {
    [SerializeField]
    private int _hp_base;
    [SerializeField]
    private int _hp_per_level;
    [SerializeField]
    private int _hp_max;
    [SerializeField]
    private int _armor_base;
    [SerializeField]
    private int _armor_per_level;
    [SerializeField]
    private int _armor_max;
    [SerializeField]
    private int _action_point_max;
    [SerializeField]
    private int _weapons_max;
    [SerializeField]
    private int _keys_max;
    [SerializeField]
    private int _xp;

    private Dictionary<StatID, float> _baseStatTable;

    public Dictionary<StatID, float> GetStatDefinition()
    {
      // Returns the live table, not a copy, so changes made by callers affect later GetStatValue
      // results. The table is null before Awake.
      return _baseStatTable;
    }

    public float GetStatValue(StatID id)
    {
      // Throws KeyNotFoundException for any id outside the eleven entries set up below.
      return _baseStatTable[id];
    }

    private void Awake()
    {
      SetupStatTable();
    }

    public void SetupStatTable()
    {
      // Assigns a new dictionary, so calling this again leaves earlier references from
      // GetStatDefinition pointing at the old table.
      _baseStatTable = new()
      {
        { StatID.HP_BASE, _hp_base },
        { StatID.HP_PER_LEVEL, _hp_per_level },
        { StatID.HP_MAX, _hp_max },
        
        { StatID.ARMOR_BASE, _armor_base },
        { StatID.ARMOR_PER_LEVEL, _armor_per_level },
        { StatID.ARMOR_MAX, _armor_max },
        
        { StatID.ACTION_POINT_MAX, _action_point_max },
        { StatID.CURRENT_ACTION_POINT, _action_point_max },
        
        { StatID.WEAPONS_MAX, _weapons_max },
        { StatID.KEYS_MAX, _keys_max },
        
        { StatID.XP, _xp },
      };
    }
  }
}
