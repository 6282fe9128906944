/*
 * Empty tag component; the chest-opening state rotates the child that carries it.
 */
using UnityEngine;

namespace GameEvents.EventStates
{
    public class ChestCoverMarker : MonoBehaviour
    {
    }
}
