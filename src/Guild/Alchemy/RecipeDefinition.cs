using System.Collections.Generic;
using UnityEngine;

namespace Guild.Alchemy
{
    /// <summary>
    /// Data definition for one craftable alchemy recipe: the resources it consumes, the
    /// single item it deposits on success, how long it takes to brew, and the display
    /// keys for its name and description.
    /// </summary>
    [CreateAssetMenu(menuName = "NordetraAssets/Recipe")]
    public class RecipeDefinition : ScriptableObject
    {
        /// <summary>
        /// Stable id — the identity used for saves, unlocks and telemetry. Must be
        /// unique across all recipe assets (checked when the alchemy logic loads).
        /// </summary>
        public Enums.RecipeId Id;

        /// <summary>Every resource needed before this recipe can be crafted.</summary>
        public List<RecipeIngredient> Ingredients = new();

        /// <summary>The item this recipe deposits on success.</summary>
        public RecipeIngredient Outcome;

        /// <summary>Display key for the recipe's name.</summary>
        public string NameKey;

        /// <summary>Display key for the recipe's description.</summary>
        public string DescriptionKey;

        /// <summary>How long the craft takes. Not used by TryCraft, which deposits
        /// immediately.</summary>
        public float CraftTimeSeconds;

        /// <summary>Plays when the craft succeeds. Optional — unset recipes use the
        /// alchemy manager's shared cue; the clip rides the manager cue's settings
        /// (volume, mixer group, debounce).</summary>
        public AudioClip CraftSuccessSound;

        /// <summary>True for recipes the player starts with — the alchemy manager
        /// adds these on account load (also to saves made before they existed).
        /// False recipes stay unavailable until they are added explicitly.</summary>
        public bool AvailableByDefault;
    }
}
