/*
 * Base for effects that ModularEffectController triggers through Activate.
 */
using UnityEngine;

namespace Visual.ModularEffect
{
    public abstract class ModularEffectBase : MonoBehaviour
    {
        public abstract void Activate();
    }
}
