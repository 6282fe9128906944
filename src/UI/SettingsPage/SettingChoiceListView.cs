using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    // The drop-down panel a row opens to choose among its values: one line per choice,
    // its width following the row's value box, its height bounded to show a handful
    // of choices at once, the rest scrolled to.
    // A temporary list closes on its own shortly after the last arrow press,
    // unless the pointer rests on it.
    public class SettingChoiceListView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private SettingChoiceListItem _itemPrefab;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private RectTransform _content;

        [Tooltip("Optional. Shown only when the list scrolls, its handle the share of the choices in view. With it hidden the viewport takes its place: the viewport's right inset becomes the same as its left one.")]
        [SerializeField] private Scrollbar _scrollbar;

        [Tooltip("Beyond this many choices the list scrolls.")]
        [SerializeField] private int _maxVisibleItems = 8;

        [Tooltip("As wide as the row's value box. Off keeps the width authored on this prefab.")]
        [SerializeField] private bool _matchRowWidth = true;

        [Tooltip("Space between the row and the list, in the row's units.")]
        [SerializeField] private float _gap = 4f;

        [Tooltip("How long the list an arrow opens stays after the last arrow press, in seconds of real time.")]
        [SerializeField] private float _temporarySeconds = 1f;

        private readonly List<SettingChoiceListItem> _items = new List<SettingChoiceListItem>();
        private float _visibleHeight;
        private float _step;
        private bool _temporary;
        private float _closeAt;
        private bool _hovered;

        public bool IsComplete
        {
            get
            {
                // An unmapped field is a null reference deep into Open - warn where it is.
                return _itemPrefab != null && _scrollRect != null && _content != null && _scrollRect.viewport != null;
            }
        }

        internal void KeepForAWhile()
        {
            _temporary = true;
            // A negative duration counts as zero, so the list closes on the next frame.
            _closeAt = Time.unscaledTime + Mathf.Max(0f, _temporarySeconds);
        }

        private void Update()
        {
            // A pointer resting on the list keeps it open.
            if (_temporary && !_hovered && Time.unscaledTime >= _closeAt) SettingChoiceList.CloseView(this);
        }

        public void OnPointerEnter(PointerEventData eventData) { _hovered = true; }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            // The countdown restarts when the pointer leaves, instead of closing at once on an
            // expired time.
            if (_temporary) KeepForAWhile();
        }

        internal void SetCurrent(int index)
        {
            for (var i = 0; i < _items.Count; i++) _items[i].SetCurrent(i == index);

            ScrollIntoView(index);
        }

        // The scroll carries the highlighted choice along rather than leave it above or below the window.
        private void ScrollIntoView(int index)
        {
            // A list that does not scroll, or rows not measured yet, is left as it is.
            if (index < 0 || _step <= 0f || !_scrollRect.vertical) return;

            var top = index * _step;
            var scroll = _content.anchoredPosition.y;

            // Above the window: the row aligns to the top; below it: the row's bottom aligns to
            // the window's bottom.
            if (top < scroll) scroll = top;
            else if (top + _step > scroll + _visibleHeight) scroll = top + _step - _visibleHeight;

            _content.anchoredPosition = new Vector2(
                _content.anchoredPosition.x,
                Mathf.Clamp(scroll, 0f, Mathf.Max(0f, _content.rect.height - _visibleHeight)));
        }

        internal void Fill(RectTransform anchor, Canvas root, IReadOnlyList<string> labels, int currentIndex, Action<int> onChosen)
        {
            var rect = (RectTransform)transform;

            // The row's units: the list reads like part of the row it opens from, whatever the canvas it draws on.
            var rootScale = root.transform.lossyScale.x;
            // Example: a root scale of 0.5 and an anchor scale of 1 give a local scale of 2,
            // matching the row's size on screen.
            rect.localScale = Vector3.one * (rootScale > 0f ? anchor.lossyScale.x / rootScale : 1f);

            var viewport = _scrollRect.viewport;
            // Chrome is the frame around the viewport, kept when the height is set from the rows.
            var chrome = rect.rect.height - viewport.rect.height;
            var width = _matchRowWidth ? anchor.rect.width : rect.rect.width;

            for (var i = 0; i < labels.Count; i++)
            {
                var choice = i;
                var item = Instantiate(_itemPrefab, _content, false);
                item.name = $"{_itemPrefab.name} {i}";
                item.Setup(labels[i], i == currentIndex, () => onChosen(choice));
                _items.Add(item);
            }

            // Rows measure at the width the list will have.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width, rect.rect.height);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);

            var contentHeight = _content.rect.height;
            var visibleHeight = VisibleHeight(labels.Count, contentHeight, out var step);

            rect.sizeDelta = new Vector2(width, visibleHeight + chrome);
            _visibleHeight = visibleHeight;
            _step = step;

            // Half a unit of leeway, so rounding in the layout does not turn on scrolling.
            var overflow = contentHeight > visibleHeight + 0.5f;
            _scrollRect.vertical = overflow;
            _scrollRect.horizontal = false;

            if (_scrollbar != null)
            {
                // The bar is shown and hidden here, not by the scroll rect.
                _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
                _scrollRect.verticalScrollbar = overflow ? _scrollbar : null;
                _scrollbar.gameObject.SetActive(overflow);

                // No bar to inset the viewport from: it takes the right edge the bar would have
                // occupied, so the viewport stays inside its frame on both sides.
                if (!overflow)
                {
                    // Example: a left inset of 6 gives a right offset of -6, so the viewport is
                    // inset 6 on both sides.
                    viewport.offsetMax = new Vector2(-viewport.offsetMin.x, viewport.offsetMax.y);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
                }
            }

            // The wheel walks the rows one row per notch.
            if (overflow && step > 0f) _scrollRect.scrollSensitivity = step;

            if (overflow && currentIndex >= 0)
            {
                // Centres the current row: with step 40, height 320 and index 10, 400 - 140 gives
                // 260, then clamped to the content.
                var scroll = currentIndex * step - (visibleHeight - step) / 2f;
                _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, Mathf.Clamp(scroll, 0f, contentHeight - visibleHeight));
            }

            Place(rect, anchor, root);
        }

        // The first clone measured in place, at the width the list is going to have,
        // the height capped to the visible number of rows.
        private float VisibleHeight(int count, float fullHeight, out float step)
        {
            step = 0f;
            if (count == 0 || _content.childCount == 0) return fullHeight;

            var layout = _content.GetComponent<VerticalLayoutGroup>();
            var spacing = layout != null ? layout.spacing : 0f;
            var padding = layout != null ? layout.padding.vertical : 0;
            var rowHeight = ((RectTransform)_content.GetChild(0)).rect.height;

            step = rowHeight + spacing;

            // At least one row shows, whatever the authored value.
            var maxItems = Mathf.Max(1, _maxVisibleItems);
            if (count <= maxItems) return fullHeight;

            // Example: 8 rows of 30 with spacing 2 and padding 10 give 240 + 14 + 10 = 264.
            return maxItems * rowHeight + (maxItems - 1) * spacing + padding;
        }

        private void Place(RectTransform rect, RectTransform anchor, Canvas root)
        {
            var corners = new Vector3[4];
            anchor.GetWorldCorners(corners); // bottom-left, top-left, top-right, bottom-right

            var below = (corners[0] + corners[3]) / 2f;
            var above = (corners[1] + corners[2]) / 2f;
            // The gap is in the list's units, scaled to world units for the placement.
            var gap = _gap * rect.lossyScale.y;

            rect.pivot = new Vector2(0.5f, 1f);
            rect.position = below + Vector3.down * gap;

            // A row low on the page leaves no room below it: up it goes.
            var rootRect = (RectTransform)root.transform;
            rect.GetWorldCorners(corners);
            // The bottom corner is still inside the root canvas: the list stays below the row.
            if (rootRect.InverseTransformPoint(corners[0]).y >= rootRect.rect.yMin) return;

            rect.pivot = new Vector2(0.5f, 0f);
            rect.position = above + Vector3.up * gap;
        }
    }
}
