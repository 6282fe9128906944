/*
 * Rolls the inherited chance on Start and destroys the object on failure.
 */
using UnityEngine;

namespace Utils
{

  public class ChancePresence: Chance
  {
    void Start()
    {
      if (!Succeeds())
      {
        Destroy(gameObject);
      }
    }
  }
}
