// Stand-in for UnityEngine.Localization (Unity Localization package): locales, their identifiers and the
// serialized reference to a string table collection.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField] string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code => m_Code;

        // Null when .NET knows no culture for the code.
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code))
                {
                    return null;
                }
                try
                {
                    return CultureInfo.GetCultureInfo(m_Code);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }
    }

    public class Locale : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_Identifier;

        public LocaleIdentifier Identifier => m_Identifier;

        internal static Locale Create(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = new LocaleIdentifier(code);
            var culture = locale.m_Identifier.CultureInfo;
            locale.name = culture != null && !string.IsNullOrEmpty(culture.Name) ? $"{culture.EnglishName} ({code})" : code;
            return locale;
        }
    }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
    }

    [Serializable]
    public class LocalizedStringTable
    {
        [SerializeField] TableReference m_TableReference;

        public TableReference TableReference => m_TableReference;

        // The table in the selected locale.
        public AsyncOperationHandle<StringTable> GetTableAsync() => LocalizationSettings.StringDatabase.GetTableAsync(m_TableReference);
    }
}
