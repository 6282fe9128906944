/*
 * Counts encounters with a chosen entity or entity family toward a target number and drives their
 * on-board feedback. Subclasses hook their own events in SubscribeProgressEvents and call
 * AdvanceProgress for each match they see. Once the count reaches the target, spawned effects are
 * destroyed and an objective-achieved event is raised. With an effect prefab set, tile placements
 * outside building and each turn start spawn the prefab once per matching encounter, tracked by
 * progressive id. The count is the only saved state, read by CaptureProgress and restored by
 * ApplyProgress, and Setup resets it.
 */
using System.Collections.Generic;
using Encounters;
using Events;
using GameEntities;
using Helpers;
using HighlightPlus;
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public abstract class GameObjectiveEncounterBase : GameObjective
    {
        [SerializeField] protected bool _useEntityFamily;
        [SerializeField] protected GameEntity _encounterGameEntityReference;
        [SerializeField] protected Enums.EntityFamilyTypeEnum _entityFamily;
        [Tooltip("How many matching encounters must be counted for this objective to be achieved.")]
        [SerializeField] protected int _encountersToBeTerminated;
        [SerializeField] protected GameObject _objectiveEffectPrefab;

        protected int _progress = 0;
        private bool _registered = false;

        private List<GameObject> _spawnedEffects = new List<GameObject>();
        /// <summary>
        /// Progressive ids of encounters that already carry an effect, so repeated tile and turn
        /// events never stack a second effect on the same encounter.
        /// </summary>
        private HashSet<int> _managedProgressiveIds = new HashSet<int>();

        protected abstract void SubscribeProgressEvents();
        protected abstract void UnsubscribeProgressEvents();

        private void OnEnable()
        {
            if (_registered) { return; } // Guard against double registration = double-counted progress
            SubscribeProgressEvents();
            // OnDisable checks the same prefab field, so the tile and turn handlers are removed
            // only when they were added.
            if (_objectiveEffectPrefab != null)
            {
                GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
                GameEventDispatcher.OnTurnStart += OnTurnStart;
            }
            _registered = true;
        }

        private void OnDisable()
        {
            if (!_registered) { return; }
            UnsubscribeProgressEvents();
            if (_objectiveEffectPrefab != null)
            {
                GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
                GameEventDispatcher.OnTurnStart -= OnTurnStart;
            }
            _registered = false;
        }

        /// <summary>
        /// In family mode only family membership counts; otherwise the entity's ID must equal the
        /// configured reference's ID.
        /// </summary>
        public bool Matches(GameEntity gameEntity)
        {
            if (gameEntity == null) { return false; }
            if (_useEntityFamily)
                return GameEntityHelper.IsInFamily(gameEntity.ID, _entityFamily);

            if (_encounterGameEntityReference == null)
            {
                Debug.LogWarning($"{GetType().Name} [{name}]: no entity reference configured and entity family is not used. Nothing can match this objective.");
                return false;
            }
            return gameEntity.ID == _encounterGameEntityReference.ID;
        }

        /// <summary>
        /// Adds one per call, and every call that leaves progress at or above the target clears
        /// effects and raises the achieved event.
        /// </summary>
        protected void AdvanceProgress()
        {
            _progress += 1;
            if (!Achived()) { return; }
            ClearSpawnedEffects();
            GameEventDispatcher.InvokeOnObjectiveAchieved(new GameObjectiveEvent());
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            // Placements made while building are skipped; only other placements can bring new
            // encounters that need an effect.
            if (!eventData.OnBuild) { SpawnEncounterEffects(); }
        }

        private void OnTurnStart(TurnStartEvent _) => SpawnEncounterEffects();

        public override void ActivateFeedback() => SetFeedback(true);
        public override void DeactivateFeedback() => SetFeedback(false);

        /// <summary>
        /// Toggles the highlight on every encounter currently found by GetObjectiveEncounters; an
        /// encounter without a HighlightEffect is logged and skipped.
        /// </summary>
        private void SetFeedback(bool highlighted)
        {
            GetObjectiveEncounters().ForEach(encounter =>
            {
                if (!encounter.TryGetComponent<HighlightEffect>(out var effect))
                {
                    Debug.LogWarning($"{GetType().Name}: Encounter {encounter.name} does not have a HighlightEffect component. Cannot change objective feedback.");
                    return;
                }
                effect.highlighted = highlighted;
            });
        }

        private void SpawnEncounterEffects()
        {
            // An achieved objective spawns no new effects, so effects cleared by AdvanceProgress
            // stay gone.
            if (Achived()) { return; }
            GetObjectiveEncounters().ForEach(encounter =>
            {
                if (!encounter.TryGetComponent<GameProgressiveId>(out var progressiveId))
                {
                    Debug.LogWarning($"{GetType().Name}: Encounter {encounter.name} does not have a GameProgressiveId component. Cannot spawn objective effect.");
                    return;
                }
                if (_managedProgressiveIds.Contains(progressiveId.Id))
                {
                    return;
                }
                _managedProgressiveIds.Add(progressiveId.Id);
                // Parenting to the encounter makes the effect follow it, and a zero local position
                // centres it on the encounter's origin.
                var vfx = Instantiate(_objectiveEffectPrefab, encounter.transform);
                vfx.transform.localPosition = Vector3.zero;
                _spawnedEffects.Add(vfx);
            });
        }

        private void ClearSpawnedEffects()
        {
            foreach (var vfx in _spawnedEffects)
            {
                if (vfx != null) { Destroy(vfx); }
            }
            _spawnedEffects.Clear();
            // Emptying the id set lets effects be spawned again for these encounters later.
            _managedProgressiveIds.Clear();
        }

        public override void CollectFocusTargets(List<Transform> targets)
        {
            if (Achived()) { return; }
            // In entity mode without a reference, GetObjectiveEncounters would read the ID of a
            // null reference, so no targets are added.
            if (!_useEntityFamily && _encounterGameEntityReference == null) { return; }
            foreach (var encounter in GetObjectiveEncounters())
            {
                // Terminated encounters and those about to die are left out, so the camera only
                // glides to encounters still alive.
                if (encounter.Terminated || encounter.DeathPending) { continue; }
                targets.Add(encounter.transform);
            }
        }

        protected List<EncounterController> GetObjectiveEncounters() =>
            !_useEntityFamily ?
            DungeonEncounterHelper.GetAllEncounterForThisEntity(_encounterGameEntityReference.ID) :
            DungeonEncounterHelper.GetAllEncounterForThisFamily(_entityFamily);

        public override string GetDescriptionText()
        {
            // The target count is passed to both lookups along with the name, so the name can
            // agree with the amount.
            var entityName = _useEntityFamily ?
                Stats.GlobalLabels.GetTranslatedLabel(_entityFamily, _encountersToBeTerminated) :
                GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_encounterGameEntityReference.Name, _encountersToBeTerminated);
            GlobalManager.LocalizationManager.SetGlobalVariable("entity_name", entityName);
            GlobalManager.LocalizationManager.SetGlobalVariable("current_amount", _progress);
            GlobalManager.LocalizationManager.SetGlobalVariable("tot_amount", _encountersToBeTerminated);
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, _encountersToBeTerminated);
        }

        public override bool Achived() => _progress >= _encountersToBeTerminated;
        public override bool Achievable() => true;

        // Spawns the objective effects for the encounters present after a restore (none without a prefab, as in OnEnable)
        public override void RefreshFeedback() { if (_objectiveEffectPrefab != null) { SpawnEncounterEffects(); } }

        /// <summary>
        /// Only the count is saved; effects are rebuilt after a restore by RefreshFeedback.
        /// </summary>
        public override int CaptureProgress() => _progress;
        public override void ApplyProgress(int progress) => _progress = progress;

        /// <summary>
        /// Starts a fresh count and forgets the tracked effects and ids from an earlier run.
        /// </summary>
        public override void Setup(GameObjectiveSetupData setupData)
        {
            _progress = 0;
            _spawnedEffects.Clear();
            _managedProgressiveIds.Clear();
        }
    }
}
