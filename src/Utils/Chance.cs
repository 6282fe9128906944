/*
 * Rolls a percentage chance that shifts with dungeon level and is clamped to a minimum and
 * maximum. Success asks a transform's Chance component and returns the caller's default when there
 * is none.
 */
using UnityEngine;

namespace Utils
{
  public class Chance : MonoBehaviour
  {
    [SerializeField]
    [Range(1, 100)]
    protected int _chance;

    [SerializeField]
    [Range(-100, 100)]
    protected float _chancePerLevel;

    [SerializeField]
    [Range(0, 100)]
    protected int _minChance;

    [SerializeField]
    [Range(0, 100)]
    protected int _maxChance = 100;

    public static bool Success(Transform transform, bool succesIfNoComponent = true)
    {
      if (!transform.TryGetComponent<Chance>(out var chance))
      {
        return succesIfNoComponent;
      }

      return chance.Succeeds();
    }

    public virtual bool Succeeds()
    {
      return Random.Range(0, 100f) < GetChance();
    }

    private float GetChance()
    {
      // Level 1 adds nothing; with _chance 20, _chancePerLevel 5 at level 4, 20 + 3*5 = 35, then
      // clamped.
      return Mathf.Clamp((_chance +
                          (Managers.GlobalManager.GameContext.DungeonLevel - 1) * _chancePerLevel), _minChance, _maxChance);
    }
  }
}
