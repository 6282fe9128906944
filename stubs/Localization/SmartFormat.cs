// Stand-in for UnityEngine.Localization.SmartFormat (Unity Localization package's SmartFormat): a small formatter for
// {selector.selector} placeholders resolved by asking its ISource extensions in turn, with plural/bool choices
// ({n:plural:one|other}, {n:one|other}, {flag:yes|no}, {} the value itself), and the persistent variable groups.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    public interface ISelectorInfo
    {
        object Result { get; set; }
        string SelectorText { get; }
    }

    public interface ISource
    {
        bool TryEvaluateSelector(ISelectorInfo selectorInfo);
    }

    internal sealed class SelectorInfo : ISelectorInfo
    {
        public SelectorInfo(string selectorText, object currentValue)
        {
            SelectorText = selectorText;
            CurrentValue = currentValue;
        }

        public object Result { get; set; }
        public string SelectorText { get; }
        public object CurrentValue { get; }
    }
}

namespace UnityEngine.Localization.SmartFormat
{
    public class SmartFormatter
    {
        readonly List<ISource> m_Sources = new List<ISource>();

        internal SmartFormatter(params ISource[] sources)
        {
            m_Sources.AddRange(sources);
        }

        // Added sources are asked before the ones already there.
        public void AddExtensions(params ISource[] sourceExtensions) => m_Sources.InsertRange(0, sourceExtensions);

        public T GetSourceExtension<T>() where T : class, ISource => m_Sources.OfType<T>().FirstOrDefault();

        // A placeholder that cannot be resolved is logged and left in the text as written.
        internal string Format(CultureInfo culture, string text, object current)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length && (text[i + 1] == '{' || text[i + 1] == '}'))
                {
                    result.Append(text[++i]);
                    continue;
                }
                var end = c == '{' ? Close(text, i) : -1;
                if (end < 0)
                {
                    result.Append(c);
                    continue;
                }
                var inner = text.Substring(i + 1, end - i - 1);
                result.Append(Placeholder(culture, inner, current) ?? Fail(inner, text));
                i = end;
            }
            return result.ToString();
        }

        string Placeholder(CultureInfo culture, string inner, object current)
        {
            var colon = TopLevel(inner, ':');
            var selectors = colon < 0 ? inner : inner.Substring(0, colon);
            var value = current;
            if (selectors.Length > 0)
            {
                foreach (var selector in selectors.Split('.'))
                {
                    var info = new SelectorInfo(selector, value);
                    if (!m_Sources.ToList().Any(source => source.TryEvaluateSelector(info)))
                    {
                        return null;
                    }
                    value = info.Result;
                }
            }
            if (colon < 0)
            {
                return Text(culture, value, null);
            }
            var options = inner.Substring(colon + 1);
            string formatter = null;
            var nameEnd = TopLevel(options, ':');
            if (nameEnd > 0 && options.Take(nameEnd).All(char.IsLetter))
            {
                formatter = options.Substring(0, nameEnd);
                options = options.Substring(nameEnd + 1);
            }
            var forms = Split(options);
            var isNumber = value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint ||
                value is long || value is ulong || value is float || value is double || value is decimal;
            if (formatter == "plural" || formatter == "p" || formatter == null && isNumber && forms.Count > 1)
            {
                if (!isNumber)
                {
                    return null;
                }
                var n = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                // The form is chosen by a fixed rule whatever the culture, unlike SmartFormat,
                // which follows the culture's plural rules. With three forms, 0 gives the first, 1
                // the second and 5 the third. With two forms, only 1 gives the first.
                var index = forms.Count == 2 ? (n == 1 ? 0 : 1) : n == 0 ? 0 : n == 1 ? 1 : 2;
                return Format(culture, forms[Math.Min(index, forms.Count - 1)], value);
            }
            if ((formatter == "cond" || formatter == "conditional" || formatter == null) && value is bool flag && forms.Count == 2)
            {
                return Format(culture, forms[flag ? 0 : 1], value);
            }
            return formatter == null ? Text(culture, value, options) : null;
        }

        static string Text(CultureInfo culture, object value, string format) =>
            value is IFormattable formattable ? formattable.ToString(string.IsNullOrEmpty(format) ? null : format, culture) : value?.ToString() ?? "";

        static string Fail(string inner, string text)
        {
            Debug.LogError($"SmartFormatter : could not format the placeholder {{{inner}}} in \"{text}\"");
            return "{" + inner + "}";
        }

        // The index of the brace closing the one at `open`, or -1.
        static int Close(string text, int open)
        {
            var depth = 0;
            for (var i = open; i < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                }
                else if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}' && --depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        // The first `c` outside nested braces, or -1.
        static int TopLevel(string text, char c)
        {
            var depth = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                }
                else if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
                else if (depth == 0 && text[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }

        static List<string> Split(string options)
        {
            var forms = new List<string>();
            for (var bar = TopLevel(options, '|'); bar >= 0; bar = TopLevel(options, '|'))
            {
                forms.Add(options.Substring(0, bar));
                options = options.Substring(bar + 1);
            }
            forms.Add(options);
            return forms;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Extensions
{
    // Resolves a group name to its VariablesGroupAsset, and a name inside a group to that variable's value.
    [Serializable]
    public class PersistentVariablesSource : ISource
    {
        readonly Dictionary<string, VariablesGroupAsset> m_Groups = new Dictionary<string, VariablesGroupAsset>();

        internal PersistentVariablesSource() { }

        public VariablesGroupAsset this[string name] => name != null && m_Groups.TryGetValue(name, out var group)
            ? group
            : throw new KeyNotFoundException($"No persistent variables group '{name}' (Assets/Localization/Variables.json).");

        internal void Add(string name, VariablesGroupAsset group) => m_Groups[name] = group;

        bool ISource.TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            if ((selectorInfo as SelectorInfo)?.CurrentValue is VariablesGroupAsset current)
            {
                var variable = current[selectorInfo.SelectorText];
                if (variable == null)
                {
                    return false;
                }
                selectorInfo.Result = variable.GetSourceValue(selectorInfo);
                return true;
            }
            if (selectorInfo.SelectorText != null && m_Groups.TryGetValue(selectorInfo.SelectorText, out var group))
            {
                selectorInfo.Result = group;
                return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }

    public class VariablesGroupAsset : ScriptableObject
    {
        readonly Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();

        // Null when the group has no variable of that name.
        public IVariable this[string name] => name != null && m_Variables.TryGetValue(name, out var variable) ? variable : null;

        internal void Add(string name, IVariable variable) => m_Variables[name] = variable;
    }

    [Serializable]
    public class Variable<T> : IVariable
    {
        [SerializeField] T m_Value;

        public T Value
        {
            get => m_Value;
            // Setting the value raises no change event here, unlike the real Variable<T>, whose
            // setter raises ValueChanged.
            set => m_Value = value;
        }

        object IVariable.GetSourceValue(ISelectorInfo selector) => m_Value;
    }

    [Serializable]
    public class StringVariable : Variable<string> { }

    [Serializable]
    public class IntVariable : Variable<int> { }

    [Serializable]
    public class BoolVariable : Variable<bool> { }
}
