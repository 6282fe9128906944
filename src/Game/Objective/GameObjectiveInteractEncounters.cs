/*
 * Encounter objective that calls AdvanceProgress whenever a triggered encounter's entity passes
 * the base class's Matches filter. It hooks OnEncounterTriggered through the base class's
 * subscribe and unsubscribe overrides.
 */
using Encounters;
using Events;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveInteractEncounters : GameObjectiveEncounterBase
    {
        protected override void SubscribeProgressEvents()
        {
            GameEventDispatcher.OnEncounterTriggered += OnEncounterTriggered;
        }

        protected override void UnsubscribeProgressEvents()
        {
            GameEventDispatcher.OnEncounterTriggered -= OnEncounterTriggered;
        }

        private void OnEncounterTriggered(EncounterTriggeredEvent eventData)
        {
            EncounterController ec = eventData.EncounterController;
            // Events without a controller or entity are dropped before logging, since both are
            // dereferenced for the log and the match.
            if (ec == null || ec.EncounterGameEntity == null)
            {
                return;
            }

            LogDebug($"GameObjectiveInteractEncounters [{name}] OnEncounterTriggered received for encounter {ec.name}, entity {ec.EncounterGameEntity.ID}, onExploration {eventData.OnExploration}");

            // Triggers count whether or not they happened during exploration; the flag is only
            // logged.
            if (!Matches(ec.EncounterGameEntity))
            {
                return;
            }

            AdvanceProgress();
        }
    }
}
