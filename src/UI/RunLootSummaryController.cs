using System.Collections.Generic;
using Events;
using Inventory;
using UnityEngine;

namespace UI
{
    // Binds the run's banked loot to an ItemContainer, so the slots below are plain reusable item slots.
    public class RunLootSummaryController : MonoBehaviour
    {
        [SerializeField]
        private ItemContainer _itemContainer;

        // The whole area the loot is shown in. Hidden while the run has no banked loot so a player who brought
        // back nothing doesn't see an empty box, and shown once anything comes back.
        [SerializeField]
        private GameObject _lootAreaObject;

        public ItemContainer ItemContainer { get { return _itemContainer; } }

        private void Awake()
        {
            // Falls back to an ItemContainer on the same object when none is assigned.
            if (_itemContainer == null)
            {
                TryGetComponent(out _itemContainer);
            }
        }

        private void OnValidate()
        {
            // Runs in the editor too, so the fallback reference is saved with the object.
            if (_itemContainer == null)
            {
                TryGetComponent(out _itemContainer);
            }
        }

        private void Start()
        {
            // The banked loot is wiped when the next game starts and filled when the run's loot is banked.
            GameEventDispatcher.OnGameStart += OnGameStart;
            // Subscribed in Start and removed in OnDestroy, so the summary keeps tracking while
            // the object is disabled.
            GameEventDispatcher.OnRunLootBanked += OnRunLootBanked;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnRunLootBanked -= OnRunLootBanked;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            Clear();
        }

        private void OnRunLootBanked(RunLootBankedEvent eventData)
        {
            SetLoot(eventData.BankedLoot);
        }

        public void Clear()
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning("RunLootSummaryController is missing an ItemContainer reference.", this);
                return;
            }

            // Visibility is re-applied after clearing, so an empty summary hides its area.
            _itemContainer.Clear();
            ApplyLootAreaVisibility();
        }

        // Rebuilds the container from the banked stacks, adding a copy of each one.
        public void SetLoot(IReadOnlyList<ItemStack> stacks)
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning("RunLootSummaryController is missing an ItemContainer reference.", this);
                return;
            }

            // Cleared first, so each banked event replaces the summary rather than adding to it.
            _itemContainer.Clear();

            if (stacks == null)
            {
                // Null stacks leave the container empty without updating the area's visibility, so
                // the area keeps its previous state.
                return;
            }

            foreach (ItemStack stack in stacks)
            {
                // Stacks with no definition are skipped, not counted.
                if (stack == null || stack.definition == null)
                {
                    continue;
                }

                // A diagnostic only: whatever did not fit is reported, not kept.
                int remaining = _itemContainer.AddItem(new ItemStack(stack.definition, stack.quantity));
                if (remaining > 0)
                {
                    Debug.LogWarning(string.Format(
                        "RUN_LOOT_SUMMARY : {0} of {1} did not fit - the summary container is smaller than the player's bags.",
                        remaining,
                        stack.definition.name),
                        this);
                }
            }

            ApplyLootAreaVisibility();
        }

        // Hides the whole loot area on no loot, shows it on any loot.
        private void ApplyLootAreaVisibility()
        {
            if (_lootAreaObject == null)
            {
                return;
            }

            _lootAreaObject.SetActive(HasAnyItem());
        }

        private bool HasAnyItem()
        {
            // Visibility comes from what the container actually holds. A summary whose stacks were
            // all skipped or failed to fit counts as empty.
            for (int i = 0; i < _itemContainer.SlotCount; i++)
            {
                if (!_itemContainer.GetSlot(i).IsEmpty)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
