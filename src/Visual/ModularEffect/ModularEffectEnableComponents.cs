/*
 * Effect that switches the listed Behaviours on or off when activated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Visual.ModularEffect
{
    public class ModularEffectEnableComponents : ModularEffectBase
    {
        [SerializeField] private List<Behaviour> _componentsToEnable = new List<Behaviour>();
        [SerializeField] private List<Behaviour> _componentsToDisable = new List<Behaviour>();

        public override void Activate()
        {
            _componentsToEnable.ForEach(component => component.enabled = true);
            // The disable list runs second, so a component in both lists ends up disabled.
            _componentsToDisable.ForEach(component => component.enabled = false);
        }
    }
}
