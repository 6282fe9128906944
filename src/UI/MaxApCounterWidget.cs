using Events;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shows the player's XP progress inside the current level as "(gained/needed)". It recomputes
    /// on game start, XP gain and level-up instead of every frame. Enabling does not write anything
    /// itself, so the text keeps its previous value until one of those events arrives.
    /// </summary>
    public class MaxApCounterWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _statValueText;

        private void OnEnable()
        {
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnXpGained += OnXpGained;
            GameEventDispatcher.OnPlayerLevelUp += OnPlayerLevelUp;
        }

        private void OnDisable()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnXpGained -= OnXpGained;
            GameEventDispatcher.OnPlayerLevelUp -= OnPlayerLevelUp;
        }

        private void OnGameStart(GameStartEvent _)
        {
            UpdateText();
        }

        private void OnXpGained(XpGainedEvent _)
        {
            UpdateText();
        }

        private void OnPlayerLevelUp(PlayerLevelUpEvent _)
        {
            UpdateText();
        }

        private void UpdateText()
        {
            var player = GlobalManager.GameContext.PlayerInstance;
            var exp = GlobalManager.ExperienceManager;
            if (player == null || exp == null)
            {
                Debug.LogWarning("PlayerInstance or ExperienceManager is null.");
                return;
            }

            // Example: at level 3, with 100 total XP to reach it, 50 XP to level up and 120 XP
            // owned, the text reads "(20/50)".
            int level = player.Level;
            int levelStart = exp.GetTotalXpToReachThisLevel(level);
            int levelSpan = exp.GetXpRequiredToLevelUp(level);
            int levelCurr = player.GetXp() - levelStart;

            _statValueText.text = $"({levelCurr}/{levelSpan})";
        }
    }
}
