/*
 * Lifts the target (the set object, else the parent) by the authored height spread evenly over the
 * sprung duration, then on exit leaves it active or disables it.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventSprung : GameEventState
    {
        [SerializeField] protected GameObject _sprungObject;
        [SerializeField] protected float _sprungHeigth;
        [SerializeField] protected float _sprungDuration;
        [SerializeField] protected bool _disableOnExit;

        float endTime;
        protected override void OnEnterLogic()
        {
            endTime = Time.time + _sprungDuration;
        }

        protected override void OnExitLogic()
        {
            GetSprungObject().SetActive(!_disableOnExit);
        }

        protected override GameEventState OnTickLogic()
        {
            // Each tick adds height times frame time over duration, e.g. height 2, duration 0.5
            // and a 0.02 s step move it 0.08 units.
            if (Time.time < endTime)
            { GetSprungObject().transform.position += new Vector3(0, _sprungHeigth, 0) * Time.deltaTime / _sprungDuration; }

            return this;
        }

        protected GameObject GetSprungObject()
        {
            return _sprungObject != null ? _sprungObject : _parentGameObject;
        }
    }
}
