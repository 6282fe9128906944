/*
 * Moves the parent down at a fixed speed for a fixed time using a DOTween move on world Y, so the
 * distance travelled is speed times duration.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventActionSink : GameEventAction
    {
        [SerializeField] private float _speed;
        [SerializeField] private float _duration;
        [SerializeField] private Ease _ease = Ease.Linear;

        public override void Execute(GameObject parentGameObject)
        {
            if (parentGameObject == null)
            {
                Debug.LogWarning("Cannot execute sink action: parent game object is null.");
                return;
            }

            if (_speed <= 0f || _duration <= 0f)
            {
                Debug.LogWarning("Cannot execute sink action: speed and duration must be greater than zero.");
                return;
            }

            // Example: speed 2 and duration 1.5 sink the object 3 units below its current world Y.
            float targetY = parentGameObject.transform.position.y - (_speed * _duration);

            parentGameObject.transform.DOMoveY(targetY, _duration)
                .SetEase(_ease);
        }
    }
}
