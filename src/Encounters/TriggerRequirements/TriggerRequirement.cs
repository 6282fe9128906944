/*
 * Base for conditions an encounter must meet before it triggers; each subclass implements IsMet,
 * which also receives whether the check comes from exploration. The shared helper shows failure
 * feedback, doing nothing unless the encounter's entity carries a game-event reference with a fail
 * prefab.
 */
using GameEvents;
using Helpers;
using UnityEngine;

namespace Encounters.TriggerRequirements
{
    public abstract class TriggerRequirement : MonoBehaviour
    {
        public abstract bool IsMet(EncounterController encounterController, bool onExploration);

        public static void SpawnFailFeedback(EncounterController encounterController, string message)
        {
            // A null controller and a controller without an entity are treated alike: no feedback.
            GameEntities.GameEntity gameEntity = encounterController != null ? encounterController.EncounterGameEntity : null;
            if (gameEntity == null)
            {
                return;
            }

            if (!gameEntity.TryGetComponent(out GameEventReference gameEventReference))
            {
                return;
            }

            if (gameEventReference.GameEventPrefabOnFail == null)
            {
                return;
            }

            // The fail event is spawned under the entity's parent with the entity as its source,
            // and that spawned event is passed to the damage-number helper together with the
            // message at the entity's transform.
            DamageNumberHelper.SpawnDamageNumber(
                GameEventManager.SpawnGameEvent(
                    gameEventReference.GameEventPrefabOnFail,
                    gameEntity.transform.parent,
                    gameEntity.gameObject),
                message,
                gameEntity.transform,
                default(Color));
        }
    }
}
