/*
 * Fills the inherited stat source from the player instance on the first physics step where a
 * player exists and the widget has no source yet.
 */
using Game;
using Managers;
using UnityEngine;
using TMPro;

namespace UI
{
    public class PlayerStatWidget : StatWidget
    {        
        private void FixedUpdate()
        {
            if (_unitStats == null && GlobalManager.GameContext.PlayerInstance != null)
            {
                _unitStats = GlobalManager.GameContext.PlayerInstance.UnitStats;
            } 
        }
    }
}
