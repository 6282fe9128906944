/*
 * Empty marker component; GameObjectiveExploreTile looks for tiles carrying it.
 */
using UnityEngine;

namespace Game.Objective
{
    public class GameObjective_TileToBeExplored : MonoBehaviour
    {
    }
}
