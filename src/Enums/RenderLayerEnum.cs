/*
 * Render layers with implicit values, NONE 0 through HIGHLIGHT_GREEN 7, in declaration order.
 */
namespace Enums {
    public enum RenderLayerEnum {
        NONE = 0,
        DEFAULT,
        LIGHTED,
        FILL_DISABLED,
        FILL_HIGHLIGHTED,
        FILL_BARS,
        HIGHLIGHT_YELLOW,
        HIGHLIGHT_GREEN,
    }
}
