// The hub's alchemy: its tab and page, with the list of the recipes the guild knows (one slot a recipe, from the slot
// prefab) and the detail of the one clicked (its outcome, the ingredients' costs against the vault, and Craft), joined
// by GuildAlchemyController; also the cue AlchemyCraftingLogic plays when a craft succeeds.
using Guild.Alchemy;
using UI.Guild;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class AlchemySection
    {
        public static void Build(GameObject game, GameObject canvas)
        {
            Set(game.GetComponentInChildren<AlchemyCraftingLogic>(true), "_craftSuccessCue", DungeonAudio.Cue("Craft", "Ui"));

            var page = HubTabs.Add(canvas.transform, "Alchemy", "ui_hub_tab_alchemy");
            var recipes = Node("Recipes", page.transform, typeof(RecipeListController));
            Localized(Text("Title", recipes.transform), "ui_alchemy_recipes");
            Set(Get<RecipeListController>(recipes), "_slotArea", (RectTransform)Node("Slots", recipes.transform).transform);
            Set(Get<RecipeListController>(recipes), "_slotPrefab", Assets.Load<RecipeListSlotController>("Assets/UI/Guild/RecipeListSlot.json"));

            // Hidden until a recipe is clicked.
            var detail = Node("Detail", page.transform, typeof(RecipeDetailController));
            var controller = Get<RecipeDetailController>(detail);
            Set(controller, "_outcomeIconImage", Get<Image>(Node("Icon", detail.transform, typeof(Image))));
            Set(controller, "_outcomeQuantityText", Text("Quantity", detail.transform));
            Set(controller, "_nameText", Text("Name", detail.transform));
            Set(controller, "_familyText", Text("Family", detail.transform));
            Set(controller, "_descriptionText", Text("Description", detail.transform));
            Set(controller, "_costArea", (RectTransform)Node("Costs", detail.transform).transform);
            Set(controller, "_costWidgetPrefab", Assets.Load<CostWidgetController>("Assets/UI/Guild/CostWidget.json"));
            Set(controller, "_craftButton", Button("Craft", detail.transform, "ui_alchemy_craft"));
            detail.SetActive(false);

            var alchemy = page.AddComponent<GuildAlchemyController>();
            Set(alchemy, "_recipeListController", Get<RecipeListController>(recipes));
            Set(alchemy, "_recipeDetailController", controller);
        }
    }
}
