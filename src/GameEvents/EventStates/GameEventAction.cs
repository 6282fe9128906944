/*
 * Base for components a state runs on the parent when their phase is played.
 */
using UnityEngine;

namespace GameEvents.EventStates
{
    public abstract class GameEventAction : MonoBehaviour
    {
        [SerializeField] protected GameEventPhaseEnum _phase;

        public GameEventPhaseEnum Phase => _phase;

        public abstract void Execute(GameObject parentGameObject);
    }
}
