/*
 * Lays out one widget per player buff along a circular arc and keeps their duration displays
 * refreshed. Each player buff update event stores the new buff list, destroys the current widgets
 * and instantiates fresh ones from each buff's visual data prefab. The context-menu refresh reruns
 * the same rebuild on the last stored list. FixedUpdate then asks every surviving widget to
 * refresh, pruning any destroyed since the last rebuild, while the event subscription lives from
 * Awake to OnDestroy.
 */
using System.Collections.Generic;
using Buffs.BuffBehaviours;
using Events;
using UnityEngine;

namespace UI.Buffs
{
    /// <summary>
    /// Arranges the player's active buff widgets along a circular arc.
    /// Each widget sits a fixed angle step further around the arc from the previous one.
    /// </summary>
    public class BuffPanelController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private RectTransform _buffWidgetArea;

        [Header("Layout")]
        [SerializeField]
        private float _heightSpacing = 40f;

        [SerializeField]
        private int _radius = 120;

        /// <summary>
        /// Widget i sits at _baseAngle minus i times this step; with the defaults, widgets go at
        /// 180, 160 and 140 degrees, starting at the circle's left edge and rising.
        /// </summary>
        [SerializeField]
        private float _angleSpacingDeg = 20f;

        [SerializeField]
        private float _baseAngle = 180f;

        private List<BuffWidgetController> _currentBuffWidgets = new List<BuffWidgetController>();
        private List<BuffBehaviour> _playerBuffs = new List<BuffBehaviour>();

        [ContextMenu("Refresh Buff Layout")]
        private void RefreshLayout()
        {
            UpdateBuffLayout(_playerBuffs);
        }

        private void Awake()
        {
            GameEventDispatcher.OnPlayerBuffUpdated += OnPlayerBuffUpdate;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnPlayerBuffUpdated -= OnPlayerBuffUpdate;
        }

        private void OnPlayerBuffUpdate(PlayerBuffUpdatedEvent eventData)
        {
            _playerBuffs = eventData.CurrentBuffs;
            UpdateBuffLayout(_playerBuffs);
        }


        private void FixedUpdate()
        {
            // Walks backwards so RemoveAt never shifts an entry that is still to be visited.
            for (int i = _currentBuffWidgets.Count - 1; i >= 0; i--)
            {
                BuffWidgetController widget = _currentBuffWidgets[i];

                // A widget destroyed elsewhere is dropped from the list instead of being updated.
                if (widget == null || Unity.VisualScripting.UnityObjectUtility.IsDestroyed(widget))
                {
                    _currentBuffWidgets.RemoveAt(i);

                    continue;
                }

                widget.UpdateWidget();
            }
        }

        private void UpdateBuffLayout(List<BuffBehaviour> newPlayerBuffs)
        {
            // Purging first keeps widgets from a previous layout from piling up under the new
            // ones.
            this.PurgeCurrentBuffs();

            this.PopulateBuffArea(newPlayerBuffs);
        }

        private void PurgeCurrentBuffs()
        {
            for (int i = 0; i < _currentBuffWidgets.Count; i++)
            {
                BuffWidgetController widget = _currentBuffWidgets[i];

                // Skip widgets that are already destroyed.
                if (widget == null || Unity.VisualScripting.UnityObjectUtility.IsDestroyed(widget))
                {
                    continue;
                }

                Destroy(widget.gameObject);
            }

            // Clearing after the loop also drops the entries that were skipped as already
            // destroyed.
            _currentBuffWidgets.Clear();
        }

        private void PopulateBuffArea(List<BuffBehaviour> newPlayerBuffs)
        {
            int count = newPlayerBuffs.Count;

            // An empty buff list leaves the area empty, since the purge has already run.
            if (count == 0)
            {
                return;
            }

            var buffWidgetArea = this._buffWidgetArea;
            var angleSpacingRad = this._angleSpacingDeg * Mathf.Deg2Rad;
            var availableHeight = buffWidgetArea.rect.height - _heightSpacing;
            // The circle's centre starts at the bottom of the usable height, e.g. an area 400 high
            // with spacing 40 gives bottomY = -180.
            var bottomY = -availableHeight / 2f;
            var centerY = bottomY;

            // --- Falloff constant ---
            var falloffStrength = 1.0f;

            // --- Y offset constant ---
            var baseHeight = Mathf.Sin(Mathf.PI * 1.5f) * _radius;
            // sin(270 degrees) is -1, so baseHeight is -radius and this is the circle's lowest
            // point, e.g. -180 - 120 = -300.
            var furthestY = centerY + baseHeight;
            var yOffset = 0f;

            // With a positive radius this lifts the circle by exactly the radius, so its lowest
            // point rests on bottomY; with the example above yOffset is 120.
            if (furthestY < bottomY)
            {
                yOffset = bottomY - furthestY;
            }

            var baseAngleRad = this._baseAngle * Mathf.Deg2Rad;

            for (int index = 0; index < count; index++)
            {
                // --- Widget setup ---
                var buffBehaviour = newPlayerBuffs[index];
                // The buff's own GameObject carries its BuffVisualData, whose widget prefab is
                // instantiated under the area.
                var buffUiData = buffBehaviour.GetComponent<BuffVisualData>();
                var buffWidget = Instantiate(buffUiData.BuffWidgetPrefab, buffWidgetArea);

                RectTransform rect = buffWidget.GetComponent<RectTransform>();
                float angle = baseAngleRad - (index * angleSpacingRad);

                // --- Final position (circle + falloff) ---
                var horizontalOffset = Mathf.Cos(angle) * _radius * falloffStrength;
                var baseVerticalOffset = Mathf.Sin(angle) * _radius;
                // Worked example with defaults: index 1 gives 160 degrees, x = cos * 120 ≈ -112.8
                // and y = -180 + 41 + 120 ≈ -19.
                var verticalOffset = centerY + baseVerticalOffset + yOffset;

                rect.anchoredPosition = new Vector2(horizontalOffset, verticalOffset);

                // --- Store for updates ---
                var widget = buffWidget.GetComponent<BuffWidgetController>();
                // Initialize binds the widget to its buff and seeds the duration bar before
                // FixedUpdate starts refreshing it.
                widget.Initialize(buffBehaviour, buffUiData);
                _currentBuffWidgets.Add(widget);
            }

        }
    }
}
