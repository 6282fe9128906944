/*
 * Effect that destroys its own GameObject, children included, _delayBeforeDestroy seconds after
 * activation.
 */
using UnityEngine;

namespace Visual.ModularEffect
{
    public class ModularEffectDestroy : ModularEffectBase
    {
        [SerializeField] private float _delayBeforeDestroy = 1f;

        public override void Activate()
        {
            Destroy(gameObject, _delayBeforeDestroy);
        }
    }
}
