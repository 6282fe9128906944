using System.Collections.Generic;
using Cards.Shelves;
using Enums;
using UnityEngine;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The column with the available shelves. It builds the shelves on it, one per
    /// library shelf, and raises the click on the chosen one.
    /// </summary>
    public class LibraryShelfListController : MonoBehaviour
    {
        [SerializeField] private RectTransform _slotArea;
        [SerializeField] private LibraryShelfSlotController _slotPrefab;

        private readonly List<LibraryShelfSlotController> _slots = new List<LibraryShelfSlotController>();

        public event System.Action<LibraryShelfDefinition> OnShelfClicked;

        /// <summary>Shows the given shelves, highlighting the selected one.</summary>
        public void Show(IReadOnlyList<LibraryShelfDefinition> shelves, HeroId heroId,
            LibraryShelfDefinition selected)
        {
            // Slots are rebuilt only when the shelf count changes; otherwise the existing ones are
            // reused and just redrawn.
            if (_slots.Count != shelves.Count)
            {
                Rebuild(shelves.Count);
            }

            for (int i = 0; i < shelves.Count; i++)
            {
                var shelf = shelves[i];
                // Highlighting compares by reference with the selected definition.
                _slots[i].Show(shelf, heroId, shelf == selected);
            }
        }

        private void Rebuild(int count)
        {
            foreach (var slot in _slots)
            {
                if (slot == null)
                {
                    continue;
                }
                // Detached before Destroy so the old slots leave the layout in this frame rather
                // than at its end.
                slot.transform.SetParent(null, false);
                Destroy(slot.gameObject);
            }
            _slots.Clear();

            for (int i = 0; i < count; i++)
            {
                var slot = Instantiate(_slotPrefab, _slotArea);
                // The handler forwards whatever shelf the slot holds when clicked, so reused slots
                // need no new handler.
                slot.SetClickHandler(shelf => OnShelfClicked?.Invoke(shelf));
                _slots.Add(slot);
            }
        }
    }
}
