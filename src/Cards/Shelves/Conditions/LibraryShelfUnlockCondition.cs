using System;
using Player;

namespace Cards.Shelves.Conditions
{
    /// <summary>
    /// A requirement to unlock an investigation shelf of the card library.
    /// </summary>
    /// <remarks>
    /// Polymorphic by <c>[SerializeReference]</c>, so a shelf can require any mix of conditions side by
    /// side.
    /// </remarks>
    [Serializable]
    public abstract class LibraryShelfUnlockCondition
    {
        /// <summary>True when the account satisfies the requirement.</summary>
        public abstract bool IsMet(AccountData accountData);

        /// <summary>Human readable description of the requirement.</summary>
        public abstract string Describe();

        /// <summary>True when satisfying the requirement means completing the given quest.</summary>
        public virtual bool NamesQuest(string questId) => false;
    }
}
