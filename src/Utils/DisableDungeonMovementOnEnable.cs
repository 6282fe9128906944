/*
 * Turns dungeon board movement off while this component is enabled and back on when it is disabled
 * or destroyed.
 */
using Managers;
using UnityEngine;


namespace Utils
{
  public class DisableDungeonMovementOnEnable : MonoBehaviour
  {
    private void OnEnable()
    {
      GlobalManager.DungeonBoardMovement.DisableMovement();
    }

    private void OnDisable()
    {
      GlobalManager.DungeonBoardMovement.EnableMovement();
    }
  }
}
