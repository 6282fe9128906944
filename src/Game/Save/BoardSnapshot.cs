using Enums;
using Loot;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Save
{
    /// <summary>
    /// Grid dimensions are saved so the restored board can be sized before tiles are placed into
    /// it.
    /// </summary>
    [Serializable]
    public class BoardSnapshot
    {
        public int GridSizeX;
        public int GridSizeY;
        public bool ExitPathCheckRetired;
        public List<TileSnapshot> Tiles = new List<TileSnapshot>();
        public List<GridWallSnapshot> GridWalls = new List<GridWallSnapshot>();
    }

    [Serializable]
    public class TileSnapshot
    {
        public string PrefabKey;
        /// <summary>
        /// Hash of the prefab's structure at capture time, which lets restore notice a prefab that
        /// changed since the save.
        /// </summary>
        public int StructureHash;
        public int X;
        public int Y;
        public TileRotationEnum Rotation;
        public TileConnectionsEnum ConnectionMask;
        public TileConnectionsEnum DoorClosedConnections;
        public bool Explored;
        public List<RoomSnapshot> Rooms = new List<RoomSnapshot>();
        public List<PreSpawnedDoorSnapshot> PreSpawnedDoors = new List<PreSpawnedDoorSnapshot>();

        // Instance-local names of MetaBlockingWall controllers already destroyed.
        public List<string> BrokenInternalWalls = new List<string>();
    }

    [Serializable]
    public class PreSpawnedDoorSnapshot
    {
        public TileConnectionsEnum RelativeConnectionSide;
        /// <summary>
        /// -1 means the door belongs to no specific room of the tile.
        /// </summary>
        public int RoomIndex = -1;
        public EncounterSnapshot Encounter = new EncounterSnapshot();
    }

    [Serializable]
    public class GridWallSnapshot
    {
        public int X;
        public int Y;
        public TileRotationEnum Rotation;
    }

    [Serializable]
    public class RoomSnapshot
    {
        public int RoomIndex;
        public TileConnectionsEnum OpenConnections;
        public TileConnectionsEnum ClosedConnections;
        public TileConnectionsEnum ConnectionMask;
        public bool Explored;
        public bool Reachable;
        public List<EncounterSnapshot> Encounters = new List<EncounterSnapshot>();
    }

    [Serializable]
    public class EncounterSnapshot
    {
        public string SpawnerPath;
        /// <summary>
        /// Separates a stored empty path, meaning the tile root itself, from no path at all.
        /// </summary>
        public bool HasSpawnerPath;
        public int SpawnerIndex;
        public string EncounterControllerKey;
        public string EntityKey;
        public int Amount;

        // Start-of-turn triggers already resolved. Monster entities are
        // stateless per turn but trap markers and his charges are not, so
        // this must ride the snapshot.
        public int TriggerCount;

        // HeroInstance: the Yaru orb refuses to burn an already-consumed
        // orb, which would otherwise replay its hero-wide 10% ATC Damage
        // buff on the second place.
        public bool Terminated;

        // Monsters: true once the card's corridor was built. Absence then
        // means killed, not not-yet-dealt.
        public bool Deployed;

        /// <summary>
        /// -1 means "not captured"; restore then keeps the entity's authored value instead of
        /// setting zero.
        /// </summary>
        public int HpCurrent = -1;
        public int ArmorCurrent = -1;
        public int EntityLevel;
        public float OffsetX;
        public float OffsetZ;
        public Quaternion LocalRotation = Quaternion.identity;
        public Vector3 LocalPosition;
        /// <summary>
        /// LocalRotation and LocalPosition are used only when this is true; otherwise the defaults
        /// would snap the entity to the origin.
        /// </summary>
        public bool HasPose;
        public bool BlocksPassage;
        public bool BlocksInternalConnections;
        public bool BlocksExploration;

        // Traps in the Plant Pot only. Stashed, never disabled: blocksExploration
        // is an EnumFlags bit set. False captures the real bits rather than
        // claiming true with no stash.
        public bool StashedBlocksExploration;
        public bool StashedBlocksPassage;

        // Corpse chests. Set after a chest served its first peek, so a
        // reopened chest cannot mint a second helper that replays each
        // material item's on-pickup buffs. Adding these to
        // EncounterSnapshot rather than a chest-only type is what lets this
        // reach the v4 migration shim: it widens every pre-v5 file too.
        public bool HasTransferredLoot;
        public bool HasLootTableOverride;
        public string LootTableOverrideKey;

        // Mushroom Growth sprouts only. Without these a resumed run hands
        // back a sprout frozen at the planting stage while its TaskHandler
        // is Terminated, which is the sapling chest's exploit in reverse.
        public bool HasSprout;
        public CardId SproutCardId;
        public List<BuffSnapshot> Buffs = new List<BuffSnapshot>();
        public int SproutPlantedTurn;
        public int SproutMaxStage;

        // -1 means no refund has run on this sprout. A card payload never
        // holds the sentinel: Mushroom Growth refuses to plant at stage 3,
        // so no planted sprout can have already spent its last stage.
        public int SproutSpentStage = -1;
        public List<LootLeafEntry> TransferredLoot = new List<LootLeafEntry>();
    }

    [Serializable]
    public class LootLeafEntry
    {
        public LootLeafKind Kind;
        public ItemId ItemId;
        public ResourceTypeEnum ResourceType;

        // Absolute counts and per-level counts, matching LootTableDefinition:
        // an absolute min beside a per-level max clamps the whole range, so
        // they are resolved together by the shared drop roller.
        public int MinQuantity;
        public int MaxQuantity;
        public float MinQuantityPerLevel;
        public float MaxQuantityPerLevel;
    }
}
