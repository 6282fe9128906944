using UnityEngine;

namespace Visual.DragMovementController
{
    // Base de tous les controleurs qui donnent du mouvement a une carte
    // qu'on deplace a la main.
    public abstract class DragMovementController : MonoBehaviour
    {
        /// <summary>
        /// Subclasses read this flag each frame to decide whether to animate.
        /// </summary>
        protected bool _isDragMovementActive = false;

        public virtual void SetDragMovementActive(bool enable)
        {
            _isDragMovementActive = enable;
        }
    }
}
