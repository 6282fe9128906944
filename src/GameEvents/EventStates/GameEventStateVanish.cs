/*
 * Event state that, on entry, waits for the pause duration and then shrinks the parent object to
 * zero scale over the fade duration. Exiting the state does nothing.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventStateVanish : GameEventState
    {
        [SerializeField] protected float _pauseDuration;

        [SerializeField] protected float _fadeOutDuration = 0.2f;

        protected override void OnEnterLogic()
        {
            var sequence = DOTween.Sequence();

            sequence.AppendInterval(_pauseDuration);
            sequence.Append(_parentGameObject.transform.DOScale(new Vector3(0, 0, 0), _fadeOutDuration));
        }

        protected override void OnExitLogic()
        {
        }
    }
}
