using System;

namespace Helpers
{
    /// <summary>
    /// Attribute denoting that this property is or should be represented as a console variable, given the context of
    /// where the attribute is being consumed.
    /// </summary>
    [AttributeUsageAttribute(
        AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = false, Inherited = false)]
    public sealed class ConsoleVariableAttribute : Attribute
    {
        /// <summary>
        /// The name of the console variable that should be used when represented through a console interface.
        /// </summary>
        public string                    Name         { get; }
        /// <summary>
        /// The description of the console variable that could be used for console variable registration.
        /// </summary>
        public string                    Description  { get; }
        /// <summary>
        /// Whether the resultant console variable should only be readable, and not writable.
        /// </summary>
        public bool                      ReadOnly { get; set; }
        /// <summary>
        /// An optional description of the context in which it is safe to write to the console variable.
        /// </summary>
        public ConsoleVariableWriteContext WriteContext { get; set; }
        /// <summary>
        /// An optional minimum value for the console variable. <see cref="Single.NaN"/> if not provided.
        /// </summary>
        public float                        Min          { get; set; } = Single.NaN;
        /// <summary>
        /// An optional maximum value for the console variable. <see cref="Single.NaN"/> if not provided.
        /// </summary>
        public float                        Max          { get; set; } = Single.NaN;
        /// <summary>
        /// Does this console variable alter the state of the game?
        /// </summary>
        public bool                         AltersState  { get; set; } = true;

        /// <summary>
        /// Constructs a console variable attribute given the provided information.
        /// </summary>
        /// <param name="name">The name of the console variable that should be used when represented through a console interface.</param>
        /// <param name="description">Short description of the console variable that gets displayed in the in-game console</param>
        public ConsoleVariableAttribute(
            string name,
            string description)
        {
            // Min and Max keep NaN unless set, so consumers must test with float.IsNaN and not
            // with equality.
            this.Name        = name;
            this.Description = description;
        }
    }
}
