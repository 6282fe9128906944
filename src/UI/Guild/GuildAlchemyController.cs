/*
 * Opens the recipe detail when a slot in the recipe list is clicked.
 */
using Guild.Alchemy;
using UnityEngine;

namespace UI.Guild
{
    public class GuildAlchemyController : MonoBehaviour
    {
        [SerializeField] private RecipeListController _recipeListController;
        [SerializeField] private RecipeDetailController _recipeDetailController;

        private void Awake()
        {
            // The handler is added in Awake and removed in OnDestroy, so clicks reach it for the
            // object's whole life, active or not.
            _recipeListController.OnRecipeSlotClicked += ShowRecipeDetail;
        }

        private void OnDestroy()
        {
             _recipeListController.OnRecipeSlotClicked -= ShowRecipeDetail;
        }

        private void ShowRecipeDetail(RecipeDefinition recipe)
        {
            // The detail object is activated before Show is called on it.
            _recipeDetailController.gameObject.SetActive(true);
            _recipeDetailController.Show(recipe);
        }
    }
}
