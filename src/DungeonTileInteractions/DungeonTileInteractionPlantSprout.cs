/*
 * Tile interaction that plants a sprout encounter in a free sprout spot around a chosen tile.
 * StartInteraction shows selectors and ghost previews for each unoccupied spot in the 3x3 block
 * around a tile that is placed on the board. Spots in explored rooms are marked as blocked unless
 * the sprout fires every round. StopInteraction, and every new start, remove those visuals.
 * ActivateAction spawns a transient sprout encounter in the clicked spot's room, then deploys and
 * plants it with the source card, the max stage and the current turn. The list of shown spots is
 * shared state that decides what IsInteractable accepts.
 */
using System;
using System.Collections.Generic;
using Cards;
using Cards.Upgrades;
using Dungeon;
using DungeonTiles;
using Encounters;
using Enums;
using Game;
using Helpers;
using Managers;
using Sound;
using Sprouts;
using UnityEngine;

namespace DungeonTileInteractions
{
    public class DungeonTileInteractionPlantSprout : DungeonTileInteraction
    {
        [SerializeField]
        [CardParameter("max_stage", "ui_card_parameter_max_stage", 1)]
        private int _maxStage = 3;

        public int MaxStage => _maxStage;

        /// <summary>
        /// Scale applied to ghosts over blocked spots so they look smaller than selectable ones;
        /// for example, 0.7 shrinks a ghost to 70%.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 1f)]
        private float _blockedGhostScale = 0.7f;

        [SerializeField]
        private GameObject _sproutEncounterControllerPrefab;

        [SerializeField]
        private GameObject _sproutEntityPrefab;

        [SerializeField]
        private Material _ghostMaterial;

        [SerializeField]
        private Material _blockedGhostMaterial;

        [SerializeField]
        private SoundCue _plantCue = new SoundCue();

        /// <summary>
        /// Spots and ghosts shown by the last StartInteraction. HideShownSpots empties both lists,
        /// and IsInteractable only accepts spots held in _shownSpots.
        /// </summary>
        private readonly List<SproutSpot> _shownSpots = new List<SproutSpot>();
        private readonly List<GameObject> _ghosts = new List<GameObject>();

        public override bool AcceptsTile(DungeonTileController dungeonTileController)
        {
            if (!IsPlacedTile(dungeonTileController))
            {
                return false;
            }

            // The tile is accepted as soon as one free spot in its 3x3 block is selectable. A
            // block whose free spots are all blocked is rejected.
            foreach (SproutSpot spot in FreeSpots(dungeonTileController))
            {
                if (IsSelectable(spot))
                {
                    return true;
                }
            }

            return false; // No selectable free spots.
        }

        public override void StartInteraction(DungeonTileController dungeonTileController)
        {
            // Clearing first stops repeated starts from stacking selectors and ghosts.
            HideShownSpots();

            if (!IsPlacedTile(dungeonTileController))
            {
                return;
            }

            foreach (SproutSpot spot in FreeSpots(dungeonTileController))
            {
                // Blocked spots are still shown, with a selector marked unselectable, so the
                // player can see them without being able to choose them.
                bool selectable = IsSelectable(spot);
                spot.ShowSelector(true, selectable);
                _shownSpots.Add(spot);
                // When no blocked material is assigned, the normal ghost material is used for
                // blocked spots as well.
                Material ghostMaterial =
                    selectable || _blockedGhostMaterial == null ? _ghostMaterial : _blockedGhostMaterial;
                GameObject ghost = SproutGhost.Create(spot.GhostAnchor, _sproutEntityPrefab, _maxStage, ghostMaterial);
                if (ghost != null)
                {
                    if (!selectable)
                    {
                        ghost.transform.localScale *= _blockedGhostScale;
                    }

                    _ghosts.Add(ghost);
                    spot.OnGhostChanged();
                }
            }
        }

        public override void StopInteraction()
        {
            HideShownSpots();
        }

        public override bool IsInteractable(GameObject interactableObject)
        {
            // A non-spot object fails first. The spot must also have been shown by this
            // interaction, be marked selectable and still be free at the moment of the click.
            return SproutSpot.TryGetFromSelector(interactableObject, out SproutSpot spot) &&
                   _shownSpots.Contains(spot) && spot.Selectable && !spot.IsOccupied;
        }

        public override void ActivateAction(GameObject interactableObject)
        {
            // The second lookup only fetches the spot; IsInteractable has already confirmed that
            // the spot exists.
            if (!IsInteractable(interactableObject) || !SproutSpot.TryGetFromSelector(interactableObject,
                    out SproutSpot spot))
            {
                return;
            }

            DungeonTileRoom room = spot.Room;
            if (_sproutEncounterControllerPrefab == null || _sproutEntityPrefab == null)
            {
                Debug.LogError($"DUNGEON TILE INTERACTION PLANT SPROUT : {name} has no Sprout encounter or entity prefab");
                return;
            }

            // The encounter definition is built on the fly from the two prefabs, with the spot as
            // the spawner object, so no definition asset is needed for each spot.
            EncounterDefinition definition = EncounterDefinition.CreateTransient(
                $"{room.name} (Sprout Encounter Definition)", _sproutEncounterControllerPrefab, _sproutEntityPrefab,
                spot.gameObject);

            Encounters.EncounterController controller = room.SpawnEncounter(definition);
            // If the spawned controller is not a sprout, it is taken out of the room's list and
            // destroyed so that no stray encounter is left behind.
            if (!(controller is Encounters.EncounterControllerSprout sprout))
            {
                Debug.LogError(
                    $"DUNGEON TILE INTERACTION PLANT SPROUT : {_sproutEncounterControllerPrefab.name} is not a Sprout encounter");
                if (controller != null)
                {
                    room.EncounterControllerList.Remove(controller);
                    UnityEngine.Object.Destroy(controller.gameObject);
                }

                return;
            }

            sprout.Deploy();
            // The source card comes from a CardDefinition on this interaction's own object;
            // without one, the sprout is planted with CardId.NONE.
            CardId sourceCardId = TryGetComponent(out CardDefinition cardDefinition)
                ? cardDefinition.CardId
                : CardId.NONE;
            sprout.Plant(sourceCardId, _maxStage, GlobalManager.GameContext.GameTurnNumber);
            SoundPlayer.Play(_plantCue, this);
            SpawnEventPrefab(spot.transform);
        }

        private bool IsSelectable(SproutSpot spot)
        {
            // A spot must have a room. It is selectable when that room is unexplored, or in any
            // room when the sprout fires every round.
            return spot.Room != null && (!spot.Room.Explored || FiresEveryRound);
        }

        /// <summary>
        /// An EVERY_ROUND sprout re-fires on explored rooms, so its spots stay selectable.
        /// </summary>
        private bool FiresEveryRound =>
            TryGetComponent(out SproutEffect effect) && effect.FiringMode == SproutFiringMode.EVERY_ROUND;

        private void HideShownSpots()
        {
            foreach (SproutSpot spot in _shownSpots)
            {
                if (spot != null)
                {
                    spot.ShowSelector(false);
                }
            }

            _shownSpots.Clear();

            foreach (GameObject ghost in _ghosts)
            {
                if (ghost == null)
                {
                    continue;
                }

                // Unity's Destroy only takes effect at the end of the frame, so detaching first
                // removes the ghost from its anchor's hierarchy straight away.
                ghost.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(ghost);
            }

            _ghosts.Clear();
        }

        private static bool IsPlacedTile(DungeonTileController tile)
        {
            DungeonBoardController board = GlobalManager.DungeonBoardController;
            // A tile counts as placed only if it is not an external wall and the board grid holds
            // this exact controller at its position, so tiles outside the grid or not stored there
            // are rejected.
            return tile != null && board != null && !tile.IsExternalWall &&
                   board.DungeonGrid.PositionIsValid(tile.Position) && board.DungeonGrid[tile.Position] == tile;
        }

        private static IEnumerable<SproutSpot> FreeSpots(DungeonTileController centerTile)
        {
            // The scan covers the centre tile and its neighbours and skips null entries and
            // external walls. Inactive children are included, so a hidden spot still counts as
            // free when it has a room and no occupant.
            foreach (DungeonTileController tile in DungeonTileHelper.Get3x3TileBlock(centerTile))
            {
                if (tile == null || tile.IsExternalWall)
                {
                    continue;
                }

                foreach (SproutSpot spot in tile.GetComponentsInChildren<SproutSpot>(true))
                {
                    if (spot.Room != null && !spot.IsOccupied)
                    {
                        yield return spot;
                    }
                }
            }
        }
    }
}
