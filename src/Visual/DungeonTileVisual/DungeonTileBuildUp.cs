/*
 * On Start, passes this tile's controller to ChangeTileset on the global dungeon tile builder.
 */
using UnityEngine;
using DungeonTiles;
using HighlightPlus;
using Helpers;
using Managers;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileBuildUp : MonoBehaviour
    {
        [SerializeField]
        private DungeonTileController _dungeonTileController;

        private void Start()
        {
            GlobalManager.DungeonTileBuilder.ChangeTileset(_dungeonTileController);
        }
    }
}
