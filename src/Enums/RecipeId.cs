/*
 * Recipe identities grouped by thousands, with RECIPE_NONE at zero; the values do not line up with
 * ItemId, for example dust is 1000 here and 2001 there.
 */
namespace Enums
{
    public enum RecipeId
    {
        RECIPE_NONE = 0,

        RECIPE_RED_CRYSTAL_DUST = 1000,
        RECIPE_GEM_POWDER = 1001,
        RECIPE_AZURE_CRYSTAL_DUST = 1002,

        RECIPE_WAYGATE_STONE = 2000,

        RECIPE_LIFESTONE = 3000,
        RECIPE_ACTIONSTONE = 3001,

        RECIPE_IRON_PASSE_PARTOUT = 4000,
        RECIPE_SILVER_PASSE_PARTOUT = 4001,
        RECIPE_GOLDEN_PASSE_PARTOUT = 4002,
    }
}
