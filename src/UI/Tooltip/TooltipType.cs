/*
 * Tooltip kinds; Generic is zero and therefore the default.
 */
namespace UI.Tooltip
{
    public enum TooltipType
    {
        Generic,
        CardIcon,
        ItemIcon,
        GameEntity,
    }
}
