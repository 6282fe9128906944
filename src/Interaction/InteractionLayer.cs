using System;
using System.Collections.Generic;
using Enums;

namespace Interaction
{
    /// <summary>
    /// The suppression authority for <see cref="InteractionCategoryEnum"/> categories.
    /// </summary>
    /// <remarks>
    /// Contributions are keyed by owner rather than held as a boolean, so two
    /// overlapping contributors cannot undo one another's suppression by withdrawing
    /// in either order.
    /// </remarks>
    public static class InteractionLayer
    {
        private static readonly Dictionary<object, InteractionCategoryEnum> _contributions =
            new Dictionary<object, InteractionCategoryEnum>();

        private static InteractionCategoryEnum _suppressed = InteractionCategoryEnum.NONE;

        /// <summary>
        /// Raised only when the combined mask actually changes, not on every Suppress or Withdraw
        /// call.
        /// </summary>
        public static event Action<InteractionCategoryEnum> OnSuppressionChanged;

        public static InteractionCategoryEnum SuppressedCategories => _suppressed;

        /// <summary>
        /// Records that <paramref name="owner"/> wants <paramref name="categories"/>
        /// suppressed, replacing any earlier contribution of the same owner. NONE
        /// withdraws the owner's contribution.
        /// </summary>
        public static void Suppress(object owner, InteractionCategoryEnum categories)
        {
            // Contributions are keyed by owner, so a null owner could never be withdrawn later.
            if (owner == null)
            {
                UnityEngine.Debug.LogError(
                    "INTERACTION LAYER : Suppress called with no owner - the contribution "
                  + "could never be withdrawn.");
                return;
            }

            if (categories == InteractionCategoryEnum.NONE)
            {
                Withdraw(owner);
                return;
            }

            // A repeated call by the same owner replaces its earlier contribution rather than
            // adding to it.
            _contributions[owner] = categories;
            Recompute();
        }

        /// <summary>
        /// Removes whatever <paramref name="owner"/> contributed, leaving contributions
        /// from anyone else untouched.
        /// </summary>
        public static void Withdraw(object owner)
        {
            if (owner == null || !_contributions.Remove(owner))
            {
                return;
            }

            Recompute();
        }

        public static bool IsSuppressed(InteractionCategoryEnum category)
        {
            // NONE describes an unclassified surface, which is never suppressed.
            if (category == InteractionCategoryEnum.NONE)
            {
                return false;
            }

            // Any overlapping bit counts as suppressed. A combined category value is suppressed
            // when any one of its flags is.
            return (_suppressed & category) != 0;
        }

        /// <summary>
        /// Withdraws every contribution.
        /// </summary>
        public static void Clear()
        {
            if (_contributions.Count == 0)
            {
                return;
            }

            _contributions.Clear();
            Recompute();
        }

        /// <summary>
        /// Recomputes the suppressed categories from the contribution set and publishes the change.
        /// </summary>
        private static void Recompute()
        {
            // The result is the union of all owners' contributions. Example: A contributing X and
            // B contributing X|Y gives X|Y, and after B withdraws it is X.
            InteractionCategoryEnum suppressed = InteractionCategoryEnum.NONE;

            foreach (InteractionCategoryEnum contribution in _contributions.Values)
            {
                suppressed |= contribution;
            }

            if (suppressed == _suppressed)
            {
                return;
            }

            _suppressed = suppressed;
            OnSuppressionChanged?.Invoke(_suppressed);
        }
    }
}
