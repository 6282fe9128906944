/*
 * A card that, once set up from its definition, spawns its dungeon tile on the shared dungeon
 * board and shows that tile's encounters and pre-spawned doors as icons on its illustration.
 * SetupByDefinition runs the base setup, spawns the tile through
 * GlobalManager.DungeonBoardController, places the icons from the new tile controller, and then
 * stores the definition's prefab. Restoring from a save snapshot clears the icons, replaces the
 * tile's live encounters and doors with the snapshot's, and rebuilds the icons so the card matches
 * the restored tile.
 */
using System.Linq;
using Game.Save;
using DungeonTiles;
using Encounters;
using GameEntities;
using Helpers;
using Managers;
using Player;
using UnityEngine;
using Visual.Cards;

namespace Cards
{
    public class DungeonTileCard : Card
    {
        /// <summary>
        /// Overwritten by SetupByDefinition with the definition's prefab, after the tile is already
        /// spawned.
        /// </summary>
        [SerializeField] private GameObject _dungeonTilePrefab;
        /// <summary>
        /// Multiplied by the board parent's x scale to give the divisor for encounter offsets; at 1
        /// the parent scale alone divides them.
        /// </summary>
        [SerializeField] private float _iconOffsetScale = 1;
        /// <summary>
        /// Uniform local scale applied to each encounter icon.
        /// </summary>
        [SerializeField] private float _iconLocalScale = 0.9f;
        /// <summary>
        /// Same role as the encounter offset scale, but used only for door icons.
        /// </summary>
        [SerializeField] private float _iconDoorOffsetScale = 1;
        [SerializeField] private float _iconDoorLocalScale = 0.9f;
        /// <summary>
        /// Set by InstantiateDungeonTile; it stays null when the definition has no prefab, and a
        /// restore then does nothing.
        /// </summary>
        private DungeonTileController _dungeonTileController;

        public GameObject DungeonTilerPrefab => _dungeonTilePrefab;
        public DungeonTileController DungeonTileController => _dungeonTileController;

        /// <summary>
        /// Tile cards carry no play condition.
        /// </summary>
        public override bool CanBePlayed()
        {
            return true;
        }

        public override void SetupByDefinition(CardDefinition definition)
        {
            base.SetupByDefinition(definition);

            var dungeonTileCardDefinition = definition as DungeonTileCardDefinition;
            // Must run before AddEncounterIcons, which reads the controller this call assigns.
            InstantiateDungeonTile(dungeonTileCardDefinition);
            AddEncounterIcons();
            _dungeonTilePrefab = dungeonTileCardDefinition.DungeonTilePrefab;
        }

        // Rebuilds the tile's live encounters from a snapshot so the icons match it.
        public void RestoreEncountersFromSnapshot(TileSnapshot snapshot)
        {
            if (_dungeonTileController == null || snapshot == null) return;

            // Icons go first so stale ones never sit beside the rebuilt set, and live encounters
            // are discarded before the snapshot's are spawned.
            ClearEncounterIcons();
            _dungeonTileController.DiscardLiveEncounters();
            _dungeonTileController.SpawnEncountersFromSnapshot(snapshot);

            _dungeonTileController.SpawnDoorsFromSnapshot(snapshot);
            // Snapshot state is reapplied only after doors exist, and the icons are rebuilt last
            // so they read the restored encounters.
            _dungeonTileController.ReapplyEncounterSnapshots();
            AddEncounterIcons();
        }

        // Only the encounter icons are destroyed.
        private void ClearEncounterIcons()
        {
            // Walks the children from last to first; any child without a
            // CardEncounterIconController stays.
            for (var i = _IllustrationObject.transform.childCount - 1; i >= 0; i--)
            {
                var child = _IllustrationObject.transform.GetChild(i);
                if (child.GetComponent<CardEncounterIconController>() != null)
                {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        private void InstantiateDungeonTile(DungeonTileCardDefinition dungeonTileCardDefinition)
        {
            if (dungeonTileCardDefinition.DungeonTilePrefab == null)
            {
                // Logs and returns, leaving the tile controller unset.
                Debug.LogError($"DungeonTileCard {gameObject.name} : DungeonTilePrefab is null in definition {dungeonTileCardDefinition.Title}");
                return;
            }

            var dungeonBoardController = GlobalManager.DungeonBoardController;
            _dungeonTileController = dungeonBoardController.SpawnDungeonTile(dungeonTileCardDefinition.DungeonTilePrefab);

            var dungeonTileTransform = _dungeonTileController.transform;
            // The tile is placed at a fixed local position that is offset only on y.
            dungeonTileTransform.localPosition = new Vector3(0, -15f, 0);
        }

        private void AddEncounterIcons()
        {
            // Example: with a parent x scale of 2 and an offset scale of 1, an encounter offset of
            // (3, 4) puts the icon at local (1.5, 0, 2); the offset's x maps to the icon's x and
            // its y maps to the icon's z.
            var dungeonTileTransform = GlobalManager.DungeonBoardController.transform.parent;
            var scale = dungeonTileTransform.localScale.x;
            var scaleFactor = scale * _iconOffsetScale;
            var scaleFactorDoor = scale * _iconDoorOffsetScale;
            var encounterControllers = _dungeonTileController.GetEncounterControllers();
            foreach (var encounterController in encounterControllers)
            {
                // The icon prefab comes from the first GameEntity component on the encounter's
                // entity.
                var cardEncounterIconPrefab = encounterController.EncounterGameEntity.GetComponents<GameEntity>().First().CardIconPrefab;
                var cardEncounterIcon = Object.Instantiate(cardEncounterIconPrefab, _IllustrationObject.transform);
                var cardEncounterIconController = cardEncounterIcon.GetComponent<CardEncounterIconController>();
                cardEncounterIconController.SetupByEncounterController(encounterController);
                var position = new Vector3(encounterController.EncounterOffset.x / scaleFactor, 0, encounterController.EncounterOffset.y / scaleFactor);
                cardEncounterIcon.transform.SetLocalPositionAndRotation(position, Quaternion.identity);
                cardEncounterIcon.transform.localScale = Vector3.one * _iconLocalScale;
                // Icons take the illustration's layer so they render along with it.
                cardEncounterIcon.SetLayerRecursively(_IllustrationObject.layer);
            }

            // Doors are placed like encounters but use their own scale factors, and each door icon
            // takes the door entity's world rotation as its local rotation.
            foreach (var doorController in _dungeonTileController.GetPreSpawnedDoors())
            {
                var doorIconPrefab = doorController.EncounterGameEntity.GetComponents<GameEntity>().First().CardIconPrefab;
                var doorIcon = Object.Instantiate(doorIconPrefab, _IllustrationObject.transform);
                var doorIconController = doorIcon.GetComponent<CardEncounterIconController>();
                doorIconController.SetupByEncounterController(doorController);
                var position = new Vector3(doorController.EncounterOffset.x / scaleFactorDoor, 0, doorController.EncounterOffset.y / scaleFactorDoor);
                doorIcon.transform.SetLocalPositionAndRotation(position, doorController.EncounterGameEntity.transform.rotation);
                doorIcon.transform.localScale = Vector3.one * _iconDoorLocalScale;
                doorIcon.SetLayerRecursively(_IllustrationObject.layer);
            }
        }
    }
}
