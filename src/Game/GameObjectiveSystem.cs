using System.Collections.Generic;
using DG.Tweening;
using Game.Objective;
using Game.Save;
using UnityEngine;
using EventDispatcher = Events.GameEventDispatcher;

namespace Game
{
    /// <summary>
    /// Class GameObjectiveSystem
    /// </summary>
    public class GameObjectiveSystem : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// The full configured pool for the current floor, in inspector order; snapshot indices
        /// point into this list, so its order must match between capture and apply.
        /// </summary>
        private List<GameObjective> _gameObjectiveList = new List<GameObjective>();
        /// <summary>
        /// Only the entries whose activation held at SetObjectiveList; rebuilt as a new list each
        /// floor, so callers holding the old list keep a stale copy.
        /// </summary>
        private List<GameObjective> _activeObjectiveList = new List<GameObjective>();

        // Success conditions: a second, run-long objective layer. Held apart from the
        // floor objectives above so the level-progression path - active list, setup, snapshots -
        // never sees them. They are set up once per dungeon and never reset, because a condition is judged
        // over the whole run, not over a single floor.
        private List<GameObjective> _configuredSuccessConditionList = new();
        /// <summary>
        /// The configured conditions that passed the floor-objective check; the configured list
        /// keeps null and rejected entries so snapshot indices stay aligned.
        /// </summary>
        private List<GameObjective> _successConditionList = new();
        /// <summary>
        /// Latched conditions: entries are only added during a run and cleared only when a new
        /// condition list is set.
        /// </summary>
        private readonly HashSet<GameObjective> _securedSuccessConditions = new();

        /// <summary>
        /// Cached floor result: once true, ObjectivesAchived and ObjectivesAreAchiveable
        /// short-circuit until the next SetObjectiveList or SetupObjectives.
        /// </summary>
        private bool _objectiveAchived;
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the full objective pool for the current dungeon level.
        /// Every configured objective is parked as a component but only those whose activation conditions
        /// hold are enabled and kept as active objectives.
        /// </summary>
        public void SetObjectiveList(List<GameObjective> gameObjectiveList, GameObjectiveSetupData setupData)
        {
            // Park everything last level's dungeon had before dropping the references - EvaluateActivation
            // re-enables exactly the ones that apply at this floor.
            foreach (GameObjective previous in _gameObjectiveList)
            {
                // Disabling before the reference is dropped matters: an objective missing from the
                // new pool would otherwise stay enabled and keep running.
                if (previous != null) previous.enabled = false;
            }

            _gameObjectiveList = gameObjectiveList;
            // A fresh list, not Clear, so a list returned earlier by GetObjectiveList is not
            // emptied under its holder.
            _activeObjectiveList = new List<GameObjective>();

            foreach (GameObjective objective in _gameObjectiveList)
            {
                if (objective == null) continue;

                // Activation must be evaluated before IsActive is read; objectives that fail stay
                // disabled but remain in the pool for snapshot indexing.
                objective.EvaluateActivation(setupData);

                if (objective.IsActive)
                {
                    objective.enabled = true;
                    _activeObjectiveList.Add(objective);
                }
            }

            _objectiveAchived = false;
        }

        /// <summary>
        /// Gets the objectives that are active for the current dungeon level.
        /// </summary>
        public List<GameObjective> GetObjectiveList()
        {
            return _activeObjectiveList;
        }

        /// <summary>
        /// Gets the full configured objective pool for the current dungeon level, before evaluating the
        /// activation conditions.
        /// </summary>
        public List<GameObjective> GetConfiguredObjectiveList()
        {
            return _gameObjectiveList;
        }

        /// <summary>
        /// Sets up the active objectives and resets the achieved status.
        /// </summary>
        public void SetupObjectives(GameObjectiveSetupData gameObjectiveSetupData)
        {
            _activeObjectiveList.ForEach(o => o.Setup(gameObjectiveSetupData));
            _objectiveAchived = false;
        }

        /// <summary>
        /// Sets the run's success conditions. <paramref name="configuredList"/> is the full configured pool;
        /// its entries become the actual success conditions. Conditions carrying activation conditions are
        /// deliberately not evaluated: "at floor five" means nothing for checking once per run.
        /// A component listed both here and in the Game Objective List is a misconfiguration - a level
        /// objective progresses and respawns per floor while a success condition latches once - so it is
        /// warned about and ignored as a success condition.
        /// </summary>
        public void SetSuccessConditionList(List<GameObjective> configuredList, List<GameObjective> floorObjectiveList, GameObjectiveSetupData setupData)
        {
            // Park last dungeon's conditions before replacing the list, mirroring SetObjectiveList.
            foreach (GameObjective previous in _successConditionList)
            {
                // Null-checked because configured lists may hold unassigned inspector slots.
                if (previous != null) previous.enabled = false;
            }

            // A null pool is treated as an empty one, which leaves the run with no success
            // conditions.
            _configuredSuccessConditionList = configuredList ?? new List<GameObjective>();
            _successConditionList = new List<GameObjective>();
            // Clearing here is the only reset of latched state, so it happens once per dungeon,
            // not per floor.
            _securedSuccessConditions.Clear();

            foreach (GameObjective objective in _configuredSuccessConditionList)
            {
                if (objective == null) continue;

                // Contains compares component references, so only the very same component counts
                // as a duplicate, not another of the same type.
                if (floorObjectiveList != null && floorObjectiveList.Contains(objective))
                {
                    Debug.LogWarning($"GameObjectiveSystem.SetSuccessConditionList: {objective.GetType().Name} on {objective.name} is also a floor objective - ignored as a success condition.");
                    continue;
                }

                objective.enabled = true;
                // Set up once here and never again per floor, so progress accumulates over the
                // whole run.
                objective.Setup(setupData);
                _successConditionList.Add(objective);
            }
        }

        /// <summary>
        /// Gets the run's active success conditions. Empty for a dungeon that defines none.
        /// </summary>
        public List<GameObjective> GetSuccessConditionList()
        {
            return _successConditionList;
        }

        /// <summary>
        /// True once the given success condition has been achieved at least once this run. It does not turn
        /// back when the condition later stops holding - see <see cref="EvaluateSuccessConditions"/>.
        /// </summary>
        public bool IsSuccessConditionSecured(GameObjective successCondition)
        {
            return _securedSuccessConditions.Contains(successCondition);
        }

        /// <summary>
        /// Re-evaluates the success conditions and latches any that are achieved.
        ///
        /// Raises RunSuccessSecured the first time every condition is latched. Raised once per run: a
        /// condition, once secured, is secured for good.
        /// </summary>
        public void EvaluateSuccessConditions()
        {
            // Read before latching so the event fires only on the transition from not-all-secured
            // to all-secured.
            bool wasSecured = AllSuccessConditionsSecured();

            LatchSuccessConditions();

            if (!wasSecured && AllSuccessConditionsSecured())
            {
                EventDispatcher.InvokeOnRunSuccessSecured(new Events.RunSuccessSecuredEvent());
            }
        }

        /// <summary>
        /// Evaluates the success conditions once more and reports whether the run has ended as a victory.
        /// </summary>
        public bool SuccessSecured()
        {
            // Latching without the event: it reports the state without raising RunSuccessSecured.
            LatchSuccessConditions();

            return AllSuccessConditionsSecured();
        }

        private void LatchSuccessConditions()
        {
            foreach (GameObjective objective in _successConditionList)
            {
                // Already latched conditions are not asked again, so a condition that later stops
                // holding stays secured.
                if (_securedSuccessConditions.Contains(objective)) continue;

                if (objective.Achived())
                {
                    _securedSuccessConditions.Add(objective);
                }
            }
        }

        private bool AllSuccessConditionsSecured()
        {
            // With no conditions the run can never be won this way; an empty dungeon must not
            // count as secured.
            if (_successConditionList.Count == 0) return false;

            bool allSecured = true;

            foreach (GameObjective objective in _successConditionList)
            {
                if (!_securedSuccessConditions.Contains(objective))
                {
                    allSecured = false;
                    continue;
                }

                // A single secured condition flagged EnoughToTriggerVictory wins outright even if
                // others before it are unsecured, since the loop only returns early on this.
                if (objective.EnoughToTriggerVictory)
                {
                    return true;
                }
            }

            return allSecured;
        }
        #endregion

        #region Gizmos Methods
        /// <summary>
        /// Marks every success condition as secured, so the victory flow can be inspected without playing
        /// a run. Raises the same event a real run would.
        /// </summary>
        [ContextMenu("Debug: secure success conditions")]
        private void DebugSecureSuccessConditions()
        {
            // Captured first so the debug path raises the event under the same transition rule as
            // a real run.
            bool wasSecured = AllSuccessConditionsSecured();

            foreach (GameObjective condition in _successConditionList)
            {
                _securedSuccessConditions.Add(condition);
            }

            Debug.Log($"GameObjectiveSystem: {_successConditionList.Count} success conditions marked as secured.");

            if (!wasSecured && AllSuccessConditionsSecured())
            {
                EventDispatcher.InvokeOnRunSuccessSecured(new Events.RunSuccessSecuredEvent());
            }
        }
        #endregion

        #region Objectives Methods
        /// <summary>
        /// Checks whether all objectives are achieved.
        /// The combat result is not counted here: a run can end on a death or a retreat without clearing
        /// anything. How such a run ends is decided elsewhere.
        /// </summary>
        public bool ObjectivesAchived()
        {
            // Once achieved the floor stays achieved, even if an objective's Achived() would now
            // return false.
            if (_objectiveAchived) return true;

            // A dungeon level with no active objectives is a setup error, so it is surfaced instead of
            // silently completing.
            if (_activeObjectiveList.Count == 0)
            {
                Debug.LogWarning("GameObjectiveSystem.ObjectivesAchived: no active objectives for the current dungeon level - treating as not achieved.");
                return false;
            }

            var allAchived = true;

            foreach (GameObjective objective in _activeObjectiveList)
            {
                // Keeps scanning after a miss so a later EnoughToTriggerVictory objective can
                // still end the check as achieved.
                if (!objective.Achived())
                {
                    allAchived = false;
                    continue;
                }

                if (objective.EnoughToTriggerVictory)
                {
                    // This early return does not set the cache, so the next call re-evaluates.
                    return true;
                }
            }

            if (allAchived)
            {
                _objectiveAchived = true;
            }

            return allAchived;
        }
        
        /// <summary>
        /// Refreshes the feedback of every active objective and every success condition so it shows what
        /// the scene's current state actually is. Called when a run resumes.
        /// </summary>
        public void RefreshObjectiveFeedback()
        {
            foreach (GameObjective objective in _activeObjectiveList)
            {
                if (objective != null)
                {
                    objective.RefreshFeedback();
                }
            }

            foreach (GameObjective condition in _successConditionList)
            {
                // Unlike the floor loop, entries here are never null: SetSuccessConditionList
                // skips nulls.
                condition.RefreshFeedback();
            }
        }

        /// <summary>
        /// Marks the objectives as achieved without re-evaluating their state.
        /// </summary>
        public void SetObjectivesAsAchived()
        {
            _objectiveAchived = true;
        }

        /// <summary>
        /// Captures the current objective state, one entry per configured objective in pool order.
        /// </summary>
        public List<ObjectiveSnapshot> CaptureSnapshot()
        {
            var snapshots = new List<ObjectiveSnapshot>(_gameObjectiveList.Count);

            for (var i = 0; i < _gameObjectiveList.Count; i++)
            {
                GameObjective objective = _gameObjectiveList[i];

                snapshots.Add(new ObjectiveSnapshot
                {
                    ObjectiveIndex = i,
                    Achieved = objective != null && objective.IsActive && objective.Achived(),
                    Progress = objective == null ? 0 : objective.CaptureProgress()
                });
            }

            return snapshots;
        }

        /// <summary>
        /// Reapplies a captured objective state (run resume). Only touches objectives that are active at the
        /// current level.
        /// </summary>
        public void ApplySnapshot(List<ObjectiveSnapshot> snapshots)
        {
            if (snapshots == null || snapshots.Count == 0) return;

            // Starts true only when something is active; any applied entry that was not achieved
            // turns it false. With no active objectives nothing is restored as achieved.
            var hasActiveObjective = _activeObjectiveList.Count > 0;

            foreach (ObjectiveSnapshot snapshot in snapshots)
            {
                // Out-of-range indices, such as from a pool that has since shrunk, are skipped
                // rather than thrown on.
                if (snapshot.ObjectiveIndex < 0 || snapshot.ObjectiveIndex >= _gameObjectiveList.Count) continue;

                GameObjective objective = _gameObjectiveList[snapshot.ObjectiveIndex];

                if (objective == null || !objective.IsActive) continue;

                objective.ApplyProgress(snapshot.Progress);

                if (!snapshot.Achieved)
                {
                    hasActiveObjective = false;
                }
            }

            // Example: two active objectives saved as achieved and not achieved gives false; both
            // achieved gives true.
            _objectiveAchived = hasActiveObjective;
        }

        /// <summary>
        /// Captures the run's success-condition state, one entry per configured condition and ordered exactly
        /// like the configured list: the snapshot stores indices into that list, and they are the only thing
        /// anchoring an entry to its condition. Secured-ness is kept separate from the progress - a
        /// secured condition stops progressing, so its count alone cannot tell "done" from "not done yet".
        /// </summary>
        public List<ObjectiveSnapshot> CaptureSuccessConditionSnapshot()
        {
            var snapshots = new List<ObjectiveSnapshot>(_configuredSuccessConditionList.Count);

            for (var i = 0; i < _configuredSuccessConditionList.Count; i++)
            {
                GameObjective objective = _configuredSuccessConditionList[i];
                // Rejected or null slots still get an entry with progress 0 and not achieved, so
                // later indices stay valid.
                var isSetUp = objective != null && _successConditionList.Contains(objective);

                snapshots.Add(new ObjectiveSnapshot
                {
                    ObjectiveIndex = i,
                    Achieved = isSetUp && _securedSuccessConditions.Contains(objective),
                    Progress = isSetUp ? objective.CaptureProgress() : 0
                });
            }

            return snapshots;
        }

        /// <summary>
        /// Reapplies a captured success-condition state (run resume). Unlike the floor objectives this is
        /// never downgraded by an unachieved entry: a secured condition stays secured.
        /// </summary>
        public void ApplySuccessConditionSnapshot(List<ObjectiveSnapshot> snapshots)
        {
            if (snapshots == null || snapshots.Count == 0) return;

            foreach (ObjectiveSnapshot snapshot in snapshots)
            {
                if (snapshot.ObjectiveIndex < 0 || snapshot.ObjectiveIndex >= _configuredSuccessConditionList.Count) continue;

                GameObjective objective = _configuredSuccessConditionList[snapshot.ObjectiveIndex];

                if (objective == null) continue;

                // A condition that is not set up restores nothing from its recorded state.
                if (!_successConditionList.Contains(objective)) continue;

                objective.ApplyProgress(snapshot.Progress);

                // Only upgrades: an unachieved entry leaves a condition that is already secured as
                // it is.
                if (snapshot.Achieved)
                {
                    _securedSuccessConditions.Add(objective);
                }
            }
        }

        /// <summary>
        /// Checks whether all objectives are achievable.
        /// </summary>
        public bool ObjectivesAreAchiveable()
        {
            // Mirrors ObjectivesAchived's cache: an achieved floor is always reported achievable.
            if (_objectiveAchived)
            {
                return true;
            }

            foreach (GameObjective objective in _activeObjectiveList)
            {
                // Any single unachievable objective makes the whole floor unachievable; an empty
                // active list counts as achievable.
                if (!objective.Achievable())
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
