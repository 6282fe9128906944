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

        internal void AddEntry(string key, string value) => m_Entries[key] = CreateEntry(key, value);

        internal abstract TEntry CreateEntry(string key, string value);
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        internal override StringTableEntry CreateEntry(string key, string value) => new StringTableEntry(this, value);
    }

    public class StringTableEntry
    {
        readonly StringTable m_Table;
        readonly string m_Value;

        internal StringTableEntry(StringTable table, string value)
        {
            m_Table = table;
            m_Value = value ?? "";
        }

        // The text smart-formatted with the string database's formatter, numbers in the table's culture.
        public string GetLocalizedString() =>
            LocalizationSettings.StringDatabase.SmartFormatter.Format(m_Table.m_LocaleIdentifier.CultureInfo ?? CultureInfo.InvariantCulture, m_Value, null);
    }
}
