/*
 * Maps each DamageNumberSpawnerId to a popup prefab assigned in the inspector, through a static
 * dictionary filled in Awake. Any code can then fetch a prefab by id via GetSpawner or the named
 * static properties, without a reference to the board. Because the dictionary is static, the board
 * instance that ran Awake last defines it.
 */
using System.Collections.Generic;
using DamageNumbersPro;
using Enums;
using UnityEngine;

namespace Visual.DamageNumbers
{
    public class DamageNumberSpawnerBoard : MonoBehaviour
    {
        [SerializeField] private DamageNumber _healing_3D;
        [SerializeField] private DamageNumber _damage_3D;
        [SerializeField] private DamageNumber _actionPoints_3D;
        [SerializeField] private DamageNumber _cardRejection_3D;
        [Tooltip("The number an encounter answers a refused click with. Meant to be the one the missing key message uses (PopUpNumber_EncounterRefusal_3D), whose combination settings make a repeated message replace the previous one instead of piling up.")]
        [SerializeField] private DamageNumber _encounterRefusal_3D;
        /// <summary>
        /// Static, so lookups need no instance, but it stays null until an Awake has run.
        /// </summary>
        private static Dictionary<DamageNumberSpawnerId, DamageNumber> _spawnerMapping;

        void Awake()
        {
            _spawnerMapping = new Dictionary<DamageNumberSpawnerId, DamageNumber>
            {
                { DamageNumberSpawnerId.HEALING_3D, _healing_3D },
                { DamageNumberSpawnerId.DAMAGE_3D, _damage_3D },
                { DamageNumberSpawnerId.ACTION_POINTS_3D, _actionPoints_3D },
                { DamageNumberSpawnerId.CARD_REJECTION_3D, _cardRejection_3D },
                { DamageNumberSpawnerId.ENCOUNTER_REFUSAL_3D, _encounterRefusal_3D }
            };
        }

        public static DamageNumber Healing3D => GetSpawner(DamageNumberSpawnerId.HEALING_3D);
        public static DamageNumber Damage3D => GetSpawner(DamageNumberSpawnerId.DAMAGE_3D);
        public static DamageNumber ActionPoints3D => GetSpawner(DamageNumberSpawnerId.ACTION_POINTS_3D);
        public static DamageNumber CardRejection3D => GetSpawner(DamageNumberSpawnerId.CARD_REJECTION_3D);
        public static DamageNumber EncounterRefusal3D => GetSpawner(DamageNumberSpawnerId.ENCOUNTER_REFUSAL_3D);

        public static DamageNumber GetSpawner(DamageNumberSpawnerId spawnerId)
        {
            // An id absent from the map and an id mapped to an unassigned field are treated alike:
            // both log an error and fall back to the DAMAGE_3D prefab. Example:
            // ENCOUNTER_REFUSAL_3D with _encounterRefusal_3D left empty returns the damage prefab.
            if (_spawnerMapping.TryGetValue(spawnerId, out var spawner) && spawner != null)
            {
                return spawner;
            }
            else
            {
                Debug.LogError($"Spawner with ID {spawnerId} not found.");
                return _spawnerMapping[DamageNumberSpawnerId.DAMAGE_3D];
            }
        }
    }
}
