/*
 * Holds a read-only pair of prefab references, an encounter controller and a game entity, set in
 * the inspector; no logic here reads or uses them.
 */
using UnityEngine;

namespace Encounters
{
    public class SuccessiveEncounter : MonoBehaviour
    {
        // ***************
        // === Variables ===
        // ***************

        [SerializeField] private GameObject _encounterControllerPrefab;
        [SerializeField] private GameObject _gameEntityPrefab;

        // ***************
        // === Properties ===
        // ***************

        public GameObject EncounterControllerPrefab => _encounterControllerPrefab;
        public GameObject GameEntityPrefab => _gameEntityPrefab;
    }
}
