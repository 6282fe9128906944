/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace Utils
{
  public class EnableOnLocalizedLoaded : MonoBehaviour
  {
  }
}
