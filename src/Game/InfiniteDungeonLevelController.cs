/*
 * Listens for dungeon shift events while enabled and, in the infinite game mode only, turns the
 * running shift count into two periodic effects: raising the dungeon level every
 * ShiftsPerDungeonLevel shifts and resetting the deck's card limit every ShiftsPerCardLimitReset
 * shifts. Both periods are read from the current game setup data on each shift and are checked
 * independently.
 */
using Events;
using Managers;
using UnityEngine;
using EventDispatcher = Events.GameEventDispatcher;

namespace Game
{
    /// <summary>
    /// Class InfiniteDungeonLevelController
    /// </summary>
    public class InfiniteDungeonLevelController : MonoBehaviour
    {
        /// <summary>
        /// Guards OnEnable and OnDisable so the handler is never added twice or removed when it was
        /// never added.
        /// </summary>
        private bool _registered;

        #region MonoBehaviour Methods
        void OnEnable()
        {
            if (_registered) return;
            EventDispatcher.OnDungeonShifted += OnDungeonShifted;
            _registered = true;
        }

        void OnDisable()
        {
            if (!_registered) return;
            EventDispatcher.OnDungeonShifted -= OnDungeonShifted;
            _registered = false;
        }
        #endregion

        #region Event Handlers
        private void OnDungeonShifted(DungeonShiftEvent eventData)
        {
            Debug.Log($"INFINITE DUNGEON LEVEL CONTROLLER : Received dungeon shift event with shift count: {eventData.DungeonShiftCount}");
            
            // The handler is subscribed in every mode; this check is what leaves other modes
            // untouched.
            if (GlobalManager.GameContext.GameMode != Enums.GameModeEnum.INFINITE) return;
            
            CheckLevelIncrement(eventData);
            CheckCardReset(eventData);
        }

        private void CheckLevelIncrement(DungeonShiftEvent eventData)
        {
           
            var shiftsPerLevel = GlobalManager.GameManager.CurrentGameSetupData.ShiftsPerDungeonLevel;
            // A period of 0 or 1 switches the level increase off; with 3, shift counts 3, 6 and 9
            // each raise the level once.
            if (shiftsPerLevel <= 1) return;

            if (eventData.DungeonShiftCount % shiftsPerLevel == 0)
            {
                // Each full cycle of shifts raises the dungeon level.
                GlobalManager.GameContext.IncrementDungeonLevel();
            }
        }

        private void CheckCardReset(DungeonShiftEvent eventData)
        {
            var shiftsPerReset = GlobalManager.GameManager.CurrentGameSetupData.ShiftsPerCardLimitReset;
            // Same guard as the level check: with 5, shift counts 5, 10 and 15 each reset the card
            // limit.
            if (shiftsPerReset <= 1) return;

            Debug.Log($"INFINITE DUNGEON LEVEL CONTROLLER : Checking card reset for dungeon shift count: {eventData.DungeonShiftCount} with shiftsPerCardLimitReset: {shiftsPerReset}  ");
            
            if (eventData.DungeonShiftCount % shiftsPerReset == 0)
            {
                GlobalManager.PlayerDeckManager.ResetCardLimit();
            }
        }
        #endregion
    }
}
