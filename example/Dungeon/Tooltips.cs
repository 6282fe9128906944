// The scene's tooltips: TooltipManager on the canvas with the tooltip an inventory slot shows for its item (its
// name, description and icon), hidden until a trigger shows it.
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
            var item = Node("ItemTooltip", manager.transform, typeof(TooltipController));
            var controller = Get<TooltipController>(item);
            Set(controller, "_tooltipName", Text("Name", item.transform));
            Set(controller, "_tooltipText", Text("Text", item.transform));
            Set(controller, "_illustrationImage", Get<Image>(Node("Illustration", item.transform, typeof(Image))));
            Set(controller, "_familyText", Text("Family", item.transform));
            item.SetActive(false);
            Set(Get<TooltipManager>(manager), "_itemIconTooltipController", controller);
        }
    }
}
