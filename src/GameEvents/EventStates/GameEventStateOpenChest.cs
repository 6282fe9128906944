/*
 * Swings the child marked as the chest cover open around X, waits, then shrinks the whole parent
 * to zero, all in one DOTween sequence started on entry.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventStateOpenChest : GameEventState
    {
        [SerializeField] protected float _rotationTime;
        [SerializeField] protected float _rotationAngle;
        [SerializeField] protected Ease _rotationEase;
        [SerializeField] protected float _pauseDuration;
        [SerializeField] protected float _fadeOutDuration;

        float endTime;

        protected override void OnEnterLogic()
        {
            Sequence mySequence = DOTween.Sequence();

            var chestCover = _parentGameObject.GetComponentInChildren<ChestCoverMarker>()?.gameObject;

            float chestCoverRotationPause = _pauseDuration;
            // Without a cover the rotation time is added to the pause, so the shrink starts at the
            // same moment: rotation 0.5 s plus pause 0.3 s gives 0.8 s either way.
            if (chestCover != null)
            {
                mySequence.Append(chestCover.transform.DOLocalRotate(new Vector3(_rotationAngle, 0, 0), _rotationTime).SetEase(_rotationEase));
            }
            else
            { chestCoverRotationPause += _rotationTime; }

            mySequence.AppendInterval(chestCoverRotationPause);
            mySequence.Append(_parentGameObject.transform.DOScale(new Vector3(0, 0, 0), _fadeOutDuration));
        }

        protected override void OnExitLogic()
        {
        }
    }
}
