/*
 * A Chance whose roll is first gated on the current dungeon level. A non-empty allowed list must
 * contain the level and a non-empty unallowed list must not; only then does base.Succeeds decide.
 * Empty lists place no restriction. The group name and sizes are exposed read-only from inspector
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace Utils
{
  public class GroupPresence : Chance
  {
    [SerializeField]
    protected string _groupName;
    public string GroupName => _groupName;
    
    [SerializeField]
    protected int _groupSize = 1;
    public int GroupSize => _groupSize;
    [SerializeField]
    protected int _minSize = 1;
    public int MinSize => _minSize;

    [SerializeField]
    protected List<int> _allowedLevels = new List<int>();
    [SerializeField]
    protected List<int> _unallowedLevels = new List<int>();

    public override bool Succeeds()
    {
      // DEBUG
      if (_allowedLevels.Count > 0)
      {
        Debug.Log("GroupPresence : Checking allowed levels list " +
                  (_allowedLevels.Count > 0 ? string.Join(", ", _allowedLevels) : "empty") +
                  " against current level " + Managers.GlobalManager.GameContext.DungeonLevel);
      }
      // END DEBUG
      if (_allowedLevels.Count > 0 && !_allowedLevels.Contains(Managers.GlobalManager.GameContext.DungeonLevel))
      {
        return false;
      }
      
      // DEBUG
      if (_unallowedLevels.Count > 0)
      {
        Debug.Log("GroupPresence : Checking unallowed levels list " +
                  (_unallowedLevels.Count > 0 ? string.Join(", ", _unallowedLevels) : "empty") +
                  " against current level " + Managers.GlobalManager.GameContext.DungeonLevel);
      }
      // END DEBUG
      if (_unallowedLevels.Count > 0 && _unallowedLevels.Contains(Managers.GlobalManager.GameContext.DungeonLevel))
      {
        return false;
      }
      
      return base.Succeeds();
    }
  }
}
