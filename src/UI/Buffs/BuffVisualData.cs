using DamageNumbersPro;
using UnityEngine;

namespace UI.Buffs
{
    /// <summary>
    /// Holds the visual presentation data for a buff: the HUD widget
    /// prefab, the illustration sprite, and the floating damage number prefab.
    /// Lives alongside the buff's behaviour on the same GameObject.
    /// </summary>
    public class BuffVisualData : MonoBehaviour
    {
        [SerializeField]
        private GameObject _buffWidgetPrefab;
        [SerializeField]
        private Sprite _buffIllustrationSprite;
        [SerializeField]
        private DamageNumber _damageNumberPrefab;
        [SerializeField]
        private GameObject _targetEffectPrefab;
        [SerializeField]
        private string _name;
        [SerializeField]
        private string _description;
        /// <summary>
        /// The player's buffs are shown by the HUD panel instead, whatever this flag holds.
        /// </summary>
        [Tooltip("Show this buff as a bubble above the encounter carrying it. Off by default. "
            + "The player's buffs never show a bubble - they have the HUD buff panel.")]
        [SerializeField]
        private bool _showBubble;

        public GameObject BuffWidgetPrefab => _buffWidgetPrefab;
        public Sprite BuffIllustrationSprite => _buffIllustrationSprite;
        public DamageNumber DamageNumberPrefab => _damageNumberPrefab;
        public GameObject TargetEffectPrefab => _targetEffectPrefab;
        public string Name => _name;
        public string Description => _description;
        public bool ShowBubble => _showBubble;
    }
}
