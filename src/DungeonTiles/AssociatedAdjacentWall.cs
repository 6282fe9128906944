/*
 * Holds a reference to one adjacent wall object and copies it into a serialized field, so a value
 * set at runtime also shows in the Inspector.
 */
using Encounters;
using UnityEngine;

namespace DungeonTiles
{
    public class AssociatedAdjacentWall : MonoBehaviour
    {
        [SerializeField] GameObject AdjacentWallInspector;
        private GameObject _adjacentWall;
        public GameObject AdjacentWall { get => _adjacentWall; }

        public void SetAdjacentWall(GameObject adjacentWall)
        {
            _adjacentWall = adjacentWall;
            AdjacentWallInspector = adjacentWall;
        }
    }
}
