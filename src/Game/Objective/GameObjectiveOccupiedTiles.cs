using System;
using Events;
using Managers;
using UnityEngine;

namespace Game.Objective
{
    /// <summary>
    /// Objective that raises its goal of occupied grid tiles as the dungeon shifts. The target
    /// starts as the larger of the configured count and the occupied count plus two, and is
    /// recomputed the same way on every shift; tile placements only refresh the remaining count.
    /// Achived checks the live occupied count against the target, and the description renders
    /// remaining and target values.
    /// </summary>
    public class GameObjectiveOccupiedTiles : GameObjective
    {
        [SerializeField]
        private int _numberOfTilesToOccupy;

        /// <summary>
        /// Active target; it stays zero until Setup or the first shift, so before then Achived is
        /// true.
        /// </summary>
        private int _currentNumberOfTileToOccupy;
        /// <summary>
        /// Placements still needed, shown through current_amount; it drops to zero or below once
        /// the target is reached.
        /// </summary>
        private int _tilesToNextShift;

        /// <summary>
        /// Prevents double subscription on repeated OnEnable and unsubscribing on OnDisable when
        /// never subscribed.
        /// </summary>
        private bool _registered;

        private void OnEnable()
        {
            if (!_registered)
            {
                GameEventDispatcher.OnDungeonShifted += OnDungeonShifted;
                GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlace;
                _registered = true;
            }
        }

        private void OnDisable()
        {
            if (_registered)
            {
                GameEventDispatcher.OnDungeonShifted -= OnDungeonShifted;
                GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlace;
                _registered = false;
            }
        }

        private void OnDungeonTilePlace(DungeonTilePlacedEvent eventData)
        {
            RefreshPlacementsLeft();
        }

        private void OnDungeonShifted(DungeonShiftEvent eventData)
        {
            UpdateTargetNumber();
        }

        public override void Setup(GameObjectiveSetupData gameObjectiveSetupData)
        {
            UpdateTargetNumber();
        }

        public void UpdateTargetNumber()
        {
            int occupiedTileCount = GlobalManager.DungeonBoardController.DungeonGrid.GetOccupiedTileCount();
            // Two extra placements are always required after a recompute: configured 5 with 4
            // occupied gives 6, configured 5 with 1 occupied keeps 5.
            _currentNumberOfTileToOccupy = Math.Max(_numberOfTilesToOccupy, occupiedTileCount + 2);

            RefreshPlacementsLeft();
        }

        private void RefreshPlacementsLeft()
        {
            int occupiedTileCount = GlobalManager.DungeonBoardController.DungeonGrid.GetOccupiedTileCount();

            // Taken from the live grid count on each refresh instead of being decremented per
            // event.
            _tilesToNextShift = _currentNumberOfTileToOccupy - occupiedTileCount;

            Debug.Log($"GameObjectiveOccupiedTiles: Refresh() > Occupied tile count : {occupiedTileCount} / {_currentNumberOfTileToOccupy} | Tiles to next shift : {_tilesToNextShift}");
        }

        public override string GetDescriptionText()
        {
            // The global variable must be set before the string is fetched so the label shows this
            // objective's remaining count; the target goes in as the format argument.
            GlobalManager.LocalizationManager.SetGlobalVariable("current_amount", _tilesToNextShift);
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, _currentNumberOfTileToOccupy);
        }


        public override bool Achived()
        {
            // Uses the live grid count rather than _tilesToNextShift, so the result does not
            // depend on a placement refresh having run.
            return GlobalManager.DungeonBoardController.DungeonGrid.GetOccupiedTileCount() >= _currentNumberOfTileToOccupy;
        }

        public override bool Achievable()
        {
            return true;
        }
    }
}
