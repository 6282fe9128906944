/*
 * Tags a game object with a UIMenuMarkerType value set in the inspector.
 */
using UnityEngine;

namespace Utils.Markers
{
  public class UIMenuMarker : MonoBehaviour
  {
    public UIMenuMarkerType MarkerType;
  }
}
