using System;
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace Cards.Upgrades
{
    // Turns a card asset and an upgrade level into the card that level stands for:
    // a copy of the asset with the level's parameter changes and feature activations
    // written onto its components. The authored asset itself is never mutated.
    public static class CardUpgradeResolver
    {
        /// <summary>
        /// Keyed by card id and level, not by asset, so two assets sharing a card id share resolved
        /// copies.
        /// </summary>
        private static readonly Dictionary<(CardId id, int level), CardDefinition> Cache = new();

        // Clears the resolved copies cached per card and level.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            // Runs when a play session starts, so copies from an earlier session are not reused.
            Cache.Clear();
            _holder = null;
        }

        // The level actually used for the card, kept within its upgrade path.
        // Anything outside it falls back to the nearest end, and a missing card to level zero.
        public static int Clamp(CardDefinition baseDefinition, int level)
        {
            return baseDefinition != null ? Mathf.Clamp(level, 0, baseDefinition.MaxUpgradeLevel) : 0;
        }

        // The card a given level of a base card asset stands for.
        // Level zero is the asset as authored. Above it, the result is a cached copy with
        // the modifications of every level up to it written onto it.
        public static CardDefinition Resolve(CardDefinition baseDefinition, int level)
        {
            if (baseDefinition == null)
                return null;

            level = Clamp(baseDefinition, level);
            if (level == 0)
                return baseDefinition;

            var key = (baseDefinition.CardId, level);
            // A cached copy that Unity has since destroyed compares equal to null and is rebuilt.
            if (Cache.TryGetValue(key, out var resolved) && resolved != null)
                return resolved;

            var created = CreateResolvedCopy(baseDefinition, level, Holder());
            Cache[key] = created;
            return created;
        }

        // A copy of the base card with a level's modifications written onto it.
        //
        // The copy is made under an inactive parent, so its components never wake.
        public static CardDefinition CreateResolvedCopy(CardDefinition baseDefinition, int level, Transform inactiveParent)
        {
            // Instantiating under an inactive parent keeps Awake and OnEnable from running on the
            // copy.
            var copy = UnityEngine.Object.Instantiate(baseDefinition, inactiveParent);
            copy.name = $"{baseDefinition.name} (level {level})";
            // Marks the copy so its card face can show the level numeral.
            copy.ResolvedLevel = level;
            Apply(copy, level);
            return copy;
        }

        // The inactive, hidden folder the copies live under. It exists so each
        // instantiation has a parent to be inactive under.
        private static Transform _holder;

        private static Transform Holder()
        {
            if (_holder != null)
                return _holder;

            var holder = new GameObject("Resolved Card Definitions")
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            holder.SetActive(false);
            // DontDestroyOnLoad is only allowed in play mode; outside it, the folder just stays
            // hidden.
            if (Application.isPlaying)
                UnityEngine.Object.DontDestroyOnLoad(holder);
            _holder = holder.transform;
            return _holder;
        }

        private static void Apply(CardDefinition copy, int level)
        {
            // Levels are cumulative and applied in order, so an ADD at level 1 and a SET at level
            // 2 leave the SET value.
            for (var i = 1; i <= level; i++)
            {
                var upgradeLevel = copy.GetUpgradeLevel(i);
                if (upgradeLevel == null)
                    continue;

                foreach (var modification in upgradeLevel.Modifications)
                    ApplyModification(copy, i, modification);

                foreach (var activation in upgradeLevel.Features)
                    ApplyFeature(copy, i, activation);
            }
        }

        private static void ApplyModification(CardDefinition copy, int level, CardParameterModification modification)
        {
            if (modification == null || !IsOnCard(copy, modification.Target, level, modification.ToString()))
                return;

            // An unknown parameter name is logged and skipped, so the other changes at that level
            // still apply.
            if (!CardParameters.TryFind(modification.Target, modification.Parameter, out var parameter))
            {
                Debug.LogWarning(
                    $"CARD_UPGRADE : {copy.CardId} level {level}: {modification.Target.GetType().Name} declares no parameter '{modification.Parameter}'; skipped.");
                return;
            }

            // The new value goes through the parameter's setter, so a SET or ADD result below the
            // minimum is floored.
            parameter.Value = modification.Operation == CardParameterOperation.SET
                ? modification.Value
                : parameter.Value + modification.Value;
        }

        private static void ApplyFeature(CardDefinition copy, int level, CardFeatureActivation activation)
        {
            if (activation == null || !IsOnCard(copy, activation.Target, level, activation.ToString()))
                return;

            if (activation.Target is not ICardFeatureTarget target ||
                !Contains(target.SupportedFeatures, activation.Feature))
            {
                Debug.LogWarning(
                    $"CARD_UPGRADE : {copy.CardId} level {level}: {activation.Target.GetType().Name} does not support {activation.Feature}; skipped.");
                return;
            }

            // Only features the target lists as supported reach here.
            target.EnableFeature(activation.Feature);
        }

        // A change must target a component of the copy itself; one that names another
        // object would alter nothing the player plays.
        private static bool IsOnCard(CardDefinition copy, Component target, int level, string what)
        {
            if (target != null && target.gameObject == copy.gameObject)
                return true;

            Debug.LogWarning(
                $"CARD_UPGRADE : {copy.CardId} level {level}: '{what}' does not target a component of the card; skipped.");
            return false;
        }

        private static bool Contains(IReadOnlyCollection<CardFeature> features, CardFeature feature)
        {
            if (features == null)
                return false;

            foreach (var supported in features)
            {
                if (supported == feature)
                    return true;
            }

            return false;
        }
    }
}
