/*
 * Adds the card whose id is held in SelectedCardId through the player deck manager.
 */
using Enums;
using Managers;
using UnityEngine;

namespace Utils
{
  public class DebugDrawCard : MonoBehaviour
  {
    [HideInInspector] public CardId SelectedCardId;

    public void DrawSelectedCard()
    {
      GlobalManager.PlayerDeckManager.AddCardById(SelectedCardId);
    }
  }
}
