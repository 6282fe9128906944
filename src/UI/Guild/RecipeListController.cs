/*
 * Keeps one slot per recipe in the crafting logic's available set, destroying and respawning them
 * all whenever that set changes. Subscription happens in OnEnable when GlobalManager already
 * exists, otherwise in Start, and the _subscribed flag keeps the two from subscribing twice.
 * Clicks on any slot are re-raised through OnRecipeSlotClicked.
 */
using System;
using System.Collections.Generic;
using Guild.Alchemy;
using Managers;
using UnityEngine;

namespace UI.Guild
{
    /// <summary>
    /// Builds one RecipeListSlot per recipe currently available to the Alchemist and hands clicked
    /// recipes up to whoever consumes them. Rebuilds whenever the available-recipe set changes.
    /// </summary>
    public class RecipeListController : MonoBehaviour
    {
        [SerializeField] private RectTransform _slotArea;
        [SerializeField] private RecipeListSlotController _slotPrefab;

        private readonly List<RecipeListSlotController> _spawnedSlots = new();

        /// <summary>
        /// True while Refresh is hooked to OnAvailableRecipesChanged; cleared on disable so the
        /// next enable subscribes again.
        /// </summary>
        private bool _subscribed;

        public event Action<RecipeDefinition> OnRecipeSlotClicked;

        private void OnEnable()
        {
            if (GlobalManager.Instance != null)
            {
                SubscribeAndRefresh();
            }
        }

        /// <summary>
        /// Covers a first enable that happened before GlobalManager existed.
        /// </summary>
        private void Start()
        {
            if (!_subscribed)
            {
                SubscribeAndRefresh();
            }
        }

        private void OnDisable()
        {
            if (_subscribed && GlobalManager.Instance != null)
            {
                GlobalManager.AlchemyCraftingLogic.OnAvailableRecipesChanged -= Refresh;
            }

            _subscribed = false;
        }

        private void SubscribeAndRefresh()
        {
            GlobalManager.AlchemyCraftingLogic.OnAvailableRecipesChanged += Refresh;
            _subscribed = true;
            Refresh();
        }

        private void Refresh()
        {
            foreach (var slot in _spawnedSlots)
            {
                if (slot != null)
                {
                    Destroy(slot.gameObject);
                }
            }
            _spawnedSlots.Clear();

            foreach (RecipeDefinition recipe in GlobalManager.AlchemyCraftingLogic.AvailableRecipes)
            {
                RecipeListSlotController slot = Instantiate(_slotPrefab, _slotArea);
                // The lambda reads OnRecipeSlotClicked at click time, so listeners added after the
                // slots were built still receive clicks.
                slot.Setup(recipe, clickedRecipe => OnRecipeSlotClicked?.Invoke(clickedRecipe));
                _spawnedSlots.Add(slot);
            }
        }
    }
}
