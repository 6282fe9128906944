/*
 * Effect that deactivates its GameObject as soon as it is activated.
 */
using UnityEngine;

namespace Visual.ModularEffect
{
    public class ModularEffectDisable : ModularEffectBase
    {
        public override void Activate()
        {
            gameObject.SetActive(false);
        }
    }
}
