/*
 * On enable, fills the guild XP bar with the account's XP over the XP needed for the next level at
 * the current guild level, and writes both numbers.
 */
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GuildXpBarController : MonoBehaviour
    {
        [SerializeField] private Image _barImage;
        [SerializeField] private TMP_Text _currentXpText;
        [SerializeField] private TMP_Text _neededXpText;

        private void OnEnable()
        {
            UpdateGuildXpBar();
        }        

        private void UpdateGuildXpBar()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;
            int currentGuildLevel = accountData.GuildLevel;
            int actualXp = accountData.Xp;
            int neededXp = GlobalManager.GuildLogic.GuildExperienceTable.ExperienceForNextLevelFromThis(currentGuildLevel);
            // Example: 30 of 120 gives 0.25. A required amount of zero or less shows a full bar,
            // and Image clamps any fill above 1.
            float xpAmount = neededXp > 0 ? (float)actualXp / neededXp : 1;
            _currentXpText.text = actualXp.ToString();
            _neededXpText.text = neededXp.ToString();
            _barImage.fillAmount = xpAmount;

            Debug.Log($"[GuildXpBarController] Updated Guild XP Bar Fill Amount {xpAmount}");
        }
    }
}
