using System;
using UnityEngine;

namespace Tutorial.Conditions
{
    /// <summary>
    /// One checkable fact the tutorial can wait for: a button press, a card played, a phase entered.
    ///
    /// A condition is a serializable data object on a step, not a component - there can be any number of
    /// them on one step.
    ///
    /// The contract is deliberately small: subscribe, unsubscribe and count. How a condition listens is
    /// its own business.
    /// </summary>
    [Serializable]
    public abstract class TutorialCondition
    {
        [Tooltip("How many matching events are needed. 1 is the ordinary case; 3 means the step wants " +
                 "the player to do it three times.")]
        [SerializeField] protected int _repetitionCount = 1;

        [NonSerialized] protected int _matchCount;

        [NonSerialized] private Action _onMatch;
        [NonSerialized] private bool _subscribed;

        /// Hooks the condition to its event source. Called once per activation of the owning step.
        protected abstract void OnSubscribe();

        /// Must release everything OnSubscribe took. Must be safe to call more than once.
        protected abstract void OnUnsubscribe();

        /// <summary>
        /// A repetition count of zero or less is treated as 1, so a single match always satisfies.
        /// </summary>
        public bool IsSatisfied => _matchCount >= Mathf.Max(1, _repetitionCount);

        public int MatchCount => _matchCount;

        public void Subscribe(Action onMatch)
        {
            // Subscribing twice would register a second listener and count every event twice, so
            // the second call is refused.
            if (_subscribed)
            {
                Debug.LogError($"TUTORIAL CONDITION : {Describe()} subscribed twice - the second " +
                               "subscription would double count.");
                return;
            }

            _onMatch = onMatch;
            _subscribed = true;
            OnSubscribe();
        }

        public void Unsubscribe()
        {
            // The guard makes repeated unsubscribes harmless, including for conditions never
            // subscribed.
            if (!_subscribed)
                return;

            // OnUnsubscribe runs before the callback is dropped, so the provider detaches while
            // the condition still counts as subscribed.
            OnUnsubscribe();

            _subscribed = false;
            _onMatch = null;
        }

        /// A step counts its own matches, so the count restarts every time it activates - otherwise a
        /// step replayed after a dependency reset would inherit the progress of the last attempt.
        public void ResetProgress()
        {
            _matchCount = 0;
        }

        /// Conditions call this instead of bumping the count themselves, so the "satisfied, evaluate now"
        /// notification can never be forgotten by one provider.
        protected void RegisterMatch()
        {
            _matchCount++;
            // The callback is invoked after the count rises, so the listener sees the new count
            // when it checks satisfaction.
            _onMatch?.Invoke();
        }

        /// Editor check: a condition whose inspector references are unset can never be satisfied, which
        /// would strand the step.
        public virtual bool HasMissingReferences() => false;

        public virtual string Describe() => GetType().Name;
    }
}
