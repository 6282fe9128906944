using System.Collections.Generic;
using Enums;
using Inventory;
using Managers;
using Player;
using UnityEngine;

namespace Guild
{
    /// <summary>
    /// The persistent mission backpack a player loads before committing to a run.
    ///
    /// It persists as its own AccountData inventory, under <see cref="AccountDataKey"/>. Only mission
    /// items can be loaded into it, up to each item's mission stack limit. When a run starts, its
    /// stacks are handed to the player's run backpack.
    /// </summary>
    public class GuildMissionBackpackInventoryController : InventoryControllerLogic
    {
        /// <summary>
        /// Must stay stable, since saved backpacks are stored under this key.
        /// </summary>
        public const string AccountDataKey = "MissionBackpack";

        // Loading and unloading move one unit per call.
        private const int UnitsPerMove = 1;

        /// <summary>
        /// Loads the stack in <paramref name="slotIndex"/> of the vault into this backpack, if it
        /// is a mission item and the backpack has room under its stacking cap.
        /// </summary>
        public bool TryLoad(ItemContainer vaultContainer, int slotIndex)
        {
            if (!TryGetStack(vaultContainer, slotIndex, out ItemStack stack))
            {
                return false;
            }

            if (!stack.definition.IsMissionItem)
            {
                Debug.Log($"MISSION_BACKPACK : {stack.definition.name} is not a mission item and cannot be loaded.", this);
                return false;
            }

            // Loading is capped by the per-item mission limit, counted across the whole backpack.
            int roomUnderLimit = GetRoomUnderLimit(stack.definition);
            if (roomUnderLimit <= 0)
            {
                Debug.Log($"MISSION_BACKPACK : {stack.definition.name} is already at its mission limit of {stack.definition.MissionStackLimit}.", this);
                return false;
            }

            return MoveUnits(vaultContainer, slotIndex, _itemContainer, "load", roomUnderLimit);
        }

        /// <summary>
        /// Pulls the stack in <paramref name="slotIndex"/> out of this backpack and into the vault.
        /// Without a <paramref name="vaultContainer"/> the call logs and leaves the stack where it is.
        /// </summary>
        public bool TryUnload(int slotIndex, ItemContainer vaultContainer)
        {
            if (!TryGetStack(_itemContainer, slotIndex, out ItemStack stack))
            {
                return false;
            }

            // Unloading has no cap beyond the single unit per move.
            return MoveUnits(_itemContainer, slotIndex, vaultContainer, "unload", int.MaxValue);
        }

        private int GetRoomUnderLimit(ItemDefinition definition)
        {
            return Mathf.Max(0, definition.MissionStackLimit - GetItemQuantity(definition));
        }

        /// <summary>
        /// Moves up to <paramref name="maxUnits"/> out of one stack into another container.
        /// The destination is dealt with first so nothing is ever removed without a home for it.
        /// </summary>
        private bool MoveUnits(ItemContainer source, int slotIndex, ItemContainer destination, string verb, int maxUnits)
        {
            if (destination == null)
            {
                Debug.LogWarning($"MISSION_BACKPACK : No destination container to {verb} into.", this);
                return false;
            }

            ItemStack stack = source.GetSlot(slotIndex).Stack;
            // One unit per call, never more than the stack holds or the room allows.
            int requested = Mathf.Min(new[] { UnitsPerMove, stack.quantity, maxUnits });

            // Added to the destination before removal from the source, so a full destination
            // leaves the source untouched.
            int overflow = destination.AddItem(stack.CloneWith(requested));
            int moved = requested - overflow;

            // Whatever the destination refused stays in the source.
            if (moved <= 0)
            {
                Debug.Log($"MISSION_BACKPACK : No room to {verb} {stack.definition.name}.", this);
                return false;
            }

            // Removes only the accepted units; a partial overflow stays behind.
            source.RemoveAt(slotIndex, moved);
            return true;
        }

        private static bool TryGetStack(ItemContainer container, int slotIndex, out ItemStack stack)
        {
            stack = null;

            // An out-of-range index or empty slot returns false with a null stack.
            if (container == null || slotIndex < 0 || slotIndex >= container.SlotCount)
            {
                return false;
            }

            ItemSlot slot = container.GetSlot(slotIndex);
            if (slot.IsEmpty)
            {
                return false;
            }

            stack = slot.Stack;
            return true;
        }

        /// <summary>
        /// Hands the loaded mission items to a run that is about to start: each stack moves into the
        /// player's run backpack and its guild quantity is recorded.
        ///
        /// A stack is left alone - and stays in this backpack - when it would not all fit: the whole
        /// stack or nothing.
        /// </summary>
        public void LoadIntoRun(PlayerInstance playerInstance)
        {
            // A missing player, inventory or container aborts before anything is cleared or moved.
            PlayerInventoryController playerInventory = playerInstance != null ? playerInstance.InventoryController : null;
            ItemContainer runContainer = playerInventory != null ? playerInventory.ItemContainer : null;
            if (runContainer == null || _itemContainer == null)
            {
                Debug.LogWarning("MISSION_BACKPACK : No run backpack to load into - the mission backpack stays as it is.", this);
                return;
            }

            // Clear the guild quantities tracked from a previous run first.
            playerInventory.ClearGuildQuantities();

            // Snapshot first: the source is about to lose its stacks while we iterate.
            List<ItemStack> stacks = new List<ItemStack>();
            // Holds stack references; each stack is removed from the backpack by definition and
            // amount afterwards.
            for (int slotIndex = 0; slotIndex < _itemContainer.SlotCount; slotIndex++)
            {
                ItemSlot slot = _itemContainer.GetSlot(slotIndex);
                if (!slot.IsEmpty)
                {
                    stacks.Add(slot.Stack);
                }
            }

            int loaded = 0;
            foreach (ItemStack stack in stacks)
            {
                ItemDefinition definition = stack.definition;
                int amount = stack.quantity;

                // A non-mission item stays in the mission backpack rather than landing in the run.
                if (!definition.IsMissionItem)
                {
                    Debug.LogWarning($"MISSION_BACKPACK : {definition.name} is not a mission item - it stays in the mission backpack.", this);
                    continue;
                }

                // The run item and amount can differ from the backpack item. runAmount is what
                // lands in the run and is credited, while the original amount is what leaves the
                // backpack.
                ItemDefinition runDefinition = definition.ResolveRunItem(amount, out int runAmount);

                if (!CanTurnInto(definition, runDefinition))
                {
                    continue;
                }

                // Whole stack or nothing.
                if (!runContainer.CanFit(runDefinition, runAmount))
                {
                    Debug.LogWarning($"MISSION_BACKPACK : The run's backpack cannot hold {runAmount} x {runDefinition.name} - {amount} x {definition.name} stays in the mission backpack.", this);
                    continue;
                }

                runContainer.AddItem(new ItemStack(runDefinition, runAmount));
                playerInventory.AddGuildQuantity(runDefinition, runAmount);

                // Credit for a resource item - the item itself still lands in the run above.
                if (TryGetMirroredResource(runDefinition, out ResourceTypeEnum mirroredResource))
                {
                    // Credited on top of the item stack itself, so the resource counter and the
                    // item both rise by runAmount.
                    playerInstance.AddResource(mirroredResource, runAmount);
                }

                _itemContainer.RemoveItem(definition, amount);
                loaded++;
            }

            // Refresh the run backpack so the loaded stacks show up.
            runContainer.NotifyAllSlotsChanged();

            if (loaded > 0)
            {
                Debug.Log($"MISSION_BACKPACK : The run takes {loaded} stack(s) from the mission backpack.", this);
            }

            // Persist right away: the stacks have left this container.
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            if (accountData != null)
            {
                // Saved even when nothing moved.
                accountData.Save();
            }
        }

        /// <summary>
        /// A mission item may only turn into a different run item when that item is neither an
        /// artifact nor mirrors a run-tracked counter.
        /// </summary>
        private bool CanTurnInto(ItemDefinition definition, ItemDefinition runDefinition)
        {
            // A stack that stays the same item is always allowed, even if it is an artifact.
            if (runDefinition == definition)
            {
                return true;
            }

            if ((runDefinition.Tags & ItemTagEnum.ARTIFACT) != 0)
            {
                Debug.LogWarning($"MISSION_BACKPACK : {definition.name} turns into {runDefinition.name}, an artifact - it stays in the mission backpack.", this);
                return false;
            }

            if (runDefinition.MirrorsRunTrackedCounter)
            {
                Debug.LogWarning($"MISSION_BACKPACK : {definition.name} turns into {runDefinition.name}, which mirrors the {runDefinition.ResourceId} counter - it stays in the mission backpack.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts run items back once the run has ended, up to the backpack's own stacking cap. Whatever
        /// cannot be taken in is handed back so the caller can re-attempt it elsewhere.
        /// </summary>
        public int ReturnFromRun(ItemDefinition definition, int quantity)
        {
            if (definition == null || quantity <= 0 || _itemContainer == null)
            {
                return quantity;
            }

            if (definition.IsMissionItem)
            {
                // Mission items are taken only up to remaining room under their limit. With limit
                // 5, 3 held and 4 returned, 2 are taken and 2 handed back, plus any container
                // overflow.
                int capped = Mathf.Min(quantity, GetRoomUnderLimit(definition));
                if (capped <= 0)
                {
                    return quantity;
                }

                int overflow = _itemContainer.AddItem(new ItemStack(definition, capped));
                return quantity - capped + overflow;
            }

            // Non-mission items are never taken back; the full quantity returns to the caller.
            return quantity;
        }
    }
}
