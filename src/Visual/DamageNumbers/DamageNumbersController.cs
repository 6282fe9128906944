/*
 * Turns each DamageDealt event with a positive amount into a popup. When the player is hit it is a
 * UI number on the player HP widget; otherwise it is a world number above the target unit that
 * follows its transform. The text is the negated amount followed by the translated current-HP
 * label.
 */
using DamageNumbersPro;
using Events;
using Helpers;
using Stats;
using UnityEngine;

namespace Visual.DamageNumbers
{
    public class DamageNumbersController : MonoBehaviour
    {
        [SerializeField] public DamageNumber _damageNumberPrefab_3D;
        [SerializeField] public DamageNumber _damageNumberPrefab_UI;
        [SerializeField] private float _verticalOffset = 0.0f; // Le petit texte apparait d'un peut plus haut du modele pour qu'on soit au dessus du modele ? si valeur différente de 0
        [SerializeField] private RectTransform _playerHpWidget;

        string _hpLabel;

        void Start()
        {
            // Unsubscribed in OnDestroy.
            GameEventDispatcher.OnDamageDealt += OnDamageDealt;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnDamageDealt -= OnDamageDealt;
        }

        void OnDamageDealt(DamageDealtEvent eventData)
        {
            if (eventData.Damage.Amount <= 0) return;
            // The label is translated on first use and cached with a leading space, so 5 damage
            // reads "-5" then a space and the label.
            if (_hpLabel == null) _hpLabel = " " + GlobalLabels.GetTranslatedLabel(StatID.HP_CURRENT);

            DamageNumber prefab;
            if (eventData.TargetIsPlayer)
            {
                // I spawn Ui DamageNumber at the player widget
                prefab = _damageNumberPrefab_UI;
                DamageNumberHelper.SpawnDamageNumberUI(prefab, _playerHpWidget, (-eventData.Damage.Amount).ToString() + _hpLabel);
            }
            else
            {
                prefab = _damageNumberPrefab_3D;
                // _verticalOffset raises only the spawn point, along world Y.
                DamageNumberHelper.SpawnDamageNumberWorld(prefab, eventData.TargetUnit.transform.position + new Vector3(0, _verticalOffset, 0),
                    ((-eventData.Damage.Amount).ToString() + _hpLabel), eventData.TargetUnit.transform);
            }
        }
    }
}
