using System;
using UnityEngine;

namespace Cards.Upgrades
{
    // How a level change moves a parameter: to an exact value, or up or down by a number.
    public enum CardParameterOperation
    {
        SET,   // the parameter becomes exactly Value
        /// <summary>
        /// With minimum 0, a value of 2 and an adjustment of -5 give 0, not -3.
        /// </summary>
        ADD    // Value is a signed adjustment — a negative one is a debuff
    }

    // A level change's movement of one declared card parameter.
    //
    // The target is a component of the card itself; the parameter is found on it
    // by its declared name.
    [Serializable]
    public class CardParameterModification
    {
        /// <summary>
        /// Must be a component on the same object as the card definition, or the resolver skips the
        /// change.
        /// </summary>
        public Component Target;
        /// <summary>
        /// Matched exactly against the declared parameter name.
        /// </summary>
        public string Parameter;
        public CardParameterOperation Operation = CardParameterOperation.ADD;
        public int Value;

        public CardParameterModification()
        {
        }

        public CardParameterModification(Component target, string parameter, CardParameterOperation operation, int value)
        {
            Target = target;
            Parameter = parameter;
            Operation = operation;
            Value = value;
        }

        public override string ToString()
        {
            var target = Target != null ? Target.GetType().Name : "<no target>";
            // Positive and zero adjustments print with a plus, as "Damage +2"; negative ones carry
            // their own minus.
            return Operation == CardParameterOperation.SET
                ? $"{target}.{Parameter} = {Value}"
                : $"{target}.{Parameter} {(Value >= 0 ? "+" : "")}{Value}";
        }
    }
}
