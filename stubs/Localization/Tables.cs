// Stand-in for UnityEngine.Localization.Tables (Unity Localization package): a loaded string table of one locale,
// its entries, and the reference to a table collection by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField] string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName) =>
            new TableReference { m_TableCollectionName = tableCollectionName };
    }

    public abstract class DetailedLocalizationTable<TEntry> : ScriptableObject where TEntry : class
    {
        readonly Dictionary<string, TEntry> m_Entries = new Dictionary<string, TEntry>();
        internal LocaleIdentifier m_LocaleIdentifier;

        // Null when the table has no entry for the key.
        public TEntry GetEntry(string key) => key != null && m_Entries.TryGetValue(key, out var entry) ? entry : null;

        internal void AddEntry(string key, string value, bool smart) => m_Entries[key] = CreateEntry(key, value, smart);

        internal abstract TEntry CreateEntry(string key, string value, bool smart);
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        internal override StringTableEntry CreateEntry(string key, string value, bool smart) => new StringTableEntry(this, value, smart);
    }

    public class StringTableEntry
    {
        readonly StringTable m_Table;
        readonly string m_Value;
        readonly bool m_Smart;

        internal StringTableEntry(StringTable table, string value, bool smart)
        {
            m_Table = table;
            m_Value = value ?? "";
            m_Smart = smart;
        }

        // A smart string formatted with the string database's formatter, numbers in the table's culture; another as written.
        public string GetLocalizedString() => !m_Smart ? m_Value :
            LocalizationSettings.StringDatabase.SmartFormatter.Format(m_Table.m_LocaleIdentifier.CultureInfo ?? CultureInfo.InvariantCulture, m_Value, null);
    }
}
