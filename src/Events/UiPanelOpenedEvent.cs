/*
 * Payload for an opened UI panel, identified by its interaction category rather than by the panel
 * itself.
 */
using Enums;

namespace Events
{
    public struct UiPanelOpenedEvent
    {
        private InteractionCategoryEnum _category;

        public InteractionCategoryEnum Category => _category;

        public UiPanelOpenedEvent(InteractionCategoryEnum category)
        {
            _category = category;
        }
    }
}
