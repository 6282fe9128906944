using System.Collections.Generic;
using Enums;
using Events;
using Game;
using Game.Experience;
using Guild;
using Helpers;
using Inventory;
using Managers;
using Player;
using Telemetry;
using UnityEngine;

namespace Combat
{
    /// <summary>
    /// Static entry point that closes a run; every step reads the shared GlobalManager.GameContext,
    /// so it must run before that context is reset for the next run.
    /// </summary>
    public static class GameEndLogic
    {
        /// <summary>
        /// Step order matters: the completion bonus is booked before CollectMetrics banks
        /// experience, gear and Guild items leave the bags before vaulting, and the guild level is
        /// updated only after all loot is in the vault.
        /// </summary>
        public static void ManageGameEnd()
        {
            AwardDungeonCompletionBonus();

            CollectMetrics();

            // The run's equipment is banked first; those items are kept apart from the
            // vaulted loot and the Guild items handled below so the telemetry can report them.
            IReadOnlyList<ItemStack> bankedGear = BankRunGear();

            // Guild mission items still in the bag return to the mission backpack —
            // before the vaulting below, which takes only what is left in the bags.
            ReturnGuildItems();

            // Whatever is still in the bag after gear and Guild items are taken out is moved to
            // the vault and announced through a loot-banked event.
            IReadOnlyList<ItemStack> bankedLoot = TransferGuildVaultItems();
            UpdateGuildLevel();

            // Telemetry runs last, so a failure there cannot undo anything already banked.
            ReportRunToTelemetry(bankedLoot, bankedGear);
        }

        /// <summary>
        /// Reports the run that just ended — its loot and gear — to the telemetry.
        /// A failing report never breaks the outcome of the run.
        /// </summary>
        private static void ReportRunToTelemetry(
            IReadOnlyList<ItemStack> bankedLoot,
            IReadOnlyList<ItemStack> foundGear)
        {
            // Every exception is caught, so the run end still completes if the report throws.
            try
            {
                TelemetryManager.ReportRunEnd(bankedLoot, foundGear);
            }
            catch (System.Exception e)
            {
                Debug.Log($"GAME_END : telemetry step failed and was skipped ({e.Message})");
            }
        }

        /// <summary>
        /// Books the dungeon completion bonus before the run's experience is banked.
        /// </summary>
        private static void AwardDungeonCompletionBonus()
        {
            // Without an experience manager the bonus is skipped instead of throwing.
            if (GlobalManager.ExperienceManager != null)
            {
                GlobalManager.ExperienceManager.AwardDungeonCompletionBonus();
            }
        }

        private static void CollectMetrics()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;
            GameMetrics gameMetrics = GlobalManager.GameContext.GameMetricsCollector.GameMetrics;
            PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
            // Counted once per call, so calling ManageGameEnd twice for one run would count the
            // run twice.
            accountData.AddTotalGamesPlayed();

            accountData.AddInteractedEntities(gameMetrics.InteractedEntitiesByEntityId);
            accountData.AddTotalPlacedTileCount(gameMetrics.TotalTilePlaced);
            // The gold held at the end of the run is added to the lifetime total.
            accountData.AddTotalGoldLooted(playerInstance.GetResource(ResourceTypeEnum.GOLD));
            accountData.AddTotalExploredTileCount(gameMetrics.TotalExploredTiles);

            // Experience is banked before the outcome checks below, so defeats and retreats bank
            // experience too.
            BankRunExperience(accountData, playerInstance);

            // Per-dungeon property bookkeeping, read back through AccountDataHelper.
            string dungeonTag = GlobalManager.GameContext.CurrentDungeonTag;

            // The run count for this dungeon tag goes up whatever the outcome.
            accountData.IncreaseProperty(AccountDataHelper.GetDungeonTagPropertyKey(dungeonTag));

            // The deepest floor reached — at least 1.
            int maxLevelReached = Mathf.Max(GlobalManager.GameContext.CompletedFloorCount, 1);
            // A stored maximum is only ever raised here, never lowered; with zero completed floors
            // the value is still 1.
            string dungeonTagMaxLevelKey = AccountDataHelper.GetDungeonTagMaxLevelPropertyKey(dungeonTag);
            if (maxLevelReached > accountData.GetProperty(dungeonTagMaxLevelKey))
            {
                accountData.SetProperty(dungeonTagMaxLevelKey, maxLevelReached);
            }

            // The deepest shift reached in this dungeon so far, kept separate from the level above.
            int shiftsReached = GlobalManager.GameContext.DungeonShiftCount;
            string dungeonTagMaxDeepKey = AccountDataHelper.GetDungeonTagMaxDeepPropertyKey(dungeonTag);
            // Same rule as the level maximum: written only when this run went deeper than any
            // earlier run.
            if (shiftsReached > accountData.GetProperty(dungeonTagMaxDeepKey))
            {
                accountData.SetProperty(dungeonTagMaxDeepKey, shiftsReached);
            }

            // How a run end is accounted depends on its outcome : victory, defeat or retreat.
            if (GlobalManager.GameContext.EndOutcome.Equals(GameEndOutcome.VICTORY))
            {
                // Only victories are counted per dungeon tag; defeats and retreats go to
                // account-wide counters.
                accountData.IncreaseProperty(AccountDataHelper.GetDungeonTagVictoryPropertyKey(dungeonTag));
            }
            else if (GlobalManager.GameContext.EndOutcome.Equals(GameEndOutcome.DEFEAT))
            {
                accountData.AddTotalGamesLost();
            }
            else
            {
                // Any outcome other than victory or defeat is counted as a retreat.
                accountData.AddTotalGamesRetreated();
            }
        }

        /// <summary>
        /// Turns the run's Party Experience into Guild Experience through the transfer
        /// table, keyed by the dungeon tier of the run that just ended and the prestige
        /// level it started at.
        /// </summary>
        private static void BankRunExperience(AccountData accountData, PlayerInstance player)
        {
            GameContext context = GlobalManager.GameContext;
            // A missing game manager gives tier 0 rather than an exception.
            GameSetupData setup = GlobalManager.GameManager != null
                ? GlobalManager.GameManager.CurrentGameSetupData
                : null;
            // A null table is passed on as is; ResolvePercent has to handle it.
            ExperienceTransferTable table = GlobalManager.ExperienceManager != null
                ? GlobalManager.ExperienceManager.ExperienceTransferTable
                : null;

            int tier = setup != null ? setup.Tier : 0;
            // The prestige level is the one stored when the run started, not the current one.
            int prestigeLevel = context.RunPrestigeLevel;
            int baseXp = player.GetResource(ResourceTypeEnum.XP);
            int percent = ExperienceTransfer.ResolvePercent(table, prestigeLevel, tier);
            // For example, 200 PX at 50% gives 100 Guild Experience, as the log below shows.
            int transferredXp = ExperienceTransfer.Apply(baseXp, percent);

            accountData.AddXp(transferredXp);

            // Recorded on the context with its breakdown.
            context.SetLastRunExperienceTransfer(new RunExperienceTransfer
            {
                Tier = tier,
                PrestigeLevel = prestigeLevel,
                BaseXp = baseXp,
                Percent = percent,
                TransferredXp = transferredXp
            });

            Debug.Log($"GAME_END : PX {baseXp} x {percent}% = {transferredXp} to the guild "
                + $"(Prestige {prestigeLevel} at run start, dungeon tier {tier}).");
        }

        /// <summary>
        /// The inventory container is emptied into the vault, and the stacks that were moved are
        /// returned for telemetry.
        /// </summary>
        private static IReadOnlyList<ItemStack> TransferGuildVaultItems()
        {
            IReadOnlyList<ItemStack> bankedStacks = GlobalManager.GuildLogic.MoveItemsToVault(
                GlobalManager.GameContext.PlayerInstance.InventoryController.ItemContainer);

            GameEventDispatcher.InvokeOnRunLootBanked(new RunLootBankedEvent(bankedStacks));

            return bankedStacks;
        }

        private static IReadOnlyList<ItemStack> BankRunGear()
        {
            PlayerGearInventoryController gearInventory =
                GlobalManager.GameContext.PlayerInstance.GearInventoryController;

            // A player without a gear inventory banks no gear, and an empty list is returned
            // instead of null.
            return gearInventory != null ? gearInventory.BankRunGear() : System.Array.Empty<ItemStack>();
        }

        /// <summary>
        /// Guild mission items still in the hands of the players go back to their
        /// stock — the mission backpack — instead of to the shared vault. Whatever
        /// does not fit there falls to the vault. Items that do not return from
        /// missions are used up with the run.
        /// </summary>
        private static void ReturnGuildItems()
        {
            PlayerInventoryController inventoryController =
                GlobalManager.GameContext.PlayerInstance.InventoryController;

            if (inventoryController == null)
            {
                return;
            }

            // The items are taken out of the inventory here, so from this point they are only held
            // in this list.
            var heldGuildItems = inventoryController.TakeGuildItems();

            if (heldGuildItems.Count == 0)
            {
                return;
            }

            GuildLogic guildLogic = GlobalManager.GuildLogic;
            GuildMissionBackpackInventoryController missionBackpack =
                guildLogic != null ? guildLogic.MissionBackpack : null;

            foreach ((ItemDefinition definition, int amount) in heldGuildItems)
            {
                // Items that do not return from missions are dropped; they go neither to the
                // backpack nor to the vault.
                if (!definition.ReturnsFromMission)
                {
                    Debug.Log($"GAME_END : {amount} x {definition.name} sent from the Guild are used up with the run.");
                    continue;
                }

                // With no mission backpack the whole amount counts as overflow and goes to the
                // vault.
                int overflow = missionBackpack != null
                    ? missionBackpack.ReturnFromRun(definition, amount)
                    : amount;

                // With no guild logic the overflow is lost, because nothing holds it anymore.
                if (overflow > 0 && guildLogic != null)
                {
                    Debug.Log($"GAME_END : {overflow} x {definition.name} do not fit in the mission backpack and go to the vault.");
                    guildLogic.AddItem(definition.Id, overflow);
                }
            }

            // Saved only when Guild items were found; the early returns above skip the save.
            GlobalManager.GameContext.AccountData.Save();
        }

        private static void UpdateGuildLevel()
        {
            GlobalManager.GuildLogic.UpdateGuildLevelState();
        }
    }
}
