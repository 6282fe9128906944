/*
 * Plays a dragged dungeon spell card on the board tile this action is attached to, when the drag
 * is released. The tile position comes from the serialized DungeonTileController, and the spell is
 * cast on the controller stored in the board's grid at that position. Rejection reasons are
 * gathered as flags, and the play goes ahead only when none are set. After Play, the card is
 * consumed.
 */
using Cards;
using DungeonTiles;
using Enums;
using Game;
using Managers;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionPlayDungeonSpellCard : Action
    {
        [SerializeField]
        private DungeonTileController _dungeonTileController;

        public override bool IsCardPlayAction { get { return true; } }

        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            return GetCustomRejectionReasons(gameState) == CardPlayRejectionReasonEnum.NONE;
        }

        protected override CardPlayRejectionReasonEnum GetCustomRejectionReasons(GameContext gameState)
        {
            if (!gameState.IsDraggingOngoing() || gameState.DraggingEntityType != EntityTypeEnum.DUNGEON_SPELL_CARD)
            {
                return CardPlayRejectionReasonEnum.NOT_APPLICABLE_ENTITY;
            }

            DungeonSpellCard dungeonSpellCard = GetDungeonSpellCard(gameState);
            if (dungeonSpellCard == null)
            {
                return CardPlayRejectionReasonEnum.CARD_COMPONENT_MISSING;
            }

            CardPlayRejectionReasonEnum rejectionReasons = CardPlayRejectionReasonEnum.NONE;

            // The spell needs an occupied tile, so a free position is itself a rejection reason.
            if (GlobalManager.DungeonBoardController.TileIsFree(_dungeonTileController.Position))
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.TILE_IS_FREE;
            }

            if (!dungeonSpellCard.PlayerHasResourceToCast())
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.INSUFFICIENT_RESOURCE;
            }

            // The grid is read only for an occupied position, so an empty tile never reaches the
            // cast check. For example, a free tile with enough resource returns TILE_IS_FREE
            // alone.
            if (!rejectionReasons.HasFlag(CardPlayRejectionReasonEnum.TILE_IS_FREE))
            {
                DungeonTileController targetTileController = GlobalManager.DungeonBoardController.DungeonGrid[_dungeonTileController.Position];
                if (!dungeonSpellCard.CanBeCasted(targetTileController))
                {
                    rejectionReasons |= CardPlayRejectionReasonEnum.INVALID_CAST_TARGET;
                }
            }

            return rejectionReasons;
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            // Rejections are re-evaluated on each event, and only RELEASE plays the card. The grid
            // entry is read again at play time.
            if (!IsAllowedCustomLogic(gameState) || !interactionEventEnum.Equals(InteractionEventEnum.RELEASE)) return;

            DungeonSpellCard dungeonSpellCard = GetDungeonSpellCard(gameState);
            dungeonSpellCard.Play(GlobalManager.DungeonBoardController.DungeonGrid[_dungeonTileController.Position]);
            dungeonSpellCard.ConsumeCardOnPlay();

            Debug.Log("DungeonSpellCard played");
        }

        private DungeonSpellCard GetDungeonSpellCard(GameContext gameState)
        {
            DungeonSpellCard dungeonSpellCard;
            if (!gameState.DraggingEntityObject.TryGetComponent(out dungeonSpellCard))
            {
                Debug.LogError("DungeonSpellCard type object is missing DungeonSpellCard component");
                return null;
            }

            return dungeonSpellCard;
        }
    }
}
