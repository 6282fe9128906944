/*
 * Spawns popup numbers from a GameObject, either in world space at its position or on a UI
 * RectTransform. Both spawn methods pick the prefab the same way: the serialized one, or a board
 * entry chosen by id. Both also record the message in _message, which the respawn methods replay.
 * With _spawnOnStart set, Start localizes _message with _amount and spawns it once.
 */
using DamageNumbersPro;
using Enums;
using Helpers;
using Managers;
using UnityEngine;

namespace Visual.DamageNumbers
{
    public class DamageNumberSpawner : MonoBehaviour
    {
        [SerializeField] public DamageNumber _damageNumberPrefab;
        [SerializeField] public bool _spawnOnStart = false;
        [SerializeField] public string _message;
        [SerializeField] public int _amount;
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            if(_spawnOnStart)
            {
                // Here _message serves as a localization key; SpawnNumber then overwrites it with
                // the localized text, so later respawns replay that text.
                SpawnNumber(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_message, _amount));
            }
        }
    
        public void SetDamageNumberPrefab(DamageNumber damageNumberPrefab)
        {
            _damageNumberPrefab = damageNumberPrefab;
        }

        public DamageNumber RespawnLastMessage()
        {
            // A null message is shown as the literal "NULL", so a respawn before any message still
            // spawns something.
            return SpawnNumber(_message == null ? "NULL" : _message);
        }

        public DamageNumber RespawnLastMessageUI()
        {
            return SpawnNumberUI(_message == null ? "NULL" : _message);
        }

        public DamageNumber SpawnNumber(string message, Transform followTransform = null, DamageNumberSpawnerId spawnerId = DamageNumberSpawnerId.NONE)
        {
            // NONE keeps the inspector prefab; any other id goes through the static board lookup.
            DamageNumber prefab = spawnerId == DamageNumberSpawnerId.NONE ? _damageNumberPrefab : DamageNumberSpawnerBoard.GetSpawner(spawnerId);

            if (prefab == null)
            {
                Debug.LogError("DamageNumber prefab is not assigned in the inspector."); 
                return null;
            }

            // This is recorded only after a prefab was found, so a failed spawn leaves the
            // previous message for respawns.
            _message = message;

            return DamageNumberHelper.SpawnDamageNumberWorld(prefab, gameObject.transform.position,
              message, followTransform, gameObject);
        }

        public DamageNumber SpawnNumberUI(string message, RectTransform rectTransform = null, DamageNumberSpawnerId spawnerId = DamageNumberSpawnerId.NONE)
        {

            DamageNumber prefab = spawnerId == DamageNumberSpawnerId.NONE ? _damageNumberPrefab : DamageNumberSpawnerBoard.GetSpawner(spawnerId);

            if (prefab == null)
            {
                Debug.LogError("DamageNumber prefab is not assigned in the inspector.");
                return null;
            }

            _message = message;

            // Si rectTransform est null avec la ligne suivante je prend le rect trasform du momment qu'il ya un componenet rect transform
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            DamageNumber createdNumber = DamageNumberHelper.SpawnDamageNumberUI(prefab, rectTransform, message);
            Debug.Log($"DamageNumberSpawner {createdNumber}: Spawned UI damage number with message: {message} at {rectTransform}.");
            return createdNumber; 
        }

    }
}
