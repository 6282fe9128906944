/*
 * Encounter objective that calls AdvanceProgress whenever an ended encounter's entity passes the
 * base Matches filter, hooking OnEncounterEnd through the base class's subscribe and unsubscribe
 * overrides.
 */
using Encounters;
using Events;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveTerminateEncounters : GameObjectiveEncounterBase
    {
        protected override void SubscribeProgressEvents()
        {
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
        }

        protected override void UnsubscribeProgressEvents()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            EncounterController ec = eventData.EncounterController;
            // Events with no controller or entity are ignored. The outcome is never read, so an
            // encounter counts the same whatever its outcome.
            if (ec == null || ec.EncounterGameEntity == null)
            {
                return;
            }

            LogDebug($"GameObjectiveTerminateEncounters [{name}] OnEncounterEnd received for encounter {ec.name}, entity {ec.EncounterGameEntity.ID}");

            if (!Matches(ec.EncounterGameEntity))
            {
                return;
            }

            AdvanceProgress();
        }
    }
}
