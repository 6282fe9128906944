using System.Collections.Generic;
using Cards.Shelves;
using Guild.Alchemy;
using Managers;
using UI.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Shows a cost as the same widgets the Guild hall uses next to a cost (CostWidgetController): one per ingredient,
    /// the ingredient's sprite and its quantity against what is in the vault.
    /// </summary>
    public class LibraryCostView : MonoBehaviour
    {
        [SerializeField] private RectTransform _costArea;
        [SerializeField] private CostWidgetController _costWidgetPrefab;

        private readonly List<CostWidgetController> _widgets = new List<CostWidgetController>();

        public void Show(LibraryCost cost)
        {
            // The previous widgets are removed first, so a null cost or a missing prefab leaves
            // the area empty.
            Clear();

            if (cost == null || _costWidgetPrefab == null)
            {
                return;
            }

            ApplyGridCellHeight();
            RectTransform parent = _costArea != null ? _costArea : (RectTransform)transform;

            foreach (RecipeIngredient entry in cost.Entries)
            {
                // Entries with no item or a quantity of zero or less get no widget.
                if (entry.Item == null || entry.Quantity <= 0)
                {
                    continue;
                }

                CostWidgetController widget = Instantiate(_costWidgetPrefab, parent);
                // The vault quantity is read once here; it is not refreshed until Show is called
                // again.
                widget.Setup(entry, GlobalManager.GuildLogic.GetItemQuantity(entry.Item.Id));
                _widgets.Add(widget);
            }
        }

        public void Clear()
        {
            foreach (CostWidgetController widget in _widgets)
            {
                if (widget != null)
                {
                    // Detached before Destroy, which only takes effect at the end of the frame, so
                    // a layout rebuild in this frame does not count the dying widget.
                    widget.transform.SetParent(null, false);
                    Destroy(widget.gameObject);
                }
            }
            _widgets.Clear();
        }

        /// <summary>
        /// Gives the cost area's grid the widget prefab's own height as its cell height; the cell width stays as authored.
        /// </summary>
        private void ApplyGridCellHeight()
        {
            GridLayoutGroup grid = _costArea != null ? _costArea.GetComponent<GridLayoutGroup>() : null;
            if (grid == null)
            {
                return;
            }

            float height = ((RectTransform)_costWidgetPrefab.transform).rect.height;
            // A prefab with zero height leaves the authored cell size untouched.
            if (height > 0f)
            {
                grid.cellSize = new Vector2(grid.cellSize.x, height);
            }
        }
    }
}
