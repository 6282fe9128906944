using System.Collections.Generic;
using UnityEngine;

namespace Guild.Alchemy
{
    /// <summary>
    /// The player-facing root of the alchemy feature: owns the set of recipes the
    /// player has unlocked and gates/performs crafting against the shared item
    /// stock. A recipe is paid entirely in item ingredients. Unlocked recipes are
    /// written to the account data just before it is saved.
    /// </summary>
    public class AlchemyCraftingLogic : MonoBehaviour
    {
        /// <summary>
        /// Fired whenever the set of available recipes changes (a recipe unlocked or
        /// the list rebuilt after a load).
        /// </summary>
        public event System.Action OnAvailableRecipesChanged;

        /// <summary>
        /// Owned recipes in unlock order, each at most once: restored ids come first, then missing
        /// defaults in id order, then runtime unlocks. This order is the order saved.
        /// </summary>
        private readonly List<RecipeDefinition> _availableRecipes = new();
        // All recipe assets, discovered from the Resources/Alchemy folder, keyed by
        // their stable id — rebuilt on every Awake.
        private readonly Dictionary<Enums.RecipeId, RecipeDefinition> _recipeIndex = new();
        private const string RecipeResourcesFolder = "Alchemy";
        /// <summary>
        /// Stays false until the first account load, so a save fired earlier leaves the stored
        /// recipe list untouched.
        /// </summary>
        private bool _recipesLoaded;
        // One generated cue per distinct recipe success clip (see
        // PlayCraftSuccessSound), so the recipe's own clip can ride SoundPlayer's
        // playback through a cue made of it — one cue per clip instead of one per craft.
        private readonly Dictionary<AudioClip, Sound.SoundCue> _recipeCues = new();

        [SerializeField] Sound.SoundCue _craftSuccessCue;

        public IReadOnlyList<RecipeDefinition> AvailableRecipes => _availableRecipes;

        private void Awake()
        {
            // Built before subscribing, so a load that arrives later can resolve saved ids against
            // a full index.
            BuildRecipeIndex();

            // These are static events, so they are unsubscribed in OnDestroy; without that a
            // destroyed manager would still be called on every load and save.
            Player.AccountData.OnLoaded += OnAccountDataLoaded;
            Player.AccountData.OnBeforeSave += OnAccountDataBeforeSave;
        }

        private void BuildRecipeIndex()
        {
            _recipeIndex.Clear();

            RecipeDefinition[] allRecipes = Resources.LoadAll<RecipeDefinition>(RecipeResourcesFolder);
            foreach (RecipeDefinition recipe in allRecipes)
            {
                // Id None is the unset value and cannot be saved or looked up, so such assets are
                // never indexed.
                if (recipe.Id == Enums.RecipeId.RECIPE_NONE)
                {
                    Debug.LogError($"ALCHEMY : Recipe '{recipe.name}' has no RecipeId and was skipped.", recipe);
                    continue;
                }
                // The first asset found with an id wins. Later duplicates are logged and left out,
                // so one id never resolves to two assets.
                if (_recipeIndex.TryGetValue(recipe.Id, out RecipeDefinition existing))
                {
                    Debug.LogError($"ALCHEMY : Recipes '{existing.name}' and '{recipe.name}' share RecipeId {recipe.Id} — ids must be unique.", recipe);
                    continue;
                }
                _recipeIndex[recipe.Id] = recipe;
            }

            Debug.Log($"ALCHEMY : Loaded {_recipeIndex.Count} recipe definitions out of {allRecipes.Length} assets in Resources/{RecipeResourcesFolder}");
        }

        /// <summary>A recipe by id, whether owned or not. Null if the id is unknown.</summary>
        public RecipeDefinition GetRecipe(Enums.RecipeId recipeId)
        {
            _recipeIndex.TryGetValue(recipeId, out RecipeDefinition recipe);
            return recipe;
        }

        private void OnDestroy()
        {
            Player.AccountData.OnLoaded -= OnAccountDataLoaded;
            Player.AccountData.OnBeforeSave -= OnAccountDataBeforeSave;
        }

        private void OnAccountDataLoaded()
        {
            var accountData = Managers.GlobalManager.GameContext.AccountData;

            // Cleared so that a second load replaces the list instead of appending to it.
            _availableRecipes.Clear();
            if (accountData.HasUnlockedRecipes)
            {
                RestoreRecipes(accountData.UnlockedRecipeIds);
            }
            // Runs after the restore, so defaults already in the save keep their saved place and
            // only new ones are appended.
            AddMissingDefaultRecipes();
            _recipesLoaded = true;

            // Fires even when nothing changed, so listeners always rebuild after a load.
            OnAvailableRecipesChanged?.Invoke();
        }

        private void OnAccountDataBeforeSave()
        {
            // Over-writing the save file with an empty list before the corresponding file
            // was read yet would erase everything.
            if (!_recipesLoaded)
            {
                return;
            }

            var recipeIds = new List<Enums.RecipeId>(_availableRecipes.Count);
            foreach (var recipe in _availableRecipes)
            {
                // Only assets added directly through AddRecipe(RecipeDefinition) can reach this
                // point with id None, because indexed assets never carry it.
                if (recipe.Id == Enums.RecipeId.RECIPE_NONE)
                {
                    Debug.LogError($"ALCHEMY : Recipe '{recipe.name}' has no RecipeId and cannot be saved — assign one on the asset.", this);
                    continue;
                }
                recipeIds.Add(recipe.Id);
            }

            Managers.GlobalManager.GameContext.AccountData.SetUnlockedRecipeIds(recipeIds);
        }

        private void RestoreRecipes(IReadOnlyList<Enums.RecipeId> recipeIds)
        {
            foreach (Enums.RecipeId recipeId in recipeIds)
            {
                RecipeDefinition recipe = GetRecipe(recipeId);
                if (recipe == null)
                {
                    Debug.LogWarning($"ALCHEMY : Saved recipe '{recipeId}' has no asset in Resources/{RecipeResourcesFolder} and was dropped.", this);
                    continue;
                }
                // A save that lists the same id twice still gives a single entry.
                if (!_availableRecipes.Contains(recipe))
                {
                    _availableRecipes.Add(recipe);
                }
            }
        }

        /// <summary>
        /// Recipes marked AvailableByDefault are added at load whenever they are not
        /// in the list yet, so newly shipped defaults reach existing saves too (the
        /// next save keeps them in the list).
        /// </summary>
        private void AddMissingDefaultRecipes()
        {
            // Iterated in id order so defaults are added in the same order on every
            // load, never in dictionary order.
            var recipeIds = new List<Enums.RecipeId>(_recipeIndex.Keys);
            // Sorting an enum orders by its underlying value, so the order does not depend on
            // dictionary enumeration.
            recipeIds.Sort();

            foreach (Enums.RecipeId recipeId in recipeIds)
            {
                RecipeDefinition recipe = _recipeIndex[recipeId];
                if (!recipe.AvailableByDefault || _availableRecipes.Contains(recipe))
                {
                    continue;
                }
                _availableRecipes.Add(recipe);
            }
        }

        /// <summary>
        /// Unlocks a recipe, making it available to craft right away. Ignored when
        /// unset or already available.
        /// </summary>
        public void AddRecipe(RecipeDefinition recipe)
        {
            // Identity is the asset reference, not the id. Two distinct assets with the same id
            // would both be added.
            if (recipe == null || _availableRecipes.Contains(recipe)) { return; }
            _availableRecipes.Add(recipe);
            OnAvailableRecipesChanged?.Invoke();
        }

        /// <summary>
        /// Unlocks a recipe by its id. Unknown ids are logged, already-owned ones
        /// are ignored.
        /// </summary>
        public void AddRecipe(Enums.RecipeId recipeId)
        {
            RecipeDefinition recipe = GetRecipe(recipeId);
            if (recipe == null)
            {
                Debug.LogError($"ALCHEMY : Cannot add recipe {recipeId} — no such recipe in Resources/{RecipeResourcesFolder}.", this);
                return;
            }
            AddRecipe(recipe);
        }

        public bool IsRecipeAvailable(Enums.RecipeId recipeId)
        {
            foreach (var recipe in _availableRecipes)
            {
                if (recipe.Id == recipeId) { return true; }
            }
            return false;
        }

        /// <summary>
        /// How much of the ingredient's item the player currently has in stock
        /// (0 when the ingredient has no item).
        /// </summary>
        public int GetOwnedQuantity(RecipeIngredient ingredient)
        {
            // A null item counts as zero held. HasIngredient then passes only when the required
            // quantity is zero or less.
            if (ingredient.Item == null) { return 0; }
            return Managers.GlobalManager.GuildLogic.GetItemQuantity(ingredient.Item.Id);
        }

        /// <summary>True when the player holds at least the required quantity of the
        /// ingredient's item.</summary>
        public bool HasIngredient(RecipeIngredient ingredient)
        {
            return GetOwnedQuantity(ingredient) >= ingredient.Quantity;
        }

        /// <summary>True when every ingredient is held and the recipe has an outcome
        /// item to deposit that is not spendable XP.</summary>
        public bool CanCraft(RecipeDefinition recipe)
        {
            // With no outcome item there would be nothing to deposit, so the ingredients are never
            // spent.
            if (recipe == null || recipe.Outcome.Item == null) { return false; }
            if (recipe.Outcome.Item.IsSpendableXp) { return false; }

            // An empty ingredient list passes this check, so the recipe crafts for free.
            foreach (var ingredient in recipe.Ingredients)
            {
                if (!HasIngredient(ingredient)) { return false; }
            }
            return true;
        }

        /// <summary>Performs the craft: spends every ingredient's item and deposits the
        /// outcome's item into the shared stock. The outcome is immediate
        /// (CraftTimeSeconds is not used).</summary>
        public bool TryCraft(RecipeDefinition recipe)
        {
            // Every ingredient is checked up front, so partial spending happens only if the stock
            // changes between the check and the spend.
            if (!CanCraft(recipe)) { return false; }

            // Spending comes before depositing. An outcome item that is also an ingredient is
            // drawn down first and then added back.
            ConsumeIngredients(recipe);
            DepositOutcome(recipe);
            // The craft count is always 1 per call. SpentXp counts XP items among the ingredients,
            // not the outcome.
            Telemetry.TelemetryManager.RecordCraft(recipe.Id, 1, recipe.Outcome.Quantity, SpentXp(recipe));
            PlayCraftSuccessSound(recipe);
            return true;
        }

        /// <summary>Plays the recipe's own success clip (falling back to the
        /// manager's cue when unset). The clip is wrapped into a cue derived from
        /// the fallback, cached per distinct clip, so recipes sharing a clip share
        /// one cue.</summary>
        private void PlayCraftSuccessSound(RecipeDefinition recipe)
        {
            if (recipe.CraftSuccessSound == null)
            {
                // A null fallback cue is passed straight to SoundPlayer.
                Sound.SoundPlayer.Play(_craftSuccessCue, this);
                return;
            }

            Sound.SoundPlayer.Play(ResolveRecipeCue(recipe.CraftSuccessSound, _craftSuccessCue), this);
        }

        /// <summary>The recipe's cue: a cached cue carrying the recipe's clip and
        /// the template's other settings (volume, pitch variation, debounce,
        /// duplicates, mixer group).</summary>
        private Sound.SoundCue ResolveRecipeCue(AudioClip recipeClip, Sound.SoundCue template)
        {
            // The cache is keyed by clip only, so the template settings read at first use stay
            // fixed for that clip even if the fallback cue changes later.
            if (_recipeCues.TryGetValue(recipeClip, out var cachedCue))
            {
                return cachedCue;
            }

            var cue = new Sound.SoundCue { Clip = recipeClip };
            // Without a template the cue keeps SoundCue's own defaults, apart from the clip.
            if (template != null)
            {
                cue.Volume = template.Volume;
                cue.PitchVariation = template.PitchVariation;
                cue.DebounceSeconds = template.DebounceSeconds;
                cue.AllowDuplicates = template.AllowDuplicates;
                cue.MixerGroup = template.MixerGroup;
            }
            _recipeCues[recipeClip] = cue;
            return cue;
        }

        /// <summary>Spendable XP a craft consumes, for telemetry.</summary>
        private static int SpentXp(RecipeDefinition recipe)
        {
            int total = 0;
            foreach (var ingredient in recipe.Ingredients)
            {
                if (ingredient.Item != null && ingredient.Item.IsSpendableXp)
                {
                    // Only quantities are summed. For example, ingredients of 3 XP and 2 XP plus 5
                    // herbs give 5.
                    total += ingredient.Quantity;
                }
            }
            return total;
        }

        private void ConsumeIngredients(RecipeDefinition recipe)
        {
            // Shared stock: every ingredient draws down the item's stock.
            foreach (var ingredient in recipe.Ingredients)
            {
                // A failed spend is logged and the craft still continues: the outcome is deposited
                // and the method returns true.
                if (!Managers.GlobalManager.GuildLogic.SpendItem(ingredient.Item.Id, ingredient.Quantity))
                {
                    Debug.LogError($"ALCHEMY : Failed to spend {ingredient.Quantity}x {ingredient.Item.name} while crafting {recipe.name}.", this);
                }
            }
        }

        private void DepositOutcome(RecipeDefinition recipe)
        {
            // Deposited by item id — the same stock the ingredients were drawn from.
            Managers.GlobalManager.GuildLogic.AddItem(recipe.Outcome.Item.Id, recipe.Outcome.Quantity);
        }
    }
}
