using System.Collections.Generic;
using Buffs.BuffBehaviours;
using Managers;
using UnityEngine;

namespace Visual {
    /// <summary>
    ///     Cosmetic per-buff indicator near the target: one small marker per
    ///     remaining turn, arranged dynamically around <see cref="_radius" />
    ///     (1 marker at the center, 2 opposite each other, 3 as a triangle,
    ///     4 as a square, …).
    ///     Driven directly by the buff's own events — it subscribes to the
    ///     owning <see cref="BuffBehaviour" /> and refreshes on every turn
    ///     start.
    /// </summary>
    public class BuffVisualDuration : MonoBehaviour {
        /// <summary>
        /// Distance of each marker from the parent's centre, in local units.
        /// </summary>
        [SerializeField] private float _radius = 1f;
        [SerializeField] private Transform _markerParentTransform;
        [SerializeField] private GameObject _turnMarkerPrefab;

        /// <summary>
        /// Markers are kept in creation order. Shrinking removes from the end, so the earliest
        /// markers stay.
        /// </summary>
        private readonly List<GameObject> _markers = new();
        private BuffBehaviour _buffBehaviour;

        /// <summary>
        /// Call once per buff. Calling it again without disabling first adds a second handler.
        /// </summary>
        public void SetBehaviour(BuffBehaviour buffBehaviour) {
            _buffBehaviour = buffBehaviour;
            _buffBehaviour.TurnStartEvent += OnTurnStart;
            UpdateMarkers(buffBehaviour.RemainingTurns);
        }

        /// <summary>
        /// The handler is removed on disable but never re-added on enable. A visual that is
        /// re-enabled stops updating until SetBehaviour is called again.
        /// </summary>
        private void OnDisable() {
            if (_buffBehaviour != null) _buffBehaviour.TurnStartEvent -= OnTurnStart;
        }

        private void OnTurnStart(BuffTurnEvent eventData) {
            UpdateMarkers(eventData.RemainingTurns);
        }

        private void UpdateMarkers(int requiredMarkers) {
            Debug.Log($"Updating markers for buff '{(_buffBehaviour == null ? "?" : _buffBehaviour.name)}' : " +
                      $"{requiredMarkers} remaining " +
                      $"(startTurn={(_buffBehaviour == null ? -1 : _buffBehaviour.StartTurn)}, " +
                      $"duration={(_buffBehaviour == null ? -1 : _buffBehaviour.Duration)}, " +
                      $"gameTurn={GlobalManager.GameContext.GameTurnNumber})");
            AdjustMarkerCount(requiredMarkers);
            ArrangeMarkers(requiredMarkers);
        }

        /// <summary>
        /// A negative count behaves like zero: every marker is destroyed.
        /// </summary>
        private void AdjustMarkerCount(int required) {
            while (_markers.Count < required) {
                var marker = Instantiate(_turnMarkerPrefab, _markerParentTransform);
                marker.SetActive(true);
                _markers.Add(marker);
            }

            while (_markers.Count > required) {
                var last = _markers[^1];
                _markers.RemoveAt(_markers.Count - 1);
                Destroy(last);
            }
        }

        private void ArrangeMarkers(int count) {
            // With zero markers there is nothing to place, and indexing would fail.
            if (count == 0) return;

            if (count == 1) {
                _markers[0].transform.localPosition = Vector3.zero;
                return;
            }

            // Markers are spaced evenly on a circle of _radius, starting
            // half a step past -90 degrees.
            var angleStep = Mathf.PI / count * 2f;
            // Adding half a step keeps shapes symmetric, e.g. count 2 gives angles 0 and π
            // (left/right), and count 4 gives −π/4, π/4, 3π/4, 5π/4, a square.
            var startAngle = -Mathf.PI / 2 + Mathf.PI / count;
            for (var i = 0; i < count; i++) {
                var angle = startAngle + angleStep * i;
                var x = Mathf.Cos(angle) * _radius;
                var z = Mathf.Sin(angle) * _radius;
                // Markers are laid out on the local XZ plane, with y always 0.
                _markers[i].transform.localPosition = new Vector3(x, 0, z);
            }
        }
    }
}
