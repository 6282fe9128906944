using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Marks a room as a starting room of the dungeon. It sits on the same object as the
    /// DungeonTileRoom it marks; the board looks it up once every tile of a build is placed.
    /// </summary>
    public class DungeonStartRoom : MonoBehaviour
    {
    }
}
