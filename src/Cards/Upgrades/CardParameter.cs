using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Cards.Upgrades
{
    // Marks an int field of a card or card play component as a card parameter, making it tweakable
    // by card-upgrade level changes. A marked field is authored as usual; its authored value
    // is its base value.
    //
    // The name is the parameter's identity in level-change data; descriptions of the form "{card_<name>}"
    // refer to it.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CardParameterAttribute : Attribute
    {
        /// <summary>
        /// The minimum defaults to 0, so a level change cannot push an unmarked-minimum parameter
        /// below zero.
        /// </summary>
        public CardParameterAttribute(string name, string labelKey, int minimum = 0)
        {
            Name = name;
            LabelKey = labelKey;
            Minimum = minimum;
        }

        // Declared name, identity of the parameter in level changes and descriptions.
        public string Name { get; }

        // Label of the parameter in the upgrade selection.
        public string LabelKey { get; }

        // The lowest value a level change lets the parameter take.
        public int Minimum { get; }
    }

    // Discovery and mutation of declared parameters.
    public static class CardParameters
    {
        // static reflection cache, built on first use, never re-discovered
        private static readonly Dictionary<Type, List<(FieldInfo field, CardParameterAttribute attribute)>> Declarations = new();

        // Every parameter declared by the type and its base types below MonoBehaviour, base first.
        // Only int fields count; any other marked field is reported and ignored.
        public static IReadOnlyList<(FieldInfo field, CardParameterAttribute attribute)> DeclaredBy(Type type)
        {
            // A null type has no parameters.
            if (type == null) return Array.Empty<(FieldInfo, CardParameterAttribute)>();

            // Results are cached per concrete type; later reads return the same list instance.
            if (Declarations.TryGetValue(type, out var cached))
                return cached;

            var result = new List<(FieldInfo, CardParameterAttribute)>();
            var chain = new List<Type>();
            // Walks up to, but not including, MonoBehaviour; inserting at the front puts base
            // types first.
            for (var current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
                chain.Insert(0, current);

            foreach (var level in chain)
            {
                // DeclaredOnly keeps a base field from being listed again for each derived level.
                var fields = level.GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                foreach (var field in fields)
                {
                    var attribute = field.GetCustomAttribute<CardParameterAttribute>();
                    if (attribute == null)
                        continue;

                    if (field.FieldType != typeof(int))
                    {
                        Debug.LogError($"CARD_PARAMETERS : {level.Name}.{field.Name} is declared as a card parameter but is not an int; ignored.");
                        continue;
                    }

                    result.Add((field, attribute));
                }
            }

            // An empty list is cached too, so a type with no parameters is scanned once.
            Declarations[type] = result;
            return result;
        }

        /// <summary>
        /// Each parameter is bound to this component instance; a null component yields an empty
        /// list.
        /// </summary>
        public static List<Parameter> Of(Component component)
        {
            var parameters = new List<Parameter>();
            if (component == null)
                return parameters;

            foreach (var (field, attribute) in DeclaredBy(component.GetType()))
                parameters.Add(new Parameter(component, field, attribute));

            return parameters;
        }

        // Every parameter declared on a card definition and on the other components of its object.
        public static List<Parameter> OfCard(CardDefinition definition)
        {
            var parameters = new List<Parameter>();
            if (definition == null)
                return parameters;

            // The definition comes first, then the other components in GetComponents order.
            parameters.AddRange(Of(definition));

            foreach (var component in definition.GetComponents<Component>())
            {
                // Skips the definition itself so its parameters are not listed twice.
                if (component != definition)
                    parameters.AddRange(Of(component));
            }

            return parameters;
        }

        // Finds a parameter by exactly its declared name.
        public static bool TryFind(Component component, string name, out Parameter parameter)
        {
            foreach (var candidate in Of(component))
            {
                if (candidate.Name == name)
                {
                    parameter = candidate;
                    return true;
                }
            }

            parameter = default;
            return false;
        }

        // Descriptions reference a card parameter as {card_<name>}.
        public static string VariableName(string parameterName)
        {
            return $"card_{parameterName}";
        }

        // One declared parameter on one component of one card.
        public readonly struct Parameter
        {
            public Parameter(Component owner, FieldInfo field, CardParameterAttribute attribute)
            {
                Owner = owner;
                Field = field;
                Attribute = attribute;
            }

            public Component Owner { get; }
            public FieldInfo Field { get; }
            public CardParameterAttribute Attribute { get; }

            public string Name => Attribute.Name;
            public string LabelKey => Attribute.LabelKey;
            public int Minimum => Attribute.Minimum;

            public int Value
            {
                get => (int)Field.GetValue(Owner);
                // Every write is floored at the attribute's minimum; with minimum 0, setting -3
                // stores 0. Reads are not clamped.
                set => Field.SetValue(Owner, Mathf.Max(Attribute.Minimum, value));
            }
        }
    }
}
