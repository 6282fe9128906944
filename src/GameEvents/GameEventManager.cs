/*
 * Tracks which game event controllers are running and how many of them block interaction;
 * controllers register themselves in Start and unregister at shutdown or destruction. It also
 * spawns event prefabs and hands each its triggering object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameEvents
{
    public class GameEventManager : MonoBehaviour
    {
        List<GameEventController> _activeGameEventList = new();
        /// <summary>
        /// A counter rather than a list scan; interaction is allowed only while it is zero.
        /// </summary>
        int _interactionInhibitingEventsCount;

        public bool ThereAreOngoingGameEvents() => _activeGameEventList.Count > 0;
        public bool InteractionIsAllowed() => _interactionInhibitingEventsCount == 0;

        public static GameObject SpawnGameEvent(GameObject gameEventPrefab, Transform parent, GameObject eventTriggeringObject)
        {
            GameObject gameEventInstance = Instantiate(gameEventPrefab, parent);
            Debug.Log($"GAME EVENT MANAGER : Spawned Game Event '{gameEventPrefab.name}'");

            // This runs before the controller's Start, so the parent is set by the time its first
            // state is entered.
            if (gameEventInstance.TryGetComponent(out GameEventController gameEventController))
            { gameEventController.SetParentGameObject(eventTriggeringObject); }

            return gameEventInstance;
        }

        public void AddGameEvent(GameEventController gameEventController)
        {
            _activeGameEventList.Add(gameEventController);

            if (gameEventController.InhibitsInteraction)
            { _interactionInhibitingEventsCount += 1; }

            Managers.GlobalManager.DebugOverlayController.UpdateDebugInfo("GameEvents", _activeGameEventList.Count.ToString());
        }

        public void RemoveGameEvent(GameEventController gameEventController)
        {
            _activeGameEventList.Remove(gameEventController);

            // InhibitsInteraction is a serialized setting, so the same controller adds and
            // subtracts one.
            if (gameEventController.InhibitsInteraction)
            { _interactionInhibitingEventsCount -= 1; }

            Managers.GlobalManager.DebugOverlayController.UpdateDebugInfo("GameEvents", _activeGameEventList.Count.ToString());
        }
    }
}
