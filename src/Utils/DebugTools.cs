/*
 * Debug actions that reach the global managers directly to change keys, action points, dungeon
 * level, health, the hand, the dungeon deck, experience, objectives and board layout. The class
 * holds no state, so each public method stands alone. Many forward a single call, while
 * AddActionPoints and DrawACard first make room, raising the cap or dropping a card, before the
 * forwarded call.
 */
using Combat;
using Enums;
using Events;
using Managers;
using UnityEngine;

namespace Utils
{
  public class DebugTools : MonoBehaviour
  {
    public void AddKey()
    {
      GlobalManager.GameContext.PlayerInstance.AddResource(ResourceTypeEnum.IRON_KEYS, 1);
      GlobalManager.GameContext.PlayerInstance.AddResource(ResourceTypeEnum.SILVER_KEYS, 1);
      GlobalManager.GameContext.PlayerInstance.AddResource(ResourceTypeEnum.GOLDEN_KEYS, 1);
    }

    public void AddActionPoints(int amount)
    {
      if (amount > 0)
      {
        Player.PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
        // The cap is raised by the overshoot first: with 3 points, a max of 5 and 4 added, 3+4-5 =
        // 2, so the max becomes 7 before the add.
        int ptsToMax = playerInstance.GetActionPoints() + amount - playerInstance.GetCurrentActionPointMax();
        if (ptsToMax > 0)
        {
          playerInstance.AddCurrentActionPointMax(ptsToMax);
        }

        playerInstance.AddActionPoints(amount);
      }
      else
      {
        // Zero or negative amounts are negated for SpendActionPoints, so -2 spends 2.
        GlobalManager.GameContext.PlayerInstance.SpendActionPoints(-amount);
      }
    }

    public void AddDungeonLevel(int amount)
    {
      if (amount > 0)
      {
        GlobalManager.GameContext.IncrementDungeonLevel(amount);
      }
      else
      {
        GlobalManager.GameContext.IncrementDungeonLevel(-amount);
      }
    }

    public void DamagePlayer(int amount)
    {
      CombatLogic.InflictsDamage(
        new Damage(DamageTypeEnum.PHYSICAL, amount, DamageEventSourceEnum.CARDS),
        GlobalManager.GameContext.PlayerInstance);
    }

    public void HealPlayer(int amount)
    {
      HealingLogic.HealUnit(GlobalManager.GameContext.PlayerInstance, amount);
    }

    public void RefreshPlayerHand()
    {
      // Rebuilds the deck from the player's card set before dealing a fresh hand.
      GlobalManager.PlayerDeckManager.Initialize(GlobalManager.GameContext.PlayerInstance.CardSet);
      GlobalManager.PlayerDeckManager.PrepareHand();
    }

    public void DrawACard()
    {
      // A full hand loses its first card before another is turned.
      if (GlobalManager.PlayerDeckManager.HandIsFull())
      {
        GlobalManager.PlayerDeckManager.RemoveFirstCard();
      }

      GlobalManager.PlayerDeckManager.TurnOneCard();
    }

    public void DropACard()
    {
      GlobalManager.PlayerDeckManager.RemoveFirstCard();
    }

    public void RefreshDungeonCard()
    {
      // Empties the dungeon deck, then turns one card.
      GlobalManager.DungeonDeckManager.ClearDeck();
      GlobalManager.DungeonDeckManager.TurnOneCard();
    }

    public void AddXP(int amount)
    {
      GlobalManager.ExperienceManager.AddExperience(amount);
    }

    public void CompleteLevel()
    {
      GlobalManager.GameObjectiveSystem.SetObjectivesAsAchived();
    }

    public void ShiftDungeonSouth()
    {
      ShiftDungeon(TileRotationEnum.S);
    }
    
    public void ShiftDungeonWest()
    {
      ShiftDungeon(TileRotationEnum.W);
    }

    /// <summary>
    /// Both shift buttons pass their compass rotation to the board controller.
    /// </summary>
    private void ShiftDungeon(TileRotationEnum rotationEnum)
    {
      GlobalManager.DungeonBoardController.ShiftDungeon(rotationEnum);
    }
  }
}
