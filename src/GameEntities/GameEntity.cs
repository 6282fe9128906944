/*
 * Base component that holds a dungeon entity's inspector-set identity, text, icons, tooltip flag,
 * trigger rules and level, and exposes them through read-only properties. Only the renderer object
 * can be replaced at runtime, and subclasses may override how the level is found.
 */
using DamageNumbersPro;
using Enums;
using UnityEngine;

namespace GameEntities
{
    public class GameEntity : MonoBehaviour
    {
        [SerializeField] protected GameEntityId _ID;
        [SerializeField] protected string _name;
        [SerializeField] protected string _description;

        [SerializeField] protected GameObject _rendererObject;
        [SerializeField] protected GameObject _cardIconPrefab;
        [SerializeField] protected Texture2D _cardIconIllustration;
        [SerializeField] protected Sprite _inventoryIconIllustration;

        [Tooltip("Show this entity's tooltip when the pointer rests on it in the dungeon.")]
        [SerializeField]
        protected bool _showTooltip = true;

        [SerializeField] protected int _triggerCount = 1;
        [SerializeField] protected bool _infiniteTriggers;

        [SerializeField] protected int _level = 1;

        public GameEntityId ID => _ID;
        public string Name => _name;
        public string Description => _description;

        public GameObject RendererObject => _rendererObject;
        public GameObject CardIconPrefab => _cardIconPrefab;

        public Texture2D CardIconIllustration => _cardIconIllustration;
        public Sprite InventoryIconIllustration => _inventoryIconIllustration;
        public bool ShowTooltip => _showTooltip;

        /// <summary>
        /// With infinite triggers on, this reports int.MaxValue so any count comparison never runs
        /// out. Otherwise it reports the authored count, which is 1 by default.
        /// </summary>
        public int TriggerCount => _infiniteTriggers ? int.MaxValue : _triggerCount;
        public bool InfiniteTriggers => _infiniteTriggers;

        public void SetRenderObject(GameObject rendererObject)
        {
            _rendererObject = rendererObject;
        }

        /// <summary>
        /// Virtual so subclasses can compute the level. The base version returns the authored
        /// field, which is 1 by default.
        /// </summary>
        public virtual int GetLevel()
        {
            return _level;
        }
    }
}
