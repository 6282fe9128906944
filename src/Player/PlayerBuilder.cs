/*
 * Resets a PlayerInstance to a hero's starting state. The two-argument Build looks up the hero's
 * definition, then writes the hero ID, hand size, starting card count, resources, an emptied
 * inventory, traits, the hero's "default" deck from account data and level-1 stats, reapplies gear
 * bonuses and finally grants max headroom. Each failed check logs an error and returns, and
 * changes made before that check stay in place.
 */
using System.Collections.Generic;
using DecksOfCards;
using Enums;
using Heroes;
using Managers;
using Stats;
using UnityEngine;

namespace Player
{
    public class PlayerBuilder
    {
        /// <summary>
        /// Build player using the hero ID already assigned to the player instance.
        /// </summary>
        /// <param name="playerInstance"></param>
        public static void Build(PlayerInstance playerInstance)
        {
            // Rebuilds with the hero already set on the instance, resetting it to that hero's
            // starting state.
            Build(playerInstance, playerInstance.HeroId);
        }

        /// <summary>
        /// Build player instance using the hero ID committed in this method.
        /// </summary>
        /// <param name="playerInstance"></param>
        /// <param name="heroId"></param>
        public static void Build(PlayerInstance playerInstance, HeroId heroId)
        {
            if (playerInstance == null)
            {
                Debug.LogError("PLAYER_BUILDER : PlayerInstance is null");
                return;
            }

            // Retrieve HeroDefinition from HeroId
            var heroDefinition = HeroManager.GetHeroDefinition(heroId);
            // This check runs before the instance is touched, so a hero without stats leaves it
            // unchanged.
            if (heroDefinition.HeroStatsDefinition == null)
            {
                Debug.LogError("PLAYER_BUILDER : HeroDefinition has no UnitStats defined");
                return;
            }

            playerInstance.SetHeroId(heroId);

            playerInstance.SetCardHandSize(heroDefinition.HeroCardHandSize);
            playerInstance.SetStartingCardCount(heroDefinition.HeroStartingCardCount);
            playerInstance.ResetResources();

            if (playerInstance.InventoryController != null && playerInstance.InventoryController.ItemContainer != null)
            {
                // Clear inventory on build/reset.
                playerInstance.InventoryController.ItemContainer.Clear();
            }

            playerInstance.SetTraits(heroDefinition.TraitSet);

            if (!playerInstance.TryGetComponent<CardIdSet>(out var childCardIdSet))
            {
                Debug.LogError("PLAYER_BUILDER : PlayerInstance has no CardIdSet component");
                return;
            }
            
            // The stored deck's card IDs are copied into a new list, so the component does not
            // share that list with the account data.
            childCardIdSet.SetCardIdList(new List<CardId>(GlobalManager.GameContext.AccountData.GetPlayerDeck("default", heroId).CardIdSet));
            
            playerInstance.SetCardIdSet(childCardIdSet);

            // Copy data from HeroDefinition to UnitStats
            playerInstance.UnitStats.ResetFromDefinition(heroDefinition.HeroStatsDefinition);

            // Level 1 is built after the stats are reset from the definition, and gear bonuses are
            // reapplied only after that.
            UnitStatsBuillder.BuildByLevel(playerInstance.UnitStats, 1);

            PlayerGearInventoryController gearInventoryController = playerInstance.GearInventoryController;
            if (gearInventoryController != null)
            {
                gearInventoryController.ReapplyAllBonuses();
            }

            UnitStatsBuillder.GrantModifiedMaxHeadroom(playerInstance.UnitStats);
        }
    }
}
