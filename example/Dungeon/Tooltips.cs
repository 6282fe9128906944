// The scene's tooltips: TooltipManager on the canvas with its panels, each hidden until a trigger shows it: the
// tooltip an inventory slot shows for its item (its name, description and icon), the generic one a UI element shows
// (a name and a text), the one a tile card's encounter icon shows, and the one a game entity on the board shows.
using UI.Tooltip;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    static class Tooltips
    {
        public static void Build(GameObject canvas)
        {
            var manager = Node("Tooltips", canvas.transform, typeof(TooltipManager));
            var controller = Panel<TooltipController>("ItemTooltip", manager.transform);
            Set(controller, "_illustrationImage", Get<Image>(Node("Illustration", controller.transform, typeof(Image))));
            Set(controller, "_familyText", Text("Family", controller.transform));
            Set(Get<TooltipManager>(manager), "_itemIconTooltipController", controller);
            Set(Get<TooltipManager>(manager), "_genericTooltipController", Panel<TooltipController>("GenericTooltip", manager.transform));
            Set(Get<TooltipManager>(manager), "_cardIconTooltipController", Panel<TooltipController>("EncounterTooltip", manager.transform));
            Set(Get<TooltipManager>(manager), "_gameEntityTooltipController", Panel<TooltipControllerGameEntity>("EntityTooltip", manager.transform));
        }

        static T Panel<T>(string name, Transform manager) where T : TooltipController
        {
            var panel = Node(name, manager, typeof(T));
            Set(Get<T>(panel), "_tooltipName", Text("Name", panel.transform));
            Set(Get<T>(panel), "_tooltipText", Text("Text", panel.transform));
            panel.SetActive(false);
            return Get<T>(panel);
        }
    }
}
