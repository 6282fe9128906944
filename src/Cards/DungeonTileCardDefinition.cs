/*
 * Card definition of type DUNGEON_TILE that holds the tile prefab the dungeon tile card spawns.
 */
using UnityEngine;

namespace Cards
{
    public class DungeonTileCardDefinition : CardDefinition
    {
        [SerializeField] private GameObject _dungeonTilePrefab;

        public override Enums.CardTypeEnum CardType => Enums.CardTypeEnum.DUNGEON_TILE;
        public GameObject DungeonTilePrefab => _dungeonTilePrefab;
    }
}
