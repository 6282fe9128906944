using GameEntities;
using UnityEngine;

namespace UI.Tooltip
{
    // GameEntity source for the tooltip pipeline. Unlike the other adapters this one is fed directly (via
    // SetGameEntity) rather than resolved through a controller hierarchy.
    public class TooltipDataAdapterGameEntity : TooltipDataAdapter
    {
        private GameEntity _gameEntity;
        public GameEntity GameEntity => _gameEntity;

        /// <summary>
        /// Every set refreshes immediately, so reading the properties right after always reflects
        /// this entity.
        /// </summary>
        public void SetGameEntity(GameEntity gameEntity)
        {
            _gameEntity = gameEntity;
            Refresh();
        }

        public override void Refresh()
        {
            // An entity with ShowTooltip off or an empty name is treated the same as no entity.
            if (_gameEntity == null || !_gameEntity.ShowTooltip || string.IsNullOrEmpty(_gameEntity.Name))
            {
                TooltipName = string.Empty;
                TooltipText = string.Empty;
                TooltipIllustration = null;
                _isDataValid = false;
            }
            else
            {
                // the localized name is colored by the entity's quality
                var colorName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_gameEntity.Name);
                colorName = Helpers.ItemQualityHelper.ColorName(
                    colorName,
                    Helpers.ItemQualityHelper.ResolveQuality(_gameEntity));

                TooltipName = colorName;
                TooltipText = Helpers.GameEntityText.ComposeDescription(_gameEntity);
                TooltipIllustration = _gameEntity.InventoryIconIllustration;
                _isDataValid = true;
            }
        }
    }
}
