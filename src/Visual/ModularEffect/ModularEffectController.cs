/*
 * Runs Activate on each ModularEffectBase found, at call time, on this object or its active
 * children.
 */
using UnityEngine;

namespace Visual.ModularEffect
{
    public class ModularEffectController : MonoBehaviour
    {
        public void ActivateEffect()
        {
            foreach (ModularEffectBase effect in GetComponentsInChildren<ModularEffectBase>())
            {
                effect.Activate();
            }
        }
    }
}
