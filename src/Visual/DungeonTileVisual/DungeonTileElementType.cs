/*
 * Tags a prefab with the tile element type the tileset indexes it under.
 */
using Enums;
using UnityEngine;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileElementType : MonoBehaviour
    {
        public TileElementEnum Type => _type;

        [SerializeField] private TileElementEnum _type;
    }
}
