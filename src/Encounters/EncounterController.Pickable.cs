/*
 * Encounter controller for a pickable item. On spawn it takes the first item entity and stamps the
 * encounter amount on it. Before the trigger event shows a pickup message for non-loot items it
 * stamps the amount again, and on trigger it hands the entity to the player's pick-up, whose
 * result becomes the trigger result.
 */
using System.Linq;
using UnityEngine;

namespace Encounters
{
    public class EncounterControllerPickable : EncounterController
    {
        protected GameEntities.GameEntityItem _gameEntityItem = null;

        protected override void SpawnEncounterEntity()
        {
            base.SpawnEncounterEntity();
            _gameEntityItem = _encounterGameEntity.GetComponents<GameEntities.GameEntityItem>().First();
            _gameEntityItem.SetAmount(_amount);
        }

        protected override GameObject SpawnEventPrefabOnTrigger()
        {
            var spawnedEvent = base.SpawnEventPrefabOnTrigger();
            if (spawnedEvent != null && _gameEntityItem != null)
            {
                // Loot items get no pickup message here; only non-loot items are announced on the
                // spawned event object.
                if (!_gameEntityItem.IsLoot())
                {
                    _gameEntityItem.SetAmount(_amount);
                    Helpers.GameEntityHelper.SpawnPickupMessage(spawnedEvent, _gameEntityItem);
                }
            }
            return spawnedEvent;
        }

        protected override bool TriggerLogic(bool onExploration)
        {
            // The amount is set again just before picking, so the item handed over carries the
            // current encounter amount.
            _gameEntityItem.SetAmount(_amount);
            return Managers.GlobalManager.GameContext.PlayerInstance.PickItem(_encounterGameEntity.gameObject);
        }
    }
}
