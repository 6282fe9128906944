/*
 * Base for strategies whose Refresh computes an integer position for a target, read back through X
 * and Y.
 */
using UnityEngine;

namespace UI.Positioning
{
    public abstract class UIPositioning : MonoBehaviour
    {
        protected UIPositioning()
        {
        }

        public int X { get; protected set; }

        public int Y { get; protected set; }

        public abstract void Refresh(Transform targetTransform);
    }
}
