/*
 * Subclass with no members, so it behaves as the generic highlight controller.
 */
using Game;

namespace Visual.ActionVisualControllers
{
    public class GenericSurfaceFillVisualController : GenericHighlightVisualController
    {
    }
}
