/*
 * Objective achieved once the game context's dungeon shift count reaches the configured depth;
 * Achievable always returns true.
 */
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveReachDepth : GameObjective
    {
        [Tooltip("The dungeon shift count to reach - the same counter recorded as the dungeon's max depth.")]
        [SerializeField]
        private int _depth = 1;

        public override bool Achived()
        {
            return GlobalManager.GameContext.DungeonShiftCount >= _depth;
        }

        public override bool Achievable()
        {
            return true;
        }

        public override string GetDescriptionText()
        {
            // Shown progress is capped at the target, so with depth 3 and 5 shifts the text reads
            // 3 of 3; the depth is set as tot_amount and also passed as the format argument.
            int reached = System.Math.Min(GlobalManager.GameContext.DungeonShiftCount, _depth);
            GlobalManager.LocalizationManager.SetGlobalVariable("current_amount", reached);
            GlobalManager.LocalizationManager.SetGlobalVariable("tot_amount", _depth);
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, _depth);
        }
    }
}
