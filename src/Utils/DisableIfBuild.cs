using UnityEngine;

namespace Utils
{
  /// <summary>
  /// ExecuteAlways makes Awake run in edit mode too, so the object is only deactivated outside the editor.
  /// </summary>
  [ExecuteAlways]
  public class DisableIfBuild : MonoBehaviour
  {
    private void Awake()
    {
      if (!Application.isEditor)
        gameObject.SetActive(false);
    }
  }
}
