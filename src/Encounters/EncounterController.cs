/*
 * Wraps one spawned game entity placed in a dungeon room and runs its lifecycle from spawn to end,
 * plus save and restore. Initialize builds the entity and copies its overrides, collider and
 * highlight onto this controller, then registers it in a static list that every instance shares.
 * Trigger checks requirements, runs the subclass TriggerLogic hook, drops trigger-time loot and
 * counts uses until it may call Terminate. Terminate can be held back by the ChainDeathSequencer;
 * otherwise TerminateLogic rolls loot once, may spawn a successor to receive it, and removes the
 * encounter from the list. CaptureSnapshot, ApplySnapshot and ApplyPose write and restore the
 * per-instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Enums;
using Events;
using GameEntities;
using GameEvents;
using Helpers;
using Interaction;
using Interaction.Actions;
using Loot;
using Managers;
using UnityEngine;
using Action = Interaction.Actions.Action;

namespace Encounters
{
    public class EncounterController : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances. Initialize and OnEnable add to it, while OnDisable, OnDestroy,
        /// TerminateLogic and a terminated ApplySnapshot remove from it. OnEnable never re-adds an
        /// uninitialized or terminated encounter.
        /// </summary>
        protected static List<EncounterController> _globalEncounterList = new List<EncounterController>();

        [SerializeField] protected EncounterTypeEnum _encounterType;

        [SerializeField] protected Action _interactionAction;

        /// <summary>
        /// When true, TriggerOnExploration forwards to Trigger(true). ImportPropertyOverride can
        /// replace this serialized value during Initialize.
        /// </summary>
        [SerializeField] protected bool _autoTriggerOnExplore;

        /// <summary>
        /// Applies only once the trigger count reaches the entity's TriggerCount. Without it the
        /// encounter stays triggerable indefinitely.
        /// </summary>
        [SerializeField] protected bool _terminateOnTrigger;

        /// <summary>
        /// External-connection blocking. Like the other blocking flags, it only counts while the
        /// encounter is neither terminated nor death-pending.
        /// </summary>
        [SerializeField] protected bool _blocksPassage;

        [SerializeField] protected bool _blocksInternalConnections;

        [SerializeField] protected bool _blocksExploration;

        /// <summary>
        /// When set, TerminateLogic deactivates the entity's GameObject rather than this
        /// controller, so OnDisable does not run as a result.
        /// </summary>
        [SerializeField] protected bool _disableOnTerminate;

        protected DungeonTiles.DungeonTileRoom _parentDungeonTileRoom;
        /// <summary>
        /// Null until Initialize. While null, OnEnable does not register the encounter,
        /// RecalculateAmount does nothing and both prefab getters return null.
        /// </summary>
        protected EncounterDefinition _encounterDefinition;
        protected GameEntity _encounterGameEntity;
        /// <summary>
        /// XZ vector from this controller to the spawner's grandparent. The y component holds the z
        /// difference.
        /// </summary>
        protected Vector2 _encounterOffset;

        private bool _deployed;
        /// <summary>
        /// Successful triggers only. Calls rejected by IsTriggerable, by the requirements or by
        /// TriggerLogic are not counted.
        /// </summary>
        protected int _triggerCount;
        protected bool _terminated;
        /// <summary>
        /// Set while a defeat is deferred. It makes the encounter untriggerable and non-blocking
        /// before it is actually terminated.
        /// </summary>
        private bool _deathPending;
        protected int _amount;
        /// <summary>
        /// Last state written by EnableInteraction or DisableInteraction. ResetTemporaryInteraction
        /// returns the InteractionController to it.
        /// </summary>
        protected bool _temporaryInteractionState;

        /// <summary>
        /// Checked after the entity's own TriggerRequirement components. Null entries are skipped.
        /// </summary>
        [SerializeField] protected List<TriggerRequirements.TriggerRequirement> _triggerRequirements = new List<TriggerRequirements.TriggerRequirement>();

        /// <summary>
        /// Raised last in Terminate, after the global EncounterEnd event, and only on the first
        /// termination that is not deferred.
        /// </summary>
        public event Action<EncounterController, EncounterOutcome> OnTerminate;

        /// <summary>
        /// Subclass hook. Returning false makes Trigger a no-op: no count, no event prefab, no loot
        /// and no dispatch.
        /// </summary>
        protected virtual bool TriggerLogic(bool onExploration) => true;

        public static List<EncounterController> GlobalEncounterList => _globalEncounterList;

        public DungeonTiles.DungeonTileRoom ParentDungeonTileRoom => _parentDungeonTileRoom;

        public GameEntity EncounterGameEntity => _encounterGameEntity;

        public Vector2 EncounterOffset => _encounterOffset;
        public bool Deployed => _deployed;
        public bool Terminated => _terminated;
        public bool DeathPending => _deathPending;

        /// <summary>
        /// Sets the flag without consulting the ChainDeathSequencer. Only a Terminate that gets
        /// past the deferral clears it again.
        /// </summary>
        public void MarkDeathPending() => _deathPending = true;

        public GameObject GameEntityPrefab => _encounterDefinition != null ? _encounterDefinition.GameEntityPrefab : null;

        public GameObject EncounterControllerPrefab => _encounterDefinition != null ? _encounterDefinition.EncounterControllerPrefab : null;

        public EncounterTypeEnum EncounterType => _encounterType;

        public int Amount => _amount;

        // Exposes whether the encounter's room is reachable. Returns false when there is no parent room.
        public bool Reachable => _parentDungeonTileRoom != null && _parentDungeonTileRoom.Reachable;

        public bool IsItem()
        {
            return _encounterType == EncounterTypeEnum.ITEM;
        }

        public bool IsCreature()
        {
            return _encounterType == EncounterTypeEnum.CREATURE;
        }

        public bool IsTriggerable() => !_terminated && !_deathPending;

        /// <summary>
        /// This and the other blocking queries return false once terminated or death-pending,
        /// whatever the serialized flags say.
        /// </summary>
        public bool BlocksExternalConnections()
        {
            return !_terminated && !_deathPending && _blocksPassage;
        }

        public bool BlocksInternalConnections()
        {
            return !_terminated && !_deathPending && _blocksInternalConnections;
        }

        public bool BlocksSomeConnections()
        {
            return BlocksExternalConnections() || BlocksInternalConnections();
        }

        public bool BlocksExploration()
        {
            return !_terminated && !_deathPending && _blocksExploration;
        }

        public void SetParentDungeonTileRoom(DungeonTiles.DungeonTileRoom dungeonTileRoom)
        {
            _parentDungeonTileRoom = dungeonTileRoom;
        }

        public void SetBlocksPassage(bool flag)
        {
            // Sets external and internal blocking together. Exploration blocking is separate.
            _blocksPassage = _blocksInternalConnections = flag;
        }

        public void SetBlocksExploration(bool flag)
        {
            _blocksExploration = flag;
        }

        /// <summary>
        /// Order matters. Loot is resolved first so that an empty transferring table can suppress
        /// the successor. The successor must exist before extraction so the loot can be routed onto
        /// it. The entity's level is the roll context for all three steps.
        /// </summary>
        protected virtual void TerminateLogic()
        {
            int contextLevel = _encounterGameEntity.GetLevel();

            List<LootLeafData> resolvedSuccessiveLoot = ResolveLootForSuccessiveTransfer(contextLevel, out bool suppressSuccessiveEncounter);
            // Example: a transferring table whose GetLoot returns an empty list suppresses the
            // successor. ExtractLootOnTerminate then gets a null successor and an empty list, so
            // nothing is granted.
            EncounterController successiveEncounter = suppressSuccessiveEncounter ? null : SpawnSuccessiveEncounter();
            ExtractLootOnTerminate(contextLevel, successiveEncounter, resolvedSuccessiveLoot);

            if (_disableOnTerminate)
            {
                Debug.Log($"ENCOUNTER CONTROLLER : Terminate - disable encounter {gameObject.name}");
                _encounterGameEntity.gameObject.SetActive(false);
            }

            // Removal happens here because terminated encounters must leave the shared list even
            // when the entity is not disabled.
            if (_globalEncounterList.Contains(this))
            {
                _globalEncounterList.Remove(this);
            }
        }

        // Resolves a loot-on-terminate entity's terminate-time loot once, so the same amounts drop
        // onto the player and onto a successive entity rather than being rolled twice. Returns null
        // when the entity does not transfer its loot onto a successor (no LootTable, a trigger-time
        // loot, or no successive transfer), in which case the successor is spawned exactly as before.
        // suppressSuccessiveEncounter reports that the transferring entity has no loot left, in which
        // case no successor is spawned.
        private List<LootLeafData> ResolveLootForSuccessiveTransfer(int level, out bool suppressSuccessiveEncounter)
        {
            // Defaults to false so every early return below lets the successor spawn normally.
            suppressSuccessiveEncounter = false;

            if (!_encounterGameEntity.TryGetComponent(out LootTable lootTable))
            {
                return null;
            }

            // Trigger-time tables have already dropped during Trigger. Non-transferring tables are
            // rolled inside ExtractLoot instead.
            if (lootTable.AvailableOnTrigger || !lootTable.TransferOnSuccessiveEncounter)
            {
                return null;
            }

            // This roll is passed on as preResolvedLoot, so the player or the successor receives
            // exactly these amounts.
            List<LootLeafData> loot = lootTable.GetLoot(level);
            // A cleared or empty loot yields a successor with nothing to receive.
            suppressSuccessiveEncounter = loot == null || loot.Count == 0;
            return loot;
        }

        /// <summary>
        /// Builds a runtime EncounterDefinition from the entity's SuccessiveEncounter prefabs and
        /// asks the parent room to spawn it. Returns null without a room, without the component, or
        /// when the room spawn yields nothing.
        /// </summary>
        protected virtual EncounterController SpawnSuccessiveEncounter()
        {
            if (_parentDungeonTileRoom == null)
            {
                return null;
            }

            if (!_encounterGameEntity.TryGetComponent(out SuccessiveEncounter successiveEncounter))
            {
                return null;
            }

            // The definition lives on its own hidden GameObject that is not saved with the scene.
            GameObject encounterDefinitionObject = new GameObject($"{gameObject.name} (Successive Encounter Definition)")
            {
                hideFlags = HideFlags.HideAndDontSave
            };

            EncounterDefinition encounterDefinition = encounterDefinitionObject.AddComponent<EncounterDefinition>();
            encounterDefinition.SetGameEntityPrefab(successiveEncounter.GameEntityPrefab);
            encounterDefinition.SetEncounterControllerPrefab(successiveEncounter.EncounterControllerPrefab);
            // The spawner is this controller's parent when it has one, else the original
            // definition's spawner. The successor's offset is later measured against that
            // spawner's grandparent.
            encounterDefinition.SetEncounterSpawnerObject(transform.parent != null
                ? transform.parent.gameObject
                : _encounterDefinition.EncounterSpawnerObject);

            EncounterController newEncounterController = _parentDungeonTileRoom.SpawnEncounter(encounterDefinition);

            if (newEncounterController == null)
            {
                return null;
            }

            // Inherit this encounter's world position and rotation - SetupEncounterOffset then offsets it from there.
            newEncounterController.transform.position = transform.position;
            newEncounterController.transform.rotation = transform.rotation;

            // Recomputed after the pose copy so the offset is measured from the inherited
            // position.
            newEncounterController.SetupEncounterOffset();
            return newEncounterController;
        }

        /// <summary>
        /// Keeps the shared list limited to active encounters. OnEnable restores membership only
        /// for initialized, non-terminated ones.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (_globalEncounterList.Contains(this))
                _globalEncounterList.Remove(this);
        }

        private void OnDestroy()
        {
            if (_globalEncounterList.Contains(this))
                _globalEncounterList.Remove(this);
        }

        protected virtual void OnEnable()
        {
            if (!_globalEncounterList.Contains(this) && _encounterDefinition != null && !_terminated)
                _globalEncounterList.Add(this);
        }

        /// <summary>
        /// Idempotent. It only records deployment, which CaptureSnapshot saves.
        /// </summary>
        public void Deploy()
        {
            if (_deployed) return;

            _deployed = true;
        }

        /// <summary>
        /// Order matters. The offset needs the definition. The entity must exist before the loot
        /// override, property override, collider copy and visual link, because each of them reads
        /// _encounterGameEntity.
        /// </summary>
        public void Initialize(EncounterDefinition encounterDefinition)
        {
            _encounterDefinition = encounterDefinition;

            SetupEncounterOffset();

            SpawnEncounterEntity();

            ImportLootTableOverride();

            ImportPropertyOverride();

            ImportCollider();

            LinkVisualEffect();

            // Unlike OnEnable, this registration does not check _terminated.
            if (!_globalEncounterList.Contains(this))
                _globalEncounterList.Add(this);
        }

        /// <summary>
        /// Returns DEFENDER_DEAD when CombatLogic.InflictsDamage returns zero or below, otherwise
        /// NONE. A missing or non-combat entity also yields NONE. With terminateOnDefeat false, the
        /// caller decides whether to terminate.
        /// </summary>
        public CombatOutcomeEnum InflictDamage(Combat.Damage damage, bool terminateOnDefeat = true)
        {
            CombatOutcomeEnum combatOutcome = CombatOutcomeEnum.NONE;

            if (_encounterGameEntity == null)
            {
                Debug.Log("EncounterGameEntity no game entity to inflict damage to");
                return combatOutcome;
            }

            if (_encounterGameEntity is Combat.ICombatUnit combatUnit)
            {
                if (Combat.CombatLogic.InflictsDamage(damage: damage, defender: combatUnit) <= 0)
                {
                    combatOutcome |= CombatOutcomeEnum.DEFENDER_DEAD;

                    if (terminateOnDefeat)
                    {
                        // A DEFEATED outcome may be deferred by the ChainDeathSequencer, so the
                        // encounter can still be live when this returns.
                        Terminate(EncounterOutcome.DEFEATED);
                    }
                }
            }
            else
            {
                Debug.Log("EncounterGameEntity is not a combat unit");
            }

            return combatOutcome;
        }

        /// <summary>
        /// Requires a definition whose spawner object has both a parent and a grandparent.
        /// </summary>
        public void SetupEncounterOffset()
        {
            // Assumes the encounter structure (papa2)(papa1)(encounter)
            SetupEncounterOffset(_encounterDefinition.EncounterSpawnerObject.transform.parent.transform.parent.transform);
        }

        public void SetupEncounterOffset(Transform encounterParentTranform)
        {
            // Example: the parent is at x 10, z 4 and this controller at x 7, z 5, giving an
            // offset of (3, -1).
            float x = encounterParentTranform.position.x - transform.position.x;
            float z = encounterParentTranform.position.z - transform.position.z;

            _encounterOffset = new Vector2(x, z);
        }

        /// <summary>
        /// The prefab is instantiated under this controller. The first GameEntity on its root
        /// becomes the entity, and the root must carry a GameEntityBuildUp. The amount is rolled
        /// from the definition at the current dungeon level.
        /// </summary>
        protected virtual void SpawnEncounterEntity()
        {
            GameObject encounterGameEntityPrefab = Instantiate(_encounterDefinition.GameEntityPrefab, transform);
            _encounterGameEntity = encounterGameEntityPrefab.GetComponents<GameEntity>().First();
            _amount = _encounterDefinition.CalculateAmount(GlobalManager.GameContext.DungeonLevel);
            encounterGameEntityPrefab.GetComponent<Visual.DungeonTileVisual.GameEntityBuildUp>().EntityVisualSetup();
        }

        /// <summary>
        /// Replaces the entity's root loot with the definition's override. A save stores only the
        /// override's registry key, so an unregistered override is reported as an error.
        /// </summary>
        protected void ImportLootTableOverride()
        {
            Loot.LootTableBase lootTableOverride = _encounterDefinition.LootTableOverride;

            if (lootTableOverride == null)
            {
                return;
            }

            Loot.LootTable.ApplyRootOverride(_encounterGameEntity.gameObject, lootTableOverride);

            // The registry check is skipped when no registry exists.
            if (GlobalManager.RunContentRegistry != null
                && !GlobalManager.RunContentRegistry.TryGetKey(lootTableOverride.gameObject, out _))
            {
                Debug.LogError("ENCOUNTER CONTROLLER : loot table override '" + lootTableOverride.name
                    + "' on " + gameObject.name + " is not in the run content registry - this encounter"
                    + " will lose its custom drop when the run is saved and resumed."
                    + " Run Tools/Claude/Run Snapshot/Populate Content Registry.", lootTableOverride);
            }
        }

        /// <summary>
        /// Each TriState maps as follows: Unset keeps the serialized value, True gives true, and
        /// any other state gives false. Example: BlocksPassage set to False on an entity whose
        /// controller serializes true yields false.
        /// </summary>
        protected void ImportPropertyOverride()
        {
            if (_encounterGameEntity.TryGetComponent(out EncounterPropertyOverride propertyOverride))
            {
                EncounterPropertyOverride.TriState unset = EncounterPropertyOverride.TriState.Unset;
                EncounterPropertyOverride.TriState on = EncounterPropertyOverride.TriState.True;

                _autoTriggerOnExplore = propertyOverride.AutoTriggerOnExplore == unset ? _autoTriggerOnExplore : propertyOverride.AutoTriggerOnExplore == on;
                _terminateOnTrigger = propertyOverride.TerminateOnTrigger == unset ? _terminateOnTrigger : propertyOverride.TerminateOnTrigger == on;
                _blocksPassage = propertyOverride.BlocksPassage == unset ? _blocksPassage : propertyOverride.BlocksPassage == on;
                _blocksInternalConnections = propertyOverride.BlocksInternalConnections == unset ? _blocksInternalConnections : propertyOverride.BlocksInternalConnections == on;
                _blocksExploration = propertyOverride.BlocksExploration == unset ? _blocksExploration : propertyOverride.BlocksExploration == on;
                _disableOnTerminate = propertyOverride.DisableOnTerminate == unset ? _disableOnTerminate : propertyOverride.DisableOnTerminate == on;
            }
        }

        protected void ImportCollider()
        {
            // A missing collider only logs a warning, and initialization continues.
            if (Helpers.ColliderHelper.CopyCollider(_encounterGameEntity.gameObject, gameObject) == null)
            {
                Debug.LogWarning($"ENCOUNTER CONTROLLER : GameEntity without collider");
            }
        }

        protected void LinkVisualEffect()
        {
            // Every Action component on this controller is given the entity's highlight
            // controller.
            if (_encounterGameEntity.TryGetComponent(out Visual.ActionVisualControllers.GenericHighlightVisualController visualController))
            {
                GetComponents<Action>().ToList().ForEach(action => action.SetActionVisualController(visualController));
            }
        }

        public void TriggerOnExploration()
        {
            if (_autoTriggerOnExplore)
            {
                Trigger(true);
            }
        }

        /// <summary>
        /// Gate order: triggerable, requirements, then TriggerLogic. Example with an entity
        /// TriggerCount of 3: triggers 1 and 2 reroll the amount and return, and trigger 3
        /// terminates if _terminateOnTrigger is set. Without that flag, later triggers keep
        /// counting but no longer reroll.
        /// </summary>
        public void Trigger(bool onExploration = false)
        {
            if (!IsTriggerable())
            {
                return;
            }

            if (!TriggerRequirementsAreMet(onExploration))
            {
                return;
            }

            if (TriggerLogic(onExploration))
            {
                _triggerCount++;

                // The event prefab and trigger-time loot come before the global dispatch, so
                // listeners see them already applied.
                SpawnEventPrefabOnTrigger();

                ExtractLootOnTrigger(_encounterGameEntity.GetLevel());

                GameEventDispatcher.InvokeOnEncounterTriggered(new EncounterTriggeredEvent(this, onExploration));

                if (_triggerCount < _encounterGameEntity.TriggerCount)
                {
                    RecalculateAmount();
                    return;
                }

                if (_terminateOnTrigger)
                {
                    // The outcome records whether exploration or interaction caused the
                    // termination.
                    Terminate(onExploration ? EncounterOutcome.TRIGGERED_ON_EXPLORATION : EncounterOutcome.TRIGGERED_ON_INTERACTION);
                }
            }
        }

        /// <summary>
        /// Rerolls the amount for the next trigger at the current dungeon level. Does nothing
        /// before Initialize.
        /// </summary>
        protected void RecalculateAmount()
        {
            if (_encounterDefinition == null)
            {
                return;
            }

            _amount = _encounterDefinition.CalculateAmount(GlobalManager.GameContext.DungeonLevel);
        }
        
        /// <summary>
        /// The entity's own requirement components are checked first, then the serialized list. The
        /// first unmet requirement returns false. With none present, the result is true.
        /// </summary>
        protected virtual bool TriggerRequirementsAreMet(bool onExploration)
        {
            if (_encounterGameEntity != null)
            {
                foreach (TriggerRequirements.TriggerRequirement requirement in _encounterGameEntity.GetComponents<TriggerRequirements.TriggerRequirement>())
                {
                    if (!requirement.IsMet(this, onExploration))
                    {
                        return false;
                    }
                }
            }

            if (_triggerRequirements == null)
            {
                return true;
            }

            foreach (TriggerRequirements.TriggerRequirement requirement in _triggerRequirements)
            {
                if (requirement == null)
                {
                    continue;
                }

                if (!requirement.IsMet(this, onExploration))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spawns the entity's trigger event under this controller's parent. Returns the spawned
        /// object, or null when the entity has no GameEventReference or no trigger prefab.
        /// </summary>
        protected virtual GameObject SpawnEventPrefabOnTrigger()
        {
            if (!_encounterGameEntity.TryGetComponent(out GameEventReference gameEventReference))
            {
                return null;
            }

            if (gameEventReference.GameEventPrefabOnTrigger == null)
            {
                return null;
            }

            return GameEventManager.SpawnGameEvent(gameEventReference.GameEventPrefabOnTrigger, transform.parent.transform, _encounterGameEntity.gameObject);
        }

        protected void ExtractLootOnTrigger(int level)
        {
            ExtractLoot(true, level);
        }

        /// <summary>
        /// preResolvedLoot comes from ResolveLootForSuccessiveTransfer and is null when the table
        /// does not transfer.
        /// </summary>
        protected void ExtractLootOnTerminate(int level, EncounterController successiveEncounter, List<LootLeafData> preResolvedLoot = null)
        {
            ExtractLoot(false, level, successiveEncounter, preResolvedLoot);
        }

        // Builds the loot of a matching LootTable and routes it: onto a successive encounter's
        // LootTable when one was spawned, otherwise directly into the player context.
        // A caller that already rolled the loot - a terminate transferring onto its successor -
        // passes it as preResolvedLoot so the amounts drop once.
        protected void ExtractLoot(bool onTrigger, int level, EncounterController successiveEncounter = null, List<LootLeafData> preResolvedLoot = null)
        {
            if (!_encounterGameEntity.TryGetComponent(out LootTable lootTable))
            {
                return;
            }

            // Each table drops in exactly one phase. A table with AvailableOnTrigger drops only
            // from Trigger; any other table drops only from terminate.
            if (onTrigger != lootTable.AvailableOnTrigger)
            {
                return;
            }

            // A pre-rolled list is used as is, so a transfer never rolls the table a second time.
            List<LootLeafData> rolledLoot = preResolvedLoot ?? lootTable.GetLoot(level);
            // Transfer requires the terminate phase, the transfer flag, a spawned successor and a
            // LootTable on the successor's entity. If any of these is missing, the rolled loot
            // goes to the player instead.
            if (!onTrigger && lootTable.TransferOnSuccessiveEncounter && successiveEncounter != null
                && successiveEncounter.EncounterGameEntity.TryGetComponent(out LootTable successiveLootTable))
            {
                successiveLootTable.ReceiveTransferredLoot(rolledLoot);
                return;
            }

            // A null or empty roll grants nothing.
            if (rolledLoot != null && rolledLoot.Count > 0)
            {
                rolledLoot.ForEach(l => GrantLootLeaf(l, level));
            }
        }

        /// <summary>
        /// The amount is computed per leaf at the given level. Items show a pickup message only
        /// when AddLootItem returns true. Resources always show one.
        /// </summary>
        private void GrantLootLeaf(LootLeafData lootLeaf, int level)
        {
            int amount = lootLeaf.CalculateAmount(level);

            if (lootLeaf.IsItem)
            {
                if (GlobalManager.GameContext.PlayerInstance.AddLootItem(lootLeaf.ItemId, amount))
                {
                    GameEntityHelper.SpawnPickupMessage(_encounterGameEntity.gameObject, lootLeaf.ItemId, amount);
                }
            }
            else
            {
                GlobalManager.GameContext.PlayerInstance.AddResource(lootLeaf.ResourceType, amount);
                GameEntityHelper.SpawnPickupMessage(_encounterGameEntity.gameObject, lootLeaf.ResourceType, amount);
            }
        }

        /// <summary>
        /// A second call returns at the guard. A deferred defeat returns early without setting
        /// _terminated, so a later call can complete it.
        /// </summary>
        public void Terminate(EncounterOutcome encounterOutcome)
        {
            if (_terminated)
            {
                Debug.Log($"ENCOUNTER CONTROLLER : Encounter already terminated {gameObject.name} Outcome {encounterOutcome}");
                return;
            }

            // ChainDeathSequencer may hold a defeat until its own pass resolves. Once released,
            // TryDeferDeath returns false and the defeat proceeds.
            if (encounterOutcome.HasFlag(EncounterOutcome.DEFEATED)
                && GlobalManager.ChainDeathSequencer != null
                && GlobalManager.ChainDeathSequencer.TryDeferDeath(this, encounterOutcome))
            {
                // Keeps the encounter untriggerable and non-blocking while the sequencer holds it.
                _deathPending = true;
                return;
            }

            if (GlobalManager.ChainDeathSequencer != null)
            {
                GlobalManager.ChainDeathSequencer.LogTerminationRunning(this, encounterOutcome);
            }

            // Set before TerminateLogic so that any Terminate reached during it returns at the
            // guard.
            _terminated = true;
            _deathPending = false;
            TerminateLogic();

            // Only defeats show the popup and spawn the entity's defeat event. Every outcome still
            // dispatches EncounterEnd and OnTerminate.
            if (encounterOutcome.HasFlag(EncounterOutcome.DEFEATED))
            {
                SpawnDefeatMessage();

                if (_encounterGameEntity.TryGetComponent(out GameEventReference reference)
                    && reference.GameEventPrefabOnDefeat != null)
                {
                    GameEventManager.SpawnGameEvent(reference.GameEventPrefabOnDefeat,
                        _encounterGameEntity.transform.parent.transform,
                        _encounterGameEntity.gameObject);
                }
            }

            GameEventDispatcher.InvokeOnEncounterEnd(new EncounterEndEvent(this, encounterOutcome));

            OnTerminate?.Invoke(this, encounterOutcome);
        }

        // Shows the localized defeat popup over the dungeon CombatController.
        private void SpawnDefeatMessage()
        {
            // Without a combat controller no popup is shown.
            Combat.CombatController combatController = GlobalManager.CombatController;

            if (combatController == null)
            {
                return;
            }

            string defeatMessage = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault("popup_defeated");

            DamageNumberHelper.SpawnDamageNumber(combatController.gameObject, defeatMessage, combatController.transform);
        }

        // Writes this instance's mutable state into a save snapshot. The loot a successor still
        // carries is captured here, against the entity that holds it. SpawnerIndex is left for the caller.
        public Game.Save.EncounterSnapshot CaptureSnapshot()
        {
            // SpawnerIndex -1 marks the index as unset. OffsetZ takes the vector's y component.
            Game.Save.EncounterSnapshot snapshot = new Game.Save.EncounterSnapshot
            {
                SpawnerIndex = -1,
                Amount = _amount,
                TriggerCount = _triggerCount,
                Terminated = _terminated,
                Deployed = _deployed,
                OffsetX = _encounterOffset.x,
                OffsetZ = _encounterOffset.y,
                BlocksPassage = _blocksPassage,
                BlocksInternalConnections = _blocksInternalConnections,
                BlocksExploration = _blocksExploration
            };

            // The keys are left unset when there is no registry.
            if (GlobalManager.RunContentRegistry != null)
            {
                GlobalManager.RunContentRegistry.TryGetKey(EncounterControllerPrefab, out string encounterControllerKey);
                GlobalManager.RunContentRegistry.TryGetKey(GameEntityPrefab, out string entityKey);
                snapshot.EncounterControllerKey = encounterControllerKey;
                snapshot.EntityKey = entityKey;
            }

            if (_encounterGameEntity != null)
            {
                snapshot.EntityLevel = _encounterGameEntity.GetLevel();

                if (_encounterGameEntity is Combat.ICombatUnit unit)
                {
                    snapshot.HpCurrent = unit.UnitHP;
                    snapshot.ArmorCurrent = unit.UnitArmor;
                }
            }

            // Loot received from a predecessor is copied leaf by leaf, so a resumed successor can
            // rebuild it in ApplySnapshot.
            if (_encounterGameEntity != null
                && _encounterGameEntity.TryGetComponent(out LootTable lootTable)
                && lootTable.TransferredLoot != null)
            {
                snapshot.HasTransferredLoot = true;

                foreach (LootLeafData leaf in lootTable.TransferredLoot)
                {
                    snapshot.TransferredLoot.Add(new Game.Save.LootLeafEntry
                    {
                        Kind = leaf.Kind,
                        ItemId = leaf.ItemId,
                        ResourceType = leaf.ResourceType,
                        MinQuantity = leaf.MinQuantity,
                        MaxQuantity = leaf.MaxQuantity,
                        MinQuantityPerLevel = leaf.MinQuantityPerLevel,
                        MaxQuantityPerLevel = leaf.MaxQuantityPerLevel
                    });
                }
            }

            // Only a flag and the override's registry key are stored. The loot itself is rebuilt
            // from the registry on restore.
            if (_encounterGameEntity != null
                && _encounterGameEntity.TryGetComponent(out LootTable overrideLootTable)
                && overrideLootTable.RootOverride != null)
            {
                snapshot.HasLootTableOverride = true;

                if (GlobalManager.RunContentRegistry != null)
                {
                    GlobalManager.RunContentRegistry.TryGetKey(overrideLootTable.RootOverride.gameObject, out string overrideKey);
                    snapshot.LootTableOverrideKey = overrideKey;
                }
            }

            if (TryGetComponent(out Buffs.BuffManager buffManager))
            {
                snapshot.Buffs = buffManager.CaptureSnapshot();
            }

            // The combat adapter's stashed blocking flags are saved alongside the live ones.
            if (TryGetComponent(out Buffs.EncounterCombatBuffTargetAdapter combatAdapter))
            {
                snapshot.StashedBlocksExploration = combatAdapter.StashedBlocksExploration;
                snapshot.StashedBlocksPassage = combatAdapter.StashedBlocksPassage;
            }

            // The pose is stored relative to the room's tile controller. Without a room or tile
            // controller, HasPose stays false.
            DungeonTiles.DungeonTileController tileController = _parentDungeonTileRoom == null
                ? null
                : _parentDungeonTileRoom.DungeonTileController;
            
            if (tileController != null)
            {
                snapshot.LocalPosition = tileController.transform.InverseTransformPoint(transform.position);
                // Local rotation is the inverse tile rotation times the world rotation. ApplyPose
                // multiplies the root rotation back in.
                snapshot.LocalRotation = Quaternion.Inverse(tileController.transform.rotation) * transform.rotation;
                snapshot.HasPose = true;
            }

            // Runs last, so a subclass sees and may amend a fully filled snapshot.
            CaptureExtra(snapshot);

            return snapshot;
        }

        // Subclass hooks for the state the base type cannot reach. Capture runs after the base state is in place.
        protected virtual void CaptureExtra(Game.Save.EncounterSnapshot snapshot)
        {
        }

        /// <summary>
        /// Runs after all base state has been restored in ApplySnapshot.
        /// </summary>
        protected virtual void ApplyExtra(Game.Save.EncounterSnapshot snapshot)
        {
        }

        // Whether the entity is hidden when restored already terminated.
        protected virtual bool HideEntityWhenRestoredTerminated => true;

        /// <summary>
        /// Expects Initialize to have run, since most steps read the entity. A terminated snapshot
        /// only sets the flag, hides the entity, disables interaction and leaves the list.
        /// TerminateLogic is not rerun, so no loot, successor or events occur.
        /// </summary>
        public void ApplySnapshot(Game.Save.EncounterSnapshot snapshot)
        {
            _amount = snapshot.Amount;
            _triggerCount = snapshot.TriggerCount;
            _deployed = snapshot.Deployed;
            _encounterOffset = new Vector2(snapshot.OffsetX, snapshot.OffsetZ);
            _blocksPassage = snapshot.BlocksPassage;
            _blocksInternalConnections = snapshot.BlocksInternalConnections;
            _blocksExploration = snapshot.BlocksExploration;

            // HP and armor are restored only on a GameEntityCreature. A negative stored value
            // leaves the current value in place.
            if (_encounterGameEntity != null && _encounterGameEntity is Combat.ICombatUnit)
            {
                GameEntityCreature creature = _encounterGameEntity as GameEntityCreature;
                if (creature != null)
                {
                    if (snapshot.ArmorCurrent >= 0)
                    {
                        creature.SetUnitArmor(snapshot.ArmorCurrent);
                    }

                    if (snapshot.HpCurrent >= 0)
                    {
                        creature.SetUnitHP(snapshot.HpCurrent);
                    }
                }
            }

            if (snapshot.HasTransferredLoot
                && _encounterGameEntity != null
                && _encounterGameEntity.TryGetComponent(out LootTable lootTable))
            {
                List<LootLeafData> leaves = new List<LootLeafData>(snapshot.TransferredLoot.Count);
                foreach (Game.Save.LootLeafEntry entry in snapshot.TransferredLoot)
                {
                    // ITEM entries rebuild with the item constructor. Every other kind uses the
                    // resource constructor.
                    leaves.Add(entry.Kind == LootLeafKind.ITEM
                        ? new LootLeafData(entry.ItemId, entry.MinQuantity, entry.MaxQuantity, entry.MinQuantityPerLevel, entry.MaxQuantityPerLevel)
                        : new LootLeafData(entry.ResourceType, entry.MinQuantity, entry.MaxQuantity, entry.MinQuantityPerLevel, entry.MaxQuantityPerLevel));
                }

                lootTable.ReceiveTransferredLoot(leaves);
            }

            // The override is restored after the transferred loot.
            RestoreLootTableOverride(snapshot);

            RestoreBuffs(snapshot);

            // Re-establish the stashed blocking flags against the restored buff set.
            if (TryGetComponent(out Buffs.EncounterCombatBuffTargetAdapter combatAdapter))
            {
                combatAdapter.RestoreStashedBlocking(snapshot.StashedBlocksExploration, snapshot.StashedBlocksPassage);
            }

            if (snapshot.Terminated)
            {
                // Set directly rather than through Terminate, which keeps the end events from
                // firing a second time.
                _terminated = true;
                if (_encounterGameEntity != null && HideEntityWhenRestoredTerminated)
                {
                    _encounterGameEntity.gameObject.SetActive(false);
                }
                DisableInteraction();
                if (_globalEncounterList.Contains(this))
                {
                    _globalEncounterList.Remove(this);
                }
            }

            ApplyExtra(snapshot);
        }

        // Stamps the captured position and rotation relative to the tile root.
        public void ApplyPose(Transform tileRoot, Game.Save.EncounterSnapshot snapshot)
        {
            // Without a captured pose or a tile root, the current transform is kept.
            if (!snapshot.HasPose || tileRoot == null)
            {
                return;
            }

            // Reverses the capture: the local point goes back to world space through the root, and
            // the root rotation is multiplied back in.
            transform.SetPositionAndRotation(
                tileRoot.TransformPoint(snapshot.LocalPosition),
                tileRoot.rotation * snapshot.LocalRotation);
        }

        // The root override swaps the entity's loot array wholesale, so a restored instance needs the
        // override again even though the prefab itself carries none.
        private void RestoreLootTableOverride(Game.Save.EncounterSnapshot snapshot)
        {
            if (!snapshot.HasLootTableOverride || _encounterGameEntity == null)
            {
                return;
            }

            Game.Save.RunContentRegistry registry = GlobalManager.RunContentRegistry;
            // A missing registry, an unresolved key or an object without a LootTableBase leaves
            // the entity's own loot in place with a warning.
            if (registry == null
                || !registry.TryResolveLootTable(snapshot.LootTableOverrideKey, out GameObject overrideObject)
                || !overrideObject.TryGetComponent(out LootTableBase overrideLootTable))
            {
                Debug.LogWarning($"ENCOUNTER CONTROLLER : loot table override '{snapshot.LootTableOverrideKey}'"
                    + $" of {gameObject.name} does not resolve - restored with its entity's own drop.");
                return;
            }

            Loot.LootTable.ApplyRootOverride(_encounterGameEntity.gameObject, overrideLootTable);
        }

        /// <summary>
        /// Existing buffs are cleared first, so the snapshot replaces the live set rather than
        /// merging into it. With no saved buffs or no registry, the encounter ends up with none.
        /// </summary>
        private void RestoreBuffs(Game.Save.EncounterSnapshot snapshot)
        {
            if (!TryGetComponent(out Buffs.BuffManager buffManager))
            {
                return;
            }

            buffManager.ClearAllBuffs();

            if (snapshot.Buffs == null || GlobalManager.RunContentRegistry == null)
            {
                return;
            }

            foreach (Game.Save.BuffSnapshot buffSnapshot in snapshot.Buffs)
            {
                // An unresolvable buff is logged and skipped, and the remaining buffs are still
                // restored.
                if (!GlobalManager.RunContentRegistry.TryResolveBuff(buffSnapshot.BuffPrefabKey, out GameObject buffPrefab)
                    || !buffPrefab.TryGetComponent(out Buffs.BuffBehaviours.BuffBehaviour behaviour))
                {
                    Debug.LogError($"ENCOUNTER CONTROLLER : Cannot restore buff '{buffSnapshot.BuffPrefabKey}'");
                    continue;
                }

                buffManager.RestoreBuff(behaviour, buffSnapshot);
            }
        }

        /// <summary>
        /// Leaves _temporaryInteractionState untouched, so ResetTemporaryInteraction returns to the
        /// last EnableInteraction or DisableInteraction state, which is false by default.
        /// </summary>
        public void TemporaryEnableInteraction()
        {
            if (TryGetComponent(out Interaction.InteractionController interactionController))
            {
                interactionController.enabled = true;
            }
        }

        public void ResetTemporaryInteraction()
        {
            if (TryGetComponent(out Interaction.InteractionController interactionController))
            {
                Debug.Log("ENCOUNTER CONTROLLER : ResetTemporaryInteraction to " + _temporaryInteractionState.ToString());
                interactionController.enabled = _temporaryInteractionState;
            }
        }

        public void EnableInteraction()
        {
            if (TryGetComponent(out Interaction.InteractionController interactionController))
            {
                interactionController.enabled = true;
                // Records the state that ResetTemporaryInteraction restores to.
                _temporaryInteractionState = true;
            }
        }

        public void DisableInteraction()
        {
            if (TryGetComponent(out Interaction.InteractionController interactionController))
            {
                interactionController.enabled = false;
                _temporaryInteractionState = false;
            }
        }
    }
}
