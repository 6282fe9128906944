/*
 * Lifts the grid object at this controller's tile position by _yOffset scaled by a progress value
 * from 0 to 1. A coroutine animates that progress over _raiseTime: Activate moves it toward 1 and
 * Deactivate toward 0. Each animation starts from the current progress, so reversing midway
 * continues from where the object is. When _activateOnEnable is set, enabling and disabling the
 * component drive it.
 */
using Game;
using System.Collections;
using DungeonTiles;
using Managers;
using UnityEngine;

namespace Visual.ActionVisualControllers
{
    public class RaiseEffectVisualController : ActionVisualController
    {
        [SerializeField] private float _raiseTime = 0.3f;
        [SerializeField] private float _yOffset = 0.1f;
        [SerializeField] private bool _activateOnEnable;
        [SerializeField] private DungeonTileController _dungeonTileController;

        private Vector3 _originalPosition;
        private bool _initialized;
        private bool _raised;
        private float _raiseProgress;

        private void OnEnable()
        {
            if (_activateOnEnable)
                Activate(GlobalManager.GameContext);
        }

        private void OnDisable()
        {
            if (_activateOnEnable)
                Deactivate(GlobalManager.GameContext);
        }

        public override void Activate(GameContext gameState)
        {
            if (_raised) return;

            SetupRenderObject();
            _raised = true;
            // Stopping the running animation first keeps a lowering coroutine from fighting the
            // new raise.
            StopAllCoroutines();
            StartCoroutine(LerpRaise(1f));
        }

        public override void Deactivate(GameContext gameState)
        {
            if (!_raised) return;

            _raised = false;
            StopAllCoroutines();
            // Unity cannot start a coroutine on an inactive object, so an inactive object snaps
            // straight to the rest position.
            if (!gameObject.activeInHierarchy)
            {
                _raiseProgress = 0f;
                ApplyPosition();
                return;
            }
            StartCoroutine(LerpRaise(0f));
        }

        protected override void SetupRenderObject()
        {
            // An invalid tile clears _renderObject, which turns ApplyPosition into a no-op.
            if (!GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(_dungeonTileController.Position))
            {
                Debug.LogError($"[RaiseEffectVisualController] Invalid tile position {_dungeonTileController.Position}");
                _renderObject = null;
                return;
            }

            _renderObject = GlobalManager.DungeonBoardController.DungeonGrid[_dungeonTileController.Position].gameObject;

            // The rest position is read only once, so a lookup made while raised does not record
            // the lifted height as rest.
            if (!_initialized)
            {
                _originalPosition = _renderObject.transform.localPosition;
                _initialized = true;
            }
        }

        private IEnumerator LerpRaise(float target)
        {
            var start = _raiseProgress;
            var t = 0f;

            // A fade always lasts the full _raiseTime, whatever distance is left. For example,
            // from 0.4 toward 0 over 0.3 s, a frame at t = 0.15 gives Mathf.Lerp(0.4, 0, 0.5) =
            // 0.2.
            while (t < _raiseTime)
            {
                t += Time.deltaTime;
                _raiseProgress = Mathf.Lerp(start, target, t / _raiseTime);
                ApplyPosition();
                yield return null;
            }

            // Lerp clamps its fraction, and this final write lands exactly on the target even if
            // the last frame overshot time.
            _raiseProgress = target;
            ApplyPosition();
        }

        private void ApplyPosition()
        {
            if (_renderObject == null)
                return;

            // For example, _yOffset 0.1 and progress 0.5 put the object 0.05 above rest.
            _renderObject.transform.localPosition = _originalPosition + new Vector3(0f, _yOffset * _raiseProgress, 0f);
        }
    }
}
