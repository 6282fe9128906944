using UnityEngine;

namespace UI.Tooltip
{
    // Entity tooltip panel that also fills an optional EntityInfoView with the hovered entity.
    public class TooltipControllerGameEntity : TooltipController
    {
        [SerializeField]
        private EntityInfoView _entityInfoView;

        public override void SetData(TooltipDataAdapter dataAdapter)
        {
            base.SetData(dataAdapter);

            if (_entityInfoView == null)
            {
                return;
            }

            // Any other adapter type passes null, which clears the view.
            _entityInfoView.SetEntity((dataAdapter as TooltipDataAdapterGameEntity)?.GameEntity);
        }
    }
}
