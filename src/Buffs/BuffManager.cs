/*
 * Keeps the buffs of one subject, whose adapter is an IBuffTarget on the same GameObject. AddBuff
 * clones a prefab under this object, initializes and registers it, lists it, tells the target, and
 * may spawn a visual game event. On each global turn start, expired buffs are shut down and
 * removed before the rest tick. Damage events aimed at the target's GameObject go to every buff.
 * Removal always passes through ShutDownBuff. CaptureSnapshot and RestoreBuff save and rebuild
 * buffs through registry keys of their source prefabs.
 */
using Buffs.BuffBehaviours;
using Events;
using GameEvents;
using System.Collections.Generic;
using UI.Buffs;
using UnityEngine;

namespace Buffs
{
    /// <summary>
    /// Lightweight runtime-only buff store attached per buff subject.
    /// The subject must expose an <see cref="IBuffTarget"/>.
    /// </summary>
    public class BuffManager : MonoBehaviour
    {
        [SerializeField]
        private bool _debugMode = false;

        /// <summary>
        /// Resolved in Awake. Later methods use it without a null check, so the manager needs an
        /// IBuffTarget component beside it.
        /// </summary>
        IBuffTarget _buffTarget;

        List<BuffBehaviour> _buffList = new List<BuffBehaviour>();

        /// <summary>
        /// Re-entrancy guard. While buffs handle one damage event, any further OnDamageDealt that
        /// arrives before the loop ends is ignored by this manager.
        /// </summary>
        bool _isProcessingDamageEvent = false;

        /// <summary>
        /// Holds an entry only for buffs whose prefab had BuffVisualData with a TargetEffectPrefab
        /// carrying a GameEventController. ShutDownBuff uses it to close that visual.
        /// </summary>
        Dictionary<BuffBehaviour, GameEventController> _buffGameEventMapping = new Dictionary<BuffBehaviour, GameEventController>();

        void Awake()
        {
            // Subscribed before the target check, so the handlers run even when the adapter is
            // missing; OnDestroy removes them.
            GameEventDispatcher.OnTurnStart += OnTurnStart;
            GameEventDispatcher.OnDamageDealt += OnDamageDealt;

            _buffTarget = GetComponent<IBuffTarget>();
            if (_buffTarget == null)
            {
                Debug.LogError("[BuffManager] Missing IBuffTarget adapter on buff target object.");
                return;
            }

            _buffTarget.OnDefeated += OnTargetDefeated;
        }

        void OnDestroy()
        {
            // Clears first, while the target and the mapping are still in place for the shutdown
            // steps.
            ClearAllBuffs();

            GameEventDispatcher.OnTurnStart -= OnTurnStart;
            GameEventDispatcher.OnDamageDealt -= OnDamageDealt;
            if (_buffTarget != null)
            {
                _buffTarget.OnDefeated -= OnTargetDefeated;
            }
        }
        public bool HasBuff(BuffBehaviour buffBehaviour)
        {
            return _buffList.Contains(buffBehaviour);
        }

        /// <summary>
        /// Matches by the prefab reference that AddBuff stored. A buff that has expired but is not
        /// yet removed does not count.
        /// </summary>
        public bool HasActiveBuffFrom(BuffBehaviour buffBehaviourPrefab)
        {
            if (buffBehaviourPrefab == null)
            {
                return false;
            }

            foreach (BuffBehaviour buff in _buffList)
            {
                if (buff != null && buff.SourcePrefab == buffBehaviourPrefab && !buff.HasExpired())
                {
                    return true;
                }
            }

            return false;
        }

        public bool AnyPreventsTrigger()
        {
            foreach (BuffBehaviour buff in _buffList)
            {
                if (buff != null && buff.PreventsTrigger && !buff.HasExpired())
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasBuffWithProperties(Enums.BuffPropertiesEnum buffProperties)
        {
            foreach (BuffBehaviour buff in _buffList)
            {
                // Matches on any overlap of bits: a buff flagged A|B is found by a query for B
                // alone.
                if ((buff.BuffProperties & buffProperties) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        public List<BuffBehaviour> GetBuffsWithProperties(Enums.BuffPropertiesEnum buffProperties)
        {
            List<BuffBehaviour> buffs = new List<BuffBehaviour>();
            foreach (BuffBehaviour buff in _buffList)
            {
                if ((buff.BuffProperties & buffProperties) != 0)
                {
                    buffs.Add(buff);
                }
            }
            return buffs;
        }

        void OnDamageDealt(DamageDealtEvent eventData)
        {
            if (_isProcessingDamageEvent)
            {
                return;
            }

            _isProcessingDamageEvent = true;

            // The event is for this subject only when its target is the adapter's GameObject.
            if (eventData.TargetUnit == _buffTarget.GetGameObject())
            {
                // Over a copy: a buff's own blow can defeat the target, which clears the list.
                foreach (BuffBehaviour buff in _buffList.ToArray())
                {
                    buff.OnDamageTaken(eventData);
                }
            }

            _isProcessingDamageEvent = false;
        }
        void OnTargetDefeated()
        {
            ClearAllBuffs();
        }

        void OnTurnStart(TurnStartEvent eventData)
        {
            // Expired buffs go first so they don't tick. A buff started on turn 5 with duration 2
            // counts as expired once the turn number reaches 7, because 7 - 5 is not less than 2.
            if (RemoveExpiredBuffs())
            {
                _buffTarget.InvokeOnBuffUpdated(_buffList);
            }

            // A copy is iterated because a tick such as damage over time can defeat the target,
            // which clears the live list.
            foreach (BuffBehaviour buff in _buffList.ToArray())
            {
                DebugLog("Buff turn start: " + buff.name);
                buff.TurnStart();
            }
        }

        bool RemoveExpiredBuffs()
        {
            // ShutDownBuff always returns true, so this removes exactly the expired buffs, shuts
            // each one down, and reports whether any were removed.
            return _buffList.RemoveAll(buff =>
            {
                return buff.HasExpired() && ShutDownBuff(buff);
            }) > 0;
        }

        bool ShutDownBuff(BuffBehaviour buffBehaviour)
        {
            // Stops the buff's spawned visual event, if it had one, and drops the mapping entry.
            if (_buffGameEventMapping.TryGetValue(buffBehaviour, out GameEventController gameEvent))
            {
                gameEvent.RequestShutdown();
                _buffGameEventMapping.Remove(buffBehaviour);
            }

            Managers.GlobalManager.BuffGlobalManager.UnregisterBuffBehaviour(buffBehaviour);

            // An already destroyed buff is still unregistered but gets no Expire call or Destroy.
            // Otherwise OnExpire runs now and the object is destroyed 0.01 seconds later.
            if (!Unity.VisualScripting.UnityObjectUtility.IsDestroyed(buffBehaviour))
            {
                DebugLog("Buff removed: " + buffBehaviour.name);

                buffBehaviour.Expire();
                Destroy(buffBehaviour.gameObject, 0.01f);
            }

            return true;
        }

        public bool ClearAllBuffs()
        {
            DebugLog("Clearing all buffs. Count: " + _buffList.Count);

            // An empty list returns false without notifying the target. Otherwise the target is
            // told about the now-empty list.
            if (_buffList.Count == 0)
            {
                return false;
            }

            _buffList.RemoveAll(buff =>
            {
                return ShutDownBuff(buff);
            });

            _buffTarget.InvokeOnBuffUpdated(_buffList);

            DebugLog("All buffs cleared.");

            return true;
        }

        public void RemoveBuff(BuffBehaviour buffBehaviour)
        {
            // Logs an error for a buff that is not listed, such as one already removed by a
            // turn-start sweep.
            if (!_buffList.Contains(buffBehaviour))
            {
                Debug.LogError("[BuffManager] Trying to remove non present Buff " + buffBehaviour);
                return;
            }

            // Shutdown, removal and notification run in that order, so the target never sees a
            // list that still holds a shut-down buff.
            ShutDownBuff(buffBehaviour);
            _buffList.Remove(buffBehaviour);
            _buffTarget.InvokeOnBuffUpdated(_buffList);
        }

        /// <summary>
        /// Captures the remaining duration of every active buff. CAMPAIGN: slice 6.1-f.
        /// Buffs without a registry key for their source prefab are skipped.
        /// </summary>
        public List<Game.Save.BuffSnapshot> CaptureSnapshot()
        {
            List<Game.Save.BuffSnapshot> snapshots = new List<Game.Save.BuffSnapshot>(_buffList.Count);
            foreach (BuffBehaviour buff in _buffList)
            {
                // Expired buffs and destroyed or null entries are not saved.
                if (buff == null || buff.HasExpired())
                {
                    continue;
                }

                if (buff.SourcePrefab == null
                    || !Managers.GlobalManager.RunContentRegistry.TryGetKey(
                        buff.SourcePrefab.gameObject, out string buffKey))
                {
                    Debug.LogWarning("[BuffManager] Buff " + buff.name + " has no registry key and will not be saved.");
                    continue;
                }

                // StartTurn is stored as it is, so after a restore the remaining turns are still
                // Duration minus (current turn minus StartTurn). Charges come from CaptureCharges,
                // which is 0 unless a subclass overrides it.
                snapshots.Add(new Game.Save.BuffSnapshot
                {
                    BuffPrefabKey = buffKey,
                    StartTurn = buff.StartTurn,
                    Duration = buff.Duration,
                    PrimaryAmount = buff.PrimaryAmount,
                    DungeonUniqueTag = buff.DungeonUniqueTag,
                    TargetUniqueTag = buff.TargetUniqueTag,
                    Charges = buff.CaptureCharges(),
                    Features = buff.Features,
                    SourceCardId = buff.SourceCardId
                });
            }
            return snapshots;
        }

        /// <summary>
        /// Re-instantiates a buff from a registry prefab and a snapshot. CAMPAIGN: 6.1-f.
        /// Uses AddBuff with a throwaway setup data, then overrides the start turn and
        /// charges from the snapshot so the remaining duration is preserved exactly.
        /// </summary>
        public void RestoreBuff(BuffBehaviour buffBehaviourPrefab, Game.Save.BuffSnapshot snapshot)
        {
            // The temporary setup only feeds Initialize. Initialize sets the start turn to the
            // current turn, and the code below replaces it with the saved one.
            BuffSetupData tempSetup = BuffSetupData.CreateRuntime(
                snapshot.Duration, snapshot.PrimaryAmount, snapshot.DungeonUniqueTag, snapshot.TargetUniqueTag, snapshot.Features);

            AddBuff(buffBehaviourPrefab, tempSetup, restoring: true, snapshot.SourceCardId);

            // AddBuff always appends the new buff last, even after replacing one with the same
            // target tag, so the last element is the restored buff.
            if (_buffList.Count > 0)
            {
                _buffList[_buffList.Count - 1].OverrideStartTurn(snapshot.StartTurn);
                _buffList[_buffList.Count - 1].ApplyCharges(snapshot.Charges);
                _buffList[_buffList.Count - 1].RefreshDurationVisual();
            }

            // Initialize has copied the values, so the hidden setup object can be destroyed.
            Destroy(tempSetup.gameObject);
        }

        public void ProcessCounterAttackDamage(Combat.Damage damage)
        {
            // Only live buffs see counter-attack damage. A list entry may be a destroyed Unity
            // object, which compares equal to null and is skipped.
            foreach (BuffBehaviour buff in _buffList)
            {
                if (buff != null && !buff.HasExpired())
                {
                    buff.ProcessCounterAttackDamage(damage);
                }
            }
        }

        public void AddBuff(BuffBehaviour buffBehaviourPrefab, BuffSetupData setupData,
            Enums.CardId sourceCardId = Enums.CardId.NONE)
        {
            // A regular add, so the new buff gets OnApply and not OnRestore.
            AddBuff(buffBehaviourPrefab, setupData, restoring: false, sourceCardId);
        }

        public void AddBuff(BuffBehaviour buffBehaviourPrefab, BuffSetupData setupData, bool restoring,
            Enums.CardId sourceCardId = Enums.CardId.NONE)
        {
            // A non-empty TargetUniqueTag allows one buff per tag on this subject. The older buff
            // is shut down, and so gets OnExpire, before the new one is created. DungeonUniqueTag
            // is not checked here.
            if (!string.IsNullOrEmpty(setupData.TargetUniqueTag))
            {
                BuffBehaviour existingBuff = _buffList.Find(buff => buff.TargetUniqueTag == setupData.TargetUniqueTag);
                if (existingBuff != null)
                {
                    RemoveBuff(existingBuff);
                }
            }

            // Each buff is its own clone under this manager. The prefab reference is kept so
            // duplicate checks and saving can find the source.
            BuffBehaviour buffBehaviour = Instantiate(buffBehaviourPrefab, transform);
            buffBehaviour.SetSourcePrefab(buffBehaviourPrefab);
            buffBehaviour.SetSourceCardId(sourceCardId);
            buffBehaviour.Initialize(_buffTarget, setupData);
            buffBehaviour.SetBuffManager(this);

            Managers.GlobalManager.BuffGlobalManager.RegisterBuffBehaviour(buffBehaviour);

            _buffList.Add(buffBehaviour);

            // The target is told before OnApply runs, so any presenter sees the buff in its
            // freshly initialized state.
            _buffTarget.InvokeOnBuffUpdated(_buffList);

            // Create GameEvent
            if (buffBehaviourPrefab.TryGetComponent<BuffVisualData>(out BuffVisualData buffVisualData))
            {
                if (buffVisualData.TargetEffectPrefab != null)
                {
                    // Visual data is read from the prefab, not the clone. The spawned event is
                    // then moved under this object's parent, beside the subject rather than inside
                    // it.
                    GameObject go = GameEventManager.SpawnGameEvent(buffVisualData.TargetEffectPrefab, transform, gameObject);

                    if (go.TryGetComponent<GameEventController>(out GameEventController buffGameEventController))
                    {
                        _buffGameEventMapping.Add(buffBehaviour, buffGameEventController);

                        buffGameEventController.SetParentGameObject(gameObject);
                        buffGameEventController.transform.SetParent(transform.parent);
                    }
                    else
                    {
                        DebugLog("Warning: TargetEffectPrefab does not have a GameEventController component.");
                    }

                    // The duration visual is bound to the clone so it can follow that buff's
                    // remaining turns.
                    if (go.TryGetComponent<Visual.BuffVisualDuration>(out Visual.BuffVisualDuration buffVisualDuration))
                    {
                        buffVisualDuration.SetBehaviour(buffBehaviour);

                        // An effect prefab without a GameEventController has no controller to parent.
                        if (buffGameEventController != null)
                        {
                            buffGameEventController.SetParentGameObject(gameObject);
                        }
                    }
                }
            }

            // Restored buffs take OnRestore, which by default calls OnApply, so subclasses can
            // rebuild their state without firing on-apply effects again.
            if (restoring)
            {
                buffBehaviour.OnRestore();
            }
            else
            {
                buffBehaviour.OnApply();
            }

            DebugLog("Buff applied: " + buffBehaviour.name
                + " (Duration: " + setupData.Duration + ", Amount: " + setupData.PrimaryAmount + ")");
        }

        void DebugLog(string message)
        {
            if (_debugMode)
            {
                Debug.Log("[BuffManager] " + message);
            }
        }
    }
}
