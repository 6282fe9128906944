/*
 * Positioning that ignores the target and always reports the inspector-set X and Y.
 */
using UnityEngine;

namespace UI.Positioning
{
    public class UIFixedPositioning : UIPositioning
    {
        [SerializeField]
        private int _x;

        [SerializeField]
        private int _y;

        public override void Refresh(Transform targetTransform)
        {
            X = _x;
            Y = _y;
        }
    }
}
