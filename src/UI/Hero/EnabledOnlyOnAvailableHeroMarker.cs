/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace UI.Hero
{
    public class EnabledOnlyOnAvailableHeroMarker : MonoBehaviour
    {
    }
}
