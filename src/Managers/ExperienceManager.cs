/*
 * Tracks the player's experience and level during a run. Experience comes from a monster's XP stat
 * when its encounter ends, from explored tiles at each turn start from turn 1 on, and from a
 * percentage bonus on victory. Each source goes through AddExperience, which adds the XP to the
 * player and to a session total. It then recomputes the level from total XP using the progression
 * chosen by SetGameMode and raises one level-up event per level gained. The session total resets
 * on game start and can be set by RestoreSessionExperience. SetGameMode must run before any XP is
 * added or queried.
 */
using UnityEngine;
using Events;
using Game;
using Game.Experience;
using Player;
using Stats;
using Enums;

namespace Managers
{
    public class ExperienceManager : MonoBehaviour
    {
        [SerializeField]
        private LevelProgression _levelProgressionSingle;
        [SerializeField]
        private LevelProgression _levelProgressionFloors;
        [SerializeField]
        private LevelProgression _levelProgressionInfinite;
        [SerializeField]
        public int _experiencePerExploredTile;
        [SerializeField]
        public int _experiencePerDungeonCompletionBonusPerc;

        [Tooltip("Share of a run's PX transferred to the guild, by Prestige at run start minus dungeon tier.")]
        [SerializeField]
        private ExperienceTransferTable _experienceTransferTable;

        /// <summary>
        /// This is null until SetGameMode runs. AddExperience and both XP queries read it.
        /// </summary>
        private LevelProgression _levelProgressionInUse;

        private int _sessionExperienceGained;
        public int SessionExperienceGained => _sessionExperienceGained;

        public ExperienceTransferTable ExperienceTransferTable => _experienceTransferTable;

        public void RestoreSessionExperience(int amount)
        {
            _sessionExperienceGained = amount;
        }

        public void SetGameMode(GameModeEnum gameMode)
        {
            switch (gameMode)
            {
                case GameModeEnum.SINGLE:
                    _levelProgressionInUse = _levelProgressionSingle;
                    break;
                case GameModeEnum.FLOORS:
                    _levelProgressionInUse = _levelProgressionFloors;
                    break;
                case GameModeEnum.INFINITE:
                    _levelProgressionInUse = _levelProgressionInfinite;
                    break;
                default:
                    // Unknown modes fall back to the single progression rather than leaving the
                    // field unset.
                    Debug.LogWarning($"ExperienceManager: Unhandled game mode {gameMode}. Defaulting to single progression.");
                    _levelProgressionInUse = _levelProgressionSingle;
                    break;
            }
        }

        void Start()
        {
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
            GameEventDispatcher.OnTurnStart += OnTurnStart;
            GameEventDispatcher.OnGameStart += OnGameStart;
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            UnitStats monsterStats;
            // An entity without UnitStats gives no XP. The int cast truncates a fractional stat
            // value toward zero.
            if (eventData.EncounterController.EncounterGameEntity.TryGetComponent<UnitStats>(out monsterStats))
            {
                AddExperience((int)monsterStats.GetValue(StatID.XP));
            }
        }

        private void OnTurnStart(TurnStartEvent eventData)
        {
            // Turn numbers below 1 give no exploration XP.
            if (eventData.TurnNumber < 1)
            {
                return;
            }
            if (eventData.ExploredTilesInThePreviousTurn > 0)
            {
                // For example, 3 tiles explored at 5 XP per tile adds 15 XP.
                AddExperience(eventData.ExploredTilesInThePreviousTurn * _experiencePerExploredTile);
            }
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            _sessionExperienceGained = 0;
        }

        public void AwardDungeonCompletionBonus()
        {
            if (!GlobalManager.GameContext.EndOutcome.Equals(GameEndOutcome.VICTORY))
            {
                return;
            }
            // For example, 240 session XP with a 25 percent bonus gives (int)(240 × 0.25) = 60.
            // Dividing by 100f keeps the fraction, where integer division would turn 25/100 into
            // 0. The bonus goes through AddExperience, so it also raises the session total.
            int xpBonus = (int)(_sessionExperienceGained * (_experiencePerDungeonCompletionBonusPerc / 100f));
            Debug.Log($"ExperienceManager : Dungeon completion bonus {xpBonus} XP");
            AddExperience(xpBonus);
        }

        public int GetXpRequiredToLevelUp(int currentLevel)
        {
            return _levelProgressionInUse.GetXpRequiredToLevelUp(currentLevel);
        }

        public int GetTotalXpToReachThisLevel(int currentLevel)
        {
            return _levelProgressionInUse.GetTotalXpToReachThisLevel(currentLevel);
        }

        public void AddExperience(int amount)
        {
            Debug.Log($"ExperienceManager : +{amount} XP");

            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            // The old level is kept so every level crossed can be announced below.
            int previousLevel = player.Level;

            player.AddXp(amount);
            _sessionExperienceGained += amount;

            // The level is recomputed from total XP, not stepped, so one large gain can cross
            // several levels.
            int newLevel = _levelProgressionInUse.GetLevelFromXp(player.GetXp());
            player.SetLevel(newLevel);

            // For example, going from level 2 to level 4 raises 2→3 and then 3→4. No event fires
            // if the level did not rise. ActionPointsManager adds 1 to the player's action point
            // maximum for each of these events.
            for (int level = previousLevel + 1; level <= newLevel; level++)
            {
                Debug.Log($"ExperienceManager : Level up! {level - 1} → {level}");
                GameEventDispatcher.InvokeOnPlayerLevelUp(new PlayerLevelUpEvent(level - 1, level));
            }
        }
    }
}
