/*
 * Swings the right door by the angle and the left door by its negative around Y, so they open in
 * opposite directions, each in its own DOTween sequence. With vanish set, each sequence then
 * pauses and shrinks the parent to zero.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventStateOpenDoor : GameEventState
    {
        [SerializeField] protected float _rotationTime;
        [SerializeField] protected float _rotationAngle;
        [SerializeField] protected Ease _rotationEase;
        [SerializeField] protected float _pauseDuration;
        [SerializeField] protected float _fadeOutDuration;
        [SerializeField] protected bool _vanish = true;

        protected override void OnEnterLogic()
        {
            // GetComponentInChildren also checks the parent itself and returns the first match
            // found.
            var doorObject = _parentGameObject.GetComponentInChildren<RightDoorMarker>()?.gameObject;
            var doorOpenerObject = _parentGameObject.GetComponentInChildren<LeftDoorMarker>()?.gameObject;

            // One marker is enough: a missing door is skipped and only the found one rotates.
            if (doorObject == null && doorOpenerObject == null)
            {
                Debug.LogWarning("Door objects not found for door opening: RightDoorMarker and LeftDoorMarker");
                return;
            }

            if (doorObject != null)
            {
                RotateObject(doorObject, _rotationAngle);
            }

            if (doorOpenerObject != null)
            {
                RotateObject(doorOpenerObject, -1 * _rotationAngle);
            }
        }

        protected void RotateObject(GameObject doorObject, float angle)
        {

            Sequence mySequence = DOTween.Sequence();

            mySequence.Append(doorObject.transform
                            .DOLocalRotate(new Vector3(0, angle, 0), _rotationTime)
                            .SetEase(_rotationEase));

            // When both doors exist, both sequences run this shrink on the same parent with
            // identical timing.
            if (_vanish)
            {
                mySequence.AppendInterval(_pauseDuration);
                mySequence.Append(_parentGameObject.transform.DOScale(new Vector3(0, 0, 0), _fadeOutDuration));
            }
        }

        protected override void OnExitLogic()
        {
        }
    }
}
