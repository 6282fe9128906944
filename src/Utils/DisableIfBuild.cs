using UnityEngine;

namespace Utils
{
  /// <summary>
  /// ExecuteAlways makes Awake run in edit mode too, so the object deactivates there as well.
  /// </summary>
  [ExecuteAlways]
  public class DisableIfBuild : MonoBehaviour
  {
    private void Awake()
    {
      gameObject.SetActive(false);
    }
  }
}
