using UI.Localized;
using UnityEngine;

namespace Utils
{
  public class EnableOnLocalizedLoaded : MonoBehaviour
  {
  }
}
