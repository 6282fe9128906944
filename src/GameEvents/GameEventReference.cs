/*
 * Holds the event prefabs an object spawns when triggered, failed or defeated.
 */
using UnityEngine;

namespace GameEvents
{
    public class GameEventReference : MonoBehaviour
    {
        [SerializeField] GameObject _gameEventPrefabOnEnter;
        [SerializeField] GameObject _gameEventPrefabOnFail;
        [SerializeField] GameObject _gameEventPrefabOnDefeat;

        /// <summary>
        /// The trigger accessor exposes the field serialized as the on-enter prefab.
        /// </summary>
        public GameObject GameEventPrefabOnTrigger => _gameEventPrefabOnEnter;
        public GameObject GameEventPrefabOnFail => _gameEventPrefabOnFail;
        public GameObject GameEventPrefabOnDefeat => _gameEventPrefabOnDefeat;
    }
}
