/*
 * Empty marker component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace GameEvents.EventStates
{
    public class RightDoorMarker : MonoBehaviour
    {
    }
}
