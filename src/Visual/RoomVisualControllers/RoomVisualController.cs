/*
 * Base for room visual toggles. A render object is handed in through SetRenderObject, and
 * subclasses switch their effect with Activate and Deactivate.
 */
using UnityEngine;

namespace Visual.RoomVisualControllers
{
    public abstract class RoomVisualController : MonoBehaviour
    {
        protected GameObject _renderObject;

        public void SetRenderObject(GameObject renderObject)
        {
            _renderObject = renderObject;
        }

        public abstract void Activate();
        public abstract void Deactivate();
    }
}
