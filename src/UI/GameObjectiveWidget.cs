/*
 * One objective row in the HUD. On each physics tick it refreshes the description. While the done
 * mark is hidden, it also turns that mark on once the objective counts as done, and success
 * conditions are judged by the objective system. Hovering toggles the objective's board feedback
 * and an optional behaviour. A left click pans the board to one of the objective's targets and
 * places a single focus arrow over it. The first click starts from the target nearest the view
 * centre, and later clicks step through the targets in board reading order after the last one
 * focused. The hover handlers use the objective without a null check, so SetupByGameObjective has
 * to run first.
 */
using Dungeon;
using Game.Objective;
using Managers;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class GameObjectiveWidget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private TMP_Text _textLabel;
        [SerializeField] private Image _image;
        [SerializeField] private Behaviour _enableOnHover;

        [Tooltip("The arrow shown over the target a click focuses. One instance, created beside the rows on first use.")]
        [SerializeField] private ObjectiveFocusMarker _focusMarkerPrefab;

        private readonly List<Transform> _focusTargets = new();

        private GameObjective _gameObjective;
        /// <summary>
        /// Chooses between the objective system's secured check and the objective's own Achived in
        /// IsDone.
        /// </summary>
        private bool _successCondition;

        /// <summary>
        /// Remembered between clicks so the next click continues after it. If it drops out of the
        /// list, IndexOf gives -1 and the cycle restarts from the target nearest the view centre.
        /// </summary>
        private Transform _lastFocusTarget;

        private void FixedUpdate()
        {
            if (_gameObjective == null)
            {
                return;
            }

            // Once the mark is on, it is no longer re-evaluated, so it stays shown even if the
            // done state later changes.
            if (!_image.isActiveAndEnabled)
            {
                _image.enabled = IsDone();
            }

            _textLabel.text = _gameObjective.GetDescriptionText();
        }

        private bool IsDone()
        {
            return _successCondition
                ? GlobalManager.GameObjectiveSystem.IsSuccessConditionSecured(_gameObjective)
                : _gameObjective.Achived();
        }

        public void SetupByGameObjective(GameObjective gameObjective, bool successCondition = false)
        {
            _gameObjective = gameObjective;
            _successCondition = successCondition;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _gameObjective.ActivateFeedback();
            if (_enableOnHover != null)
            {
                _enableOnHover.enabled = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _gameObjective.DeactivateFeedback();
            if (_enableOnHover != null)
            {
                _enableOnHover.enabled = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || _gameObjective == null)
            {
                return;
            }

            // A tooltip parks above the row while its clues stay pinned, and would cover the target the camera pans to.
            if (TryGetComponent(out UI.Tooltip.TooltipTrigger tooltip))
            {
                tooltip.DismissUntilExit();
            }

            DungeonBoardMovement boardMovement = GlobalManager.DungeonBoardMovement;
            if (boardMovement == null || !boardMovement.MovementAllowed())
            {
                // No pan happens, so the arrow is not shown either.
                return;
            }

            _focusTargets.Clear();
            _gameObjective.CollectFocusTargets(_focusTargets);

            // Cleared chests leave the list when they're disabled on the board.
            _focusTargets.RemoveAll(t => t == null || !t.gameObject.activeInHierarchy);
            if (_focusTargets.Count == 0)
            {
                return;
            }

            // Sorting before indexing keeps the cycle order stable even when the objective reports
            // its targets in a different order.
            SortInBoardReadingOrder(_focusTargets, boardMovement.transform);

            // Example: with 3 targets and the last focused one at index 2, the start is (2 + 1) %
            // 3 = 0, which wraps to the first target.
            int lastIndex = _lastFocusTarget != null ? _focusTargets.IndexOf(_lastFocusTarget) : -1;
            int startIndex = lastIndex >= 0
                ? (lastIndex + 1) % _focusTargets.Count
                : NearestToViewCentre(_focusTargets, boardMovement);

            // A target already at the centre refuses the pan, so such clicks move on to the next.
            for (int i = 0; i < _focusTargets.Count; i++)
            {
                Transform target = _focusTargets[(startIndex + i) % _focusTargets.Count];

                // A single target goes through even when already centred, so a finished one can still be confirmed.
                if (!boardMovement.FocusOn(target) && lastIndex < 0 && _focusTargets.Count > 1)
                {
                    continue;
                }

                _lastFocusTarget = target;
                // The arrow is placed under this row's parent, so it sits beside the rows rather
                // than inside one.
                ObjectiveFocusMarker.Show(_focusMarkerPrefab, transform.parent as RectTransform, target);
                return;
            }
        }

        /// <summary>
        /// Orders targets in the board's local space with higher z first, and breaks near-equal z
        /// by lower x first. Example: (x2, z5), (x1, z5), (x0, z3) sorts to (x1, z5), (x2, z5),
        /// (x0, z3).
        /// </summary>
        private static void SortInBoardReadingOrder(List<Transform> targets, Transform board)
        {
            targets.Sort((a, b) =>
            {
                Vector3 fromA = board.InverseTransformPoint(a.position);
                Vector3 fromB = board.InverseTransformPoint(b.position);
                if (!Mathf.Approximately(fromA.z, fromB.z))
                {
                    return fromB.z.CompareTo(fromA.z);
                }

                return fromA.x.CompareTo(fromB.x);
            });
        }

        /// <summary>
        /// Measures squared distance on the horizontal plane, with the view centre computed at each
        /// target's own height. A failed view-centre lookup at any target returns index 0, even if
        /// a nearer target was already found.
        /// </summary>
        private static int NearestToViewCentre(List<Transform> targets, DungeonBoardMovement boardMovement)
        {
            int nearestIndex = 0;
            float nearestDistance = float.MaxValue;

            for (int i = 0; i < targets.Count; i++)
            {
                // Without a view centre there is nothing to measure against.
                if (!boardMovement.TryGetViewCentre(targets[i].position.y, out Vector3 viewCentre))
                {
                    return 0;
                }

                Vector3 delta = viewCentre - targets[i].position;
                // Height is dropped so that only the horizontal offset from the view centre
                // counts.
                delta.y = 0f;

                float distance = delta.sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }
    }
}
