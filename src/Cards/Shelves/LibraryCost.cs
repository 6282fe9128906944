using System;
using System.Collections.Generic;
using Enums;
using Guild.Alchemy;
using UnityEngine;

namespace Cards.Shelves
{
    /// <summary>
    /// What a library operation costs: a list of items and how many of each, paid from the guild's stock.
    /// </summary>
    /// <remarks>
    /// A given item may appear more than once; its quantities are summed when the cost is paid.
    /// </remarks>
    [Serializable]
    public class LibraryCost
    {
        /// <summary>
        /// The items of the cost and their quantities.
        /// </summary>
        public IReadOnlyList<RecipeIngredient> Entries => Ingredients ?? (IReadOnlyList<RecipeIngredient>)Array.Empty<RecipeIngredient>();

        /// <summary>
        /// The ingredients of the cost.
        /// </summary>
        public List<RecipeIngredient> Ingredients = new List<RecipeIngredient>();

        /// <summary>True when the cost requires at least one item.</summary>
        public bool IsSet
        {
            get
            {
                // A null list counts as an empty cost, the same as GetTotals.
                if (Ingredients == null)
                    return false;
                foreach (RecipeIngredient ingredient in Ingredients)
                {
                    // Entries with no item or a quantity of zero or less are ignored, so a list
                    // made only of those is still unset.
                    if (ingredient.Item != null && ingredient.Quantity > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The cost as <c>(item, total quantity)</c> pairs, the repeats of an item added together, in the
        /// order each appears.
        /// </summary>
        public List<(ItemId item, int quantity)> GetTotals()
        {
            List<(ItemId item, int quantity)> totals = new List<(ItemId item, int quantity)>();
            if (Ingredients == null)
                return totals;

            foreach (RecipeIngredient ingredient in Ingredients)
            {
                if (ingredient.Item == null || ingredient.Quantity <= 0)
                    continue;

                // A linear search per entry; item lists are short, and it keeps the totals in the
                // order each item first appears.
                int index = totals.FindIndex(total => total.item == ingredient.Item.Id);
                if (index < 0)
                    totals.Add((ingredient.Item.Id, ingredient.Quantity));
                else
                    totals[index] = (ingredient.Item.Id, totals[index].quantity + ingredient.Quantity);
            }
            return totals;
        }

        /// <summary>An empty cost — no items.</summary>
        public LibraryCost() { }
    }
}
