/*
 * One recipe ingredient, an item definition and its quantity, editable in the inspector.
 */
using Inventory;

namespace Guild.Alchemy
{
    [System.Serializable]
    public struct RecipeIngredient
    {
        public ItemDefinition Item;
        public int Quantity;
    }
}
