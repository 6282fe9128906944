/*
 * Tile interactions decide which dungeon tiles they accept, start and stop on a tile, test
 * candidate objects and act on them, and can spawn an event prefab over the target. One subclass
 * adds a serialized buff to live combat encounters. The other jams live traps with a buff built at
 * runtime, then raises a trap-jammed event. In both, StartInteraction temporarily enables the
 * encounters in the 3x3 area around the tile and StopInteraction resets them on the stored tile,
 * so Stop has effect only after Start. The card id sent along comes from a CardDefinition on the
 * interaction's own GameObject.
 */
using Buffs;
using Buffs.BuffBehaviours;
using Cards;
using Cards.Upgrades;
using DungeonTiles;
using Encounters;
using Enums;
using Events;
using Helpers;
using UnityEngine;

namespace DungeonTileInteractions
{
    /// <summary>
    /// Subclasses must say which objects are targets (IsInteractable) and what happens to them
    /// (ActivateAction); the other hooks by default accept every tile and do nothing.
    /// </summary>
    public abstract class DungeonTileInteraction : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _gameEventPrefab;

        public virtual bool AcceptsTile(DungeonTileController dungeonTileController)
        {
            return true;
        }

        public virtual void StartInteraction(DungeonTileController dungeonTileController)
        {
            // Implémentation vide par défaut
        }

        public virtual void StopInteraction()
        {
            // Implémentation vide par défaut
        }

        public abstract bool IsInteractable(GameObject interactableObject);
        public abstract void ActivateAction(GameObject interactWithObject);

        /// <summary>
        /// Does nothing without a prefab; otherwise it spawns the prefab unparented, 0.1 units
        /// above the reference along world up, with the reference's rotation.
        /// </summary>
        protected void SpawnEventPrefab(Transform transformReference)
        {
            if (_gameEventPrefab != null)
            {
                GameObject gameEventObject = Instantiate(_gameEventPrefab);
                gameEventObject.transform.position = transformReference.position + Vector3.up * 0.1f;
                gameEventObject.transform.rotation = transformReference.rotation;
            }
        }
    }

    public class DungeonTileInteractionApplyBuff : DungeonTileInteraction
    {
        [SerializeField]
        private BuffBehaviour _buffBehaviour;

        [SerializeField]
        protected BuffSetupData _buffSetupData;

        /// <summary>
        /// The tile given to StartInteraction; StopInteraction clears it, so a second Stop returns
        /// early.
        /// </summary>
        private DungeonTileController _dungeonTileController;

        public override void StartInteraction(DungeonTileController dungeonTileController)
        {
            _dungeonTileController = dungeonTileController;
            // StopInteraction undoes this on the same stored tile, so the two calls must come in
            // pairs.
            DungeonTileHelper.TemporaryEnableEncounters3x3(dungeonTileController);
        }

        public override void StopInteraction()
        {
            if (_dungeonTileController == null)
            {
                return;
            }

            DungeonTileHelper.ResetTemporaryEncounterInteraction3x3(_dungeonTileController);
            _dungeonTileController = null;
        }

        public override bool IsInteractable(GameObject interactableObject)
        {
            // Only combat encounters that are not terminated qualify; any other object, or a
            // combat that has ended, is refused.
            if (!interactableObject.TryGetComponent<EncounterControllerCombat>(out var combatController) || combatController.Terminated)
            {
                return false;
            }

            return true;
        }

        public override void ActivateAction(GameObject interactableObject)
        {
            if (!IsInteractable(interactableObject))
            {
                return;
            }

            if (!interactableObject.TryGetComponent<EncounterControllerCombat>(out var combatController))
            {
                return;
            }

            SpawnEventPrefab(interactableObject.transform);

            CardId cardId;
            // The card id is read from a CardDefinition on this interaction's own GameObject, not
            // on the target; without one, CardId.NONE is passed.
            cardId = TryGetComponent<CardDefinition>(out var cardDefinition) ? cardDefinition.CardId : CardId.NONE;

            // The serialized setup data is passed to the buff manager found on the combat
            // encounter's GameObject.
            combatController.GetComponent<BuffManager>().AddBuff(_buffBehaviour, _buffSetupData, cardId);
        }
    }

    /// <summary>
    /// Le pendant de <see cref="DungeonTileInteractionApplyBuff"/> restreint aux pièges
    /// vivants : le Jam est posé avec un tag unique par piège et une durée d'au moins un tour.
    /// </summary>
    public class DungeonTileInteractionJamTrap : DungeonTileInteraction
    {
        /// <summary>Tag de l'unique copie de Jam par piège.</summary>
        public const string JamTargetUniqueTag = "jam";

        [SerializeField]
        private BuffBehaviour _buffBehaviour;

        [SerializeField]
        [CardParameter("duration", "ui_card_parameter_duration", 0)]
        private int _duration = 3;

        private DungeonTileController _dungeonTileController;

        public int Duration => _duration;

        /// <summary>
        /// A tile is accepted only if at least one of its encounters is a live trap; a null tile,
        /// or one without such an encounter, is refused.
        /// </summary>
        public override bool AcceptsTile(DungeonTileController dungeonTileController)
        {
            if (dungeonTileController == null)
            {
                return false;
            }

            foreach (EncounterController encounterController in dungeonTileController.GetEncounterControllers())
            {
                if (IsLiveTrap(encounterController))
                {
                    return true;
                }
            }

            return false;
        }

        public override void StartInteraction(DungeonTileController dungeonTileController)
        {
            _dungeonTileController = dungeonTileController;
            DungeonTileHelper.TemporaryEnableEncounters3x3(dungeonTileController);
        }

        public override void StopInteraction()
        {
            if (_dungeonTileController == null)
            {
                return;
            }

            DungeonTileHelper.ResetTemporaryEncounterInteraction3x3(_dungeonTileController);
            _dungeonTileController = null;
        }

        public override bool IsInteractable(GameObject interactableObject)
        {
            // An object qualifies only if it carries a trap controller and that trap can still be
            // triggered.
            return interactableObject.TryGetComponent<EncounterControllerTrap>(out var trapController) && IsLiveTrap(trapController);
        }

        public override void ActivateAction(GameObject interactableObject)
        {
            if (!interactableObject.TryGetComponent<EncounterControllerTrap>(out var trapController) || !IsLiveTrap(trapController))
            {
                return;
            }

            // A trap without a BuffManager is logged as an error and skipped, so no prefab is
            // spawned and no event is raised.
            if (!trapController.TryGetComponent<BuffManager>(out var buffManager))
            {
                Debug.LogError($"DungeonTileInteractionJamTrap : trap '{trapController.name}' has no BuffManager - run Tools/Claude/Meddling Tangle/Apply Content");
                return;
            }

            // The damage is read before the buff is added, so the event carries the value from
            // before jamming.
            int trapDamage = trapController.TrapDamage;
            // The duration is clamped to at least one turn: a configured 0 or -2 becomes 1, while
            // 3 stays 3.
            int duration = Mathf.Max(1, _duration);

            SpawnEventPrefab(interactableObject.transform);

            CardId cardId;
            cardId = TryGetComponent<CardDefinition>(out var cardDefinition) ? cardDefinition.CardId : CardId.NONE;

            // Le Jam est posé avec le tag unique du piège.
            var setupData = global::Buffs.BuffSetupData.CreateRuntime(duration, targetUniqueTag: JamTargetUniqueTag);
            // The setup built at runtime, from the clamped duration and the tag constant, takes
            // the place of a serialized setup asset.
            buffManager.AddBuff(_buffBehaviour, setupData, cardId);

            // Le setup runtime est détruit une fois le buff appliqué, pour ne pas s'accumuler.
            Destroy(setupData.gameObject);

            // Without a game entity the event is still raised, with an empty trap id.
            string trapId = trapController.EncounterGameEntity != null ? trapController.EncounterGameEntity.ID.ToString() : string.Empty;
            GameEventDispatcher.InvokeOnTrapJammed(new TrapJammedEvent(cardId, trapId, trapDamage, duration));
        }

        /// <summary>
        /// Live means an EncounterControllerTrap whose IsTriggerable returns true; combat or other
        /// encounters never count.
        /// </summary>
        private static bool IsLiveTrap(EncounterController encounterController)
        {
            return encounterController is EncounterControllerTrap && encounterController.IsTriggerable();
        }
    }
}
