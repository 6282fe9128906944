using System.Collections.Generic;
using Helpers;
using Game.Objective.Conditions;
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public abstract class GameObjective : MonoBehaviour
    {
        /// <summary>
        /// Hidden objectives still take part in evaluation. Invisible only affects whether the
        /// objective is shown in the GUI.
        /// </summary>
        [SerializeField] protected bool _invisible; // If true, the objective will not be shown in the gui but it will help level designer to complete the run
        [SerializeField] protected bool _debugOutput;
        [SerializeField] protected bool _enoughToTriggerVictory; // If true, the objective is enough to trigger the victory condition, no need to check for all objectives

        [Tooltip("Optional activation conditions, ANDed together. Empty list means the objective is always active.")]
        [SerializeReference] protected List<GameObjectiveCondition> _activationConditions = new();

        [SerializeField] protected string _descriptionLabel;

        public bool Invisible => _invisible;
        public bool EnoughToTriggerVictory => _enoughToTriggerVictory;
        public bool IsActive => _isActive;
        public bool HasActivationConditions => _activationConditions != null && _activationConditions.Count > 0;

        /// <summary>
        /// Starts true, so an objective counts as active until EvaluateActivation runs.
        /// </summary>
        private bool _isActive = true;

        /// <summary>
        /// Achived is the name overridden throughout the code; renaming it here breaks every
        /// subclass.
        /// </summary>
        public abstract bool Achived();

        public abstract bool Achievable();

        // Saved-game support. Default is "no accumulating state". GameObjectiveCompleteDungeonLevel's
        // answer is genuinely 0 - its progress is read from GameContext.DungeonLevel at Achived() time,
        // never stored at all.
        public virtual int CaptureProgress() => 0;
        public virtual void ApplyProgress(int progress) { }

        // Refreshes the feedback of the objective against its CURRENT progress, without firing
        // Achived() or counting progress. Used when a saved run is restored.
        public virtual void RefreshFeedback() { }

        // Evaluates the activation conditions against the current dungeon setup and caches the result.
        public void EvaluateActivation(GameObjectiveSetupData setupData)
        {
            // Reset before the loop so a previous inactive result does not stick. The first
            // condition that fails decides the result, and the rest are skipped.
            _isActive = true;
            // A null list would throw here, although HasActivationConditions allows for null.
            foreach (var condition in _activationConditions)
            {
                if (!condition.IsSatisfied(setupData))
                {
                    _isActive = false;
                    break;
                }
            }

            LogDebug($"GameObjective [{name}] EvaluateActivation: dungeon level {setupData.DungeonLevel} -> active = {_isActive}");
        }

        public virtual void ActivateFeedback() { }

        public virtual void DeactivateFeedback() { }

        // Override to contribute the transform(s) the camera should glide to while the objective is active.
        public virtual void CollectFocusTargets(List<Transform> targets) { }

        public virtual string GetDescriptionText()
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel);
        }

        public virtual void Setup(GameObjectiveSetupData gameObjectiveSetupData) { }

        protected void LogDebug(string message)
        {
            if (!_debugOutput) { return; }
            Debug.Log(message);
        }
    }

    public class GameObjectiveCompleteDungeonLevel : GameObjective
    {
        [Tooltip("The dungeon level that has to be completed.")]
        [SerializeField] private int _dungeonLevel = 1;

        public override bool Achived()
        {
            var current = GlobalManager.GameContext.DungeonLevel;
            // Strictly greater: for a target of 3, the objective is achieved only once
            // DungeonLevel reaches 4.
            return current > _dungeonLevel;
        }

        public override bool Achievable() => true;

        public override string GetDescriptionText()
        {
            // Levels completed, clamped to the range 0.._dungeonLevel. For example, with a target
            // of 3: at level 1 this shows 0, at level 5 it shows 3.
            var current = System.Math.Min(System.Math.Max(GlobalManager.GameContext.DungeonLevel - 1, 0), _dungeonLevel);
            // The values are set as global localization variables before the lookup, so the order
            // of these calls matters.
            GlobalManager.LocalizationManager.SetGlobalVariable("current_amount", current);
            GlobalManager.LocalizationManager.SetGlobalVariable("tot_amount", _dungeonLevel);
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, _dungeonLevel);
        }
    }
}
