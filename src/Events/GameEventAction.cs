using UnityEngine;

namespace Events
{
    // Base class for an authored VFX/feedback effect. Activate() is the common trigger entry; each
    // action subclasses it to do its work.
    public abstract class GameEventAction : MonoBehaviour
    {
        public abstract void ActivateLogic();

        /// <summary>
        /// Single entry point so callers need not know which subclass they trigger.
        /// </summary>
        public void Activate()
        {
            ActivateLogic();
        }
    }
}
