using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    // One choice list open at a time, drawn on the root canvas above the page,
    // with a clear blocker behind it that closes it on a click elsewhere.
    public static class SettingChoiceList
    {
        /// <summary>
        /// High enough to draw the list above the page's own canvases; the blocker takes the order
        /// just below.
        /// </summary>
        private const int SortingOrder = 30000;

        private static SettingChoiceListView _open;
        private static GameObject _blocker;
        private static UnityEngine.Object _owner;
        private static Action<int> _onChosen;

        public static bool IsOpen => _open != null;

        // Frame on which a list was closed by a cancel - consulted once and the same frame only.
        private static int _closedByCancelFrame = -1;

        // Closes the open list on a cancel; another cancel on the same frame
        // still reports as handled, so it is not acted on twice.
        public static bool CloseOnCancel()
        {
            if (_open != null)
            {
                Close();
                _closedByCancelFrame = Time.frameCount;
                return true;
            }

            // A second cancel in the same frame is reported as handled, so the caller does not
            // also act on it, for example closing the page.
            return _closedByCancelFrame == Time.frameCount;
        }

        // Closes the open list when it belongs to the given owner.
        public static void CloseIfOwnedBy(UnityEngine.Object owner)
        {
            if (_open != null && _owner == owner) Close();
        }

        public static bool IsOpenFor(UnityEngine.Object owner) => _open != null && _owner == owner;

        public static void ShowCurrent(UnityEngine.Object owner, int index)
        {
            if (!IsOpenFor(owner)) return;

            _open.SetCurrent(index);

            // Only a list without a blocker has its timed close pushed back on each change of
            // choice.
            if (_blocker == null) _open.KeepForAWhile();
        }

        // Called by a view that closes itself, such as a temporary list that timed out.
        internal static void CloseView(SettingChoiceListView view)
        {
            if (_open == view) Close();
        }

        public static void Open(UnityEngine.Object owner, RectTransform anchor, SettingChoiceListView listPrefab,
            IReadOnlyList<string> labels, int currentIndex, Action<int> onChosen, bool temporary = false)
        {
            // Opening always closes the previous list first, so at most one exists.
            Close();

            if (listPrefab == null || !listPrefab.IsComplete)
            {
                Debug.LogWarning($"SETTINGS : The choice list prefab is missing or incomplete on '{owner}' - " +
                                 "run Tools/Claude/Settings/Build Choice List Prefabs.", owner);
                return;
            }

            Canvas anchorCanvas = anchor.GetComponentInParent<Canvas>();
            // Checked after Close, so a bad anchor or no labels leaves nothing open.
            if (anchorCanvas == null || labels.Count == 0) return;

            // The root canvas, not the page's: the list draws above the page.
            Canvas root = anchorCanvas.rootCanvas;

            // A temporary list has no blocker.
            if (!temporary) _blocker = CreateBlocker(root);

            _open = UnityEngine.Object.Instantiate(listPrefab, root.transform, false);
            _open.name = listPrefab.name;
            _owner = owner;
            _onChosen = onChosen;
            AddSorting(_open.gameObject, root, SortingOrder);
            _open.Fill(anchor, root, labels, currentIndex, Choose);

            if (temporary) _open.KeepForAWhile();
        }

        private static void Choose(int index)
        {
            // Copied before Close clears it, and invoked after, so a callback that opens a new
            // list is not undone.
            var onChosen = _onChosen;
            Close();
            onChosen?.Invoke(index);
        }

        private static void Close()
        {
            if (_open != null) UnityEngine.Object.Destroy(_open.gameObject);
            if (_blocker != null) UnityEngine.Object.Destroy(_blocker);
            _open = null;
            _blocker = null;
            _owner = null;
            _onChosen = null;
        }

        // Just below the list and clear: a click anywhere else closes the list.
        private static GameObject CreateBlocker(Canvas root)
        {
            var blocker = new GameObject("SettingChoiceListBlocker", typeof(RectTransform));
            var rect = (RectTransform)blocker.transform;
            rect.SetParent(root.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            // The blocker is full-screen under the list, so any click outside the list lands on
            // it.
            AddSorting(blocker, root, SortingOrder - 1);

            var image = blocker.AddComponent<Image>();
            image.color = Color.clear;

            var button = blocker.AddComponent<Button>();
            button.transition = Selectable.Transition.None;
            // The lambda calls Close, which destroys this blocker itself as well.
            button.onClick.AddListener(() => Close());

            return blocker;
        }

        // A canvas with its own sorting needs its own raycaster to receive clicks.
        private static void AddSorting(GameObject target, Canvas root, int order)
        {
            var canvas = target.GetComponent<Canvas>();
            if (canvas == null) canvas = target.AddComponent<Canvas>();

            canvas.overrideSorting = true;
            canvas.sortingLayerID = root.sortingLayerID;
            canvas.sortingOrder = order;

            // Without its own raycaster an override-sorted canvas does not receive clicks.
            if (target.GetComponent<GraphicRaycaster>() == null) target.AddComponent<GraphicRaycaster>();
        }
    }
}
