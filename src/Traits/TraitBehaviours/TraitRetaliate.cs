/*
 * Raises counterattack damage by a serialized flat amount. Each time it does, it spawns a floating
 * label over the trait target showing the localized trait name.
 */
using System.Collections.Generic;
using Combat;
using Events;
using Game;
using Helpers;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    /// <summary>
    /// On counterattack, adds a flat bonus to the damage dealt back and shows the trait's name
    /// over its holder.
    /// </summary>
    public class TraitRetaliate : TraitBehaviour
    {
        [SerializeField] private int _retaliationDamage = 1;

        public override void ProcessCounterAttackDamage(Damage damage)
        {
            // A zero or negative amount leaves damage untouched and shows no label.
            if (_retaliationDamage <= 0) return;

            damage.Amount += _retaliationDamage;
            SpawnRetaliationMessage();
        }

        public override void CollectDescriptionVariables(List<TraitDescriptionVariable> variables)
        {
            variables.Add(new TraitDescriptionVariable("trait_amount", _retaliationDamage));
        }

        private void SpawnRetaliationMessage()
        {
            GameObject holder = _traitTarget?.GetGameObject();
            // No label without a target GameObject or an authored name; the name itself is the
            // localization key.
            if (holder == null || string.IsNullOrEmpty(TraitBehaviourName)) return;

            DamageNumberHelper.SpawnDamageNumber(
                holder,
                Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(TraitBehaviourName),
                holder.transform,
                default(Color));
        }
    }
}
