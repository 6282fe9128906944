// Stand-in for UnityEngine.Localization.Settings (Unity Localization package): locale selection, initialization and
// the string database, reading its data from JSON files under Assets/Localization/:
//   <TableCollectionName>_<localeCode>.json  one string table of one locale: {"entries": {"KEY": "text", ...}}, and
//                                            "plain": ["KEY", ...] for the entries that are not smart strings;
//                                            the locale codes found among these files are the available locales
//                                            ("en" when there are none), e.g. UI_Texts_en.json and UI_Texts_it.json.
//   Variables.json                           the persistent variable groups of the smart formatter:
//                                            {"groups": {"global": {"plural": 0, "entity_name": "", "flag": false}}};
//                                            a number makes an IntVariable, a string a StringVariable, a bool a BoolVariable.
// Texts may use {name.name...} placeholders, resolved through the formatter's sources (e.g. {global.plural}),
// {value:plural:one|other} (or {value:one|other} for a number) choosing a form by count, with {} the value itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings : ScriptableObject
    {
        const int InitializationFrames = 3;
        const string DefaultCode = "en";

        static LocalizationSettings s_Instance;
        static ResourceOperation<LocalizationSettings> s_Initialization;
        static LocalesProvider s_Locales;
        static Locale s_SelectedLocale;
        static bool s_LocaleChosen;
        static LocalizedStringDatabase s_StringDatabase;

        public static event Action<Locale> SelectedLocaleChanged;

        public static ILocalesProvider AvailableLocales => s_Locales ??= new LocalesProvider();

        public static LocalizedStringDatabase StringDatabase => s_StringDatabase ??= new LocalizedStringDatabase();

        // Starts on first use and takes a few frames; a locale change starts it again.
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            (s_Initialization ??= StartInitialization()).Handle;

        // The first time it is read, "en" if available, else the first available locale.
        public static Locale SelectedLocale
        {
            get
            {
                if (!s_LocaleChosen)
                {
                    s_LocaleChosen = true;
                    s_SelectedLocale = AvailableLocales.GetLocale(new LocaleIdentifier(DefaultCode)) ?? AvailableLocales.Locales.FirstOrDefault();
                }
                return s_SelectedLocale;
            }
            set
            {
                if (ReferenceEquals(SelectedLocale, value))
                {
                    return;
                }
                s_SelectedLocale = value;
                if (s_Initialization != null && s_Initialization.Status != AsyncOperationStatus.None)
                {
                    s_Initialization = StartInitialization();
                }
                // As Unity's: the event waits for the initialization, and is dropped if the locale changed again.
                (s_Initialization ??= StartInitialization()).AddCompleted(_ =>
                {
                    if (ReferenceEquals(s_SelectedLocale, value))
                    {
                        SelectedLocaleChanged?.Invoke(value);
                    }
                });
            }
        }

        static ResourceOperation<LocalizationSettings> StartInitialization() =>
            new ResourceOperation<LocalizationSettings>(InitializationFrames, () =>
            {
                s_Instance ??= CreateInstance<LocalizationSettings>();
                _ = SelectedLocale;
                _ = StringDatabase.SmartFormatter;
                return s_Instance;
            });

        internal static string DataFolder => Path.Combine(UnityStandIn.Assets.Root ?? "Assets", "Localization");

        internal static JsonDocument ReadJson(string path) =>
            JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });

        sealed class LocalesProvider : ILocalesProvider
        {
            public List<Locale> Locales { get; }

            public LocalesProvider()
            {
                var codes = Directory.Exists(DataFolder)
                    ? Directory.GetFiles(DataFolder, "*.json").Select(Path.GetFileNameWithoutExtension)
                        .Where(n => n.LastIndexOf('_') > 0 && n.LastIndexOf('_') < n.Length - 1)
                        .Select(n => n.Substring(n.LastIndexOf('_') + 1)).Distinct().OrderBy(c => c, StringComparer.Ordinal).ToList()
                    : new List<string>();
                if (codes.Count == 0)
                {
                    codes.Add(DefaultCode);
                }
                Locales = codes.Select(Locale.Create).ToList();
            }

            public Locale GetLocale(LocaleIdentifier id) =>
                Locales.FirstOrDefault(l => string.Equals(l.Identifier.Code, id.Code, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class LocalizedDatabase<TTable, TEntry> where TTable : DetailedLocalizationTable<TEntry> where TEntry : class
    {
        readonly Dictionary<(string table, string code), TTable> m_Tables = new Dictionary<(string, string), TTable>();

        // The table of the collection in the locale (the selected one when null). A loaded table is ready at once,
        // another is read on the next frame after initialization; a missing file fails with a null result.
        public AsyncOperationHandle<TTable> GetTableAsync(TableReference tableReference, Locale locale = null)
        {
            var name = tableReference.TableCollectionName;
            var target = locale ?? LocalizationSettings.SelectedLocale;
            var loaded = target != null && name != null && LocalizationSettings.InitializationOperation.IsDone &&
                m_Tables.ContainsKey((name, target.Identifier.Code));
            return new ResourceOperation<TTable>(loaded ? 0 : 1, () => Load(name, locale),
                () => LocalizationSettings.InitializationOperation.IsDone).Handle;
        }

        TTable Load(string name, Locale locale)
        {
            LocalizationSettings.InitializationOperation.WaitForCompletion();
            locale ??= LocalizationSettings.SelectedLocale;
            if (string.IsNullOrEmpty(name) || locale == null)
            {
                throw new ArgumentException($"No table collection name or no locale to load a table (table '{name}').");
            }
            var code = locale.Identifier.Code;
            if (m_Tables.TryGetValue((name, code), out var cached))
            {
                return cached;
            }
            var path = Path.Combine(LocalizationSettings.DataFolder, $"{name}_{code}.json");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"No table '{name}' for locale '{code}'.", path);
            }
            var table = ScriptableObject.CreateInstance<TTable>();
            table.name = $"{name}_{code}";
            table.m_LocaleIdentifier = locale.Identifier;
            using (var document = LocalizationSettings.ReadJson(path))
            {
                var plain = document.RootElement.TryGetProperty("plain", out var keys) ? keys.EnumerateArray().Select(k => k.GetString()).ToList() : new List<string>();
                if (document.RootElement.TryGetProperty("entries", out var entries))
                {
                    foreach (var entry in entries.EnumerateObject())
                    {
                        table.AddEntry(entry.Name, entry.Value.ValueKind == JsonValueKind.String ? entry.Value.GetString() : entry.Value.GetRawText(), !plain.Contains(entry.Name));
                    }
                }
            }
            m_Tables[(name, code)] = table;
            return table;
        }
    }

    public class LocalizedStringDatabase : LocalizedDatabase<StringTable, StringTableEntry>
    {
        SmartFormatter m_SmartFormatter;

        public SmartFormatter SmartFormatter => m_SmartFormatter ??= new SmartFormatter(LoadVariables());

        static PersistentVariablesSource LoadVariables()
        {
            var source = new PersistentVariablesSource();
            var path = Path.Combine(LocalizationSettings.DataFolder, "Variables.json");
            if (!File.Exists(path))
            {
                return source;
            }
            using var document = LocalizationSettings.ReadJson(path);
            if (!document.RootElement.TryGetProperty("groups", out var groups))
            {
                return source;
            }
            foreach (var group in groups.EnumerateObject())
            {
                var asset = ScriptableObject.CreateInstance<VariablesGroupAsset>();
                asset.name = group.Name;
                foreach (var variable in group.Value.EnumerateObject())
                {
                    var value = variable.Value;
                    IVariable created = value.ValueKind switch
                    {
                        JsonValueKind.Number => new IntVariable { Value = (int)value.GetDouble() },
                        JsonValueKind.True => new BoolVariable { Value = true },
                        JsonValueKind.False => new BoolVariable { Value = false },
                        _ => new StringVariable { Value = value.ValueKind == JsonValueKind.String ? value.GetString() : "" }
                    };
                    asset.Add(variable.Name, created);
                }
                source.Add(group.Name, asset);
            }
            return source;
        }
    }
}
