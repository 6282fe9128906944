/*
 * Resolves localization keys to text by using the part of the key before its first underscore to
 * choose a string table, and sets the smart-format global variables that this text reads. Start
 * waits for Addressables and the Localization system to initialize, then registers the configured
 * tables by the same prefix taken from their collection names. It then activates the
 * EnableOnLocalizedLoaded objects, adds the ResolveSource formatter extension, sets TablesLoaded
 * and raises the localization-loaded event. Lookups load each table synchronously the first time
 * its prefix is used and cache it. A locale change empties that cache, so the next lookup loads
 * the table for the new locale.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.Extensions;
using Utils;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Events;

namespace Managers
{
    public class LocalizationManager : MonoBehaviour
    {

        /// <summary>
        /// Each collection name must be of the form prefix_rest, and keys are routed by the same
        /// prefix. For example, "Combat_Texts" serves keys like "Combat_AttackName".
        /// </summary>
        [SerializeField] private List<LocalizedStringTable> _localizedStringTableList;

        /// <summary>
        /// Stays false until Start completes. Before then no prefix is registered, so lookups log
        /// an error and return empty, or the key itself for the OrDefault variants.
        /// </summary>
        public bool TablesLoaded { get; private set; } = false;   

        /// <summary>
        /// Maps each prefix to its table reference. It is filled once in Start and never cleared.
        /// </summary>
        private Dictionary<string, LocalizedStringTable> _localizedStringTableDictionary = new();
        /// <summary>
        /// Maps each prefix to a table already loaded for the current locale. GetStringTable fills
        /// it lazily and OnSelectedLocaleChanged empties it.
        /// </summary>
        private Dictionary<string, StringTable> _stringTableDictionary = new();
        private PersistentVariablesSource _persistentVariablesSource;

        private void Awake()        
        {            
            // Subscribing in Awake, before Start starts awaiting, means a locale change made
            // during loading still clears the cache and raises the language event.
            LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
        }
        private async void Start()        
        {            
            // Addressables must be ready before the Localization system's initialization is
            // awaited, and both must finish before any table is requested.
            await Addressables.InitializeAsync().Task;
            await LocalizationSettings.InitializationOperation.Task;
            
            // Loads the table named "UI" for the selected locale and waits for it. The result is
            // not kept, because lookups go through the registered references instead.
            var handle = LocalizationSettings.StringDatabase.GetTableAsync("UI");
            await handle.Task;
            
            foreach (LocalizedStringTable localizedStringTable in _localizedStringTableList)            
            {
                // Take the collection "UI_Main": it registers under "UI". A name without an
                // underscore yields an empty prefix after logging an error, and that empty prefix
                // is registered like any other.
                string prefix = ExtractPrefix(localizedStringTable.TableReference.TableCollectionName);
                
                if (!_localizedStringTableDictionary.ContainsKey(prefix))                
                {                    
                    _localizedStringTableDictionary.Add(prefix, localizedStringTable);
                    Debug.Log($"LocalizationManager : Registered localization table with prefix: {prefix}");
                }
                else                
                {                    
                    // The first table with a given prefix stays registered, and any later table
                    // with the same prefix is skipped.
                    Debug.LogError($"LocalizationManager : Duplicate prefix found: {prefix}");
                }
            }
                        
            Debug.Log($"Tables finished loading.");
            // FindObjectsInactive.Include is needed because the objects to enable are inactive,
            // and a default search would skip them.
            foreach (EnableOnLocalizedLoaded enableOnStringLoaded in FindObjectsByType<EnableOnLocalizedLoaded>(FindObjectsInactive.Include))            
            {                
                enableOnStringLoaded.gameObject.SetActive(true);
            }
            // The extension is added before TablesLoaded is set. Text formatted after the loaded
            // event can therefore use ResolveSource.
            LocalizationSettings.StringDatabase.SmartFormatter.AddExtensions(new UI.Localizzation.ResolveSource());
            
            // The flag and event come last, so listeners see every table registered and the
            // extension in place.
            TablesLoaded = true;            
            GameEventDispatcher.InvokeOnLocalizationLoaded(new LocalizationLoadedEvent());
        }


        private void OnDestroy()        
        {            
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        }

        private void OnSelectedLocaleChanged(Locale locale)        
        {            
            // Only loaded tables are dropped; the registered references stay. The next lookup for
            // each prefix loads that table again in the new locale.
            _stringTableDictionary.Clear();
            var op = LocalizationSettings.InitializationOperation;
            // If the Localization system is still initializing, the language event waits until
            // initialization completes.
            if (op.IsDone)            
            {                
                GameEventDispatcher.InvokeOnLanguageChanged(new LanguageChangedEvent());
            }
            else            
            {                
                op.Completed += _ => 
                { 
                    GameEventDispatcher.InvokeOnLanguageChanged(new LanguageChangedEvent());
                };
            }
        }


        /// <summary>
        /// Take "Combat_AttackName": the first underscore is at index 6, so the prefix is "Combat".
        /// An index of 0 (a leading underscore) or -1 (no underscore) logs an error and yields an
        /// empty prefix.
        /// </summary>
        private string ExtractPrefix(string name)        
        {            
            if (string.IsNullOrEmpty(name))            
            {                
                Debug.LogError($"LocalizationManager : Name is null or empty");                
                return string.Empty;
            }

            int underscoreIndex = name.IndexOf('_');
            
            if (underscoreIndex <= 0)            
            {                
                Debug.LogError($"LocalizationManager : Invalid name format, missing underscore: {name}");
                return string.Empty;
            }

            return name.Substring(0, underscoreIndex);
        }

        /// <summary>
        /// Returns an empty string on any failure, so a caller cannot tell a missing key apart from
        /// an entry whose text is empty.
        /// </summary>
        public string GetLocalizedString(string key)        
        {
            StringTable stringTable = GetStringTable(key);
            if (stringTable == null)            
            {
                Debug.LogError($"LocalizationManager : String table is null for key : {key}");
                return string.Empty;
            }

            StringTableEntry stringTableEntry = stringTable.GetEntry(key);
            if (stringTableEntry == null)            
            {
                Debug.LogError($"LocalizationManager : Missing localization key : {key}");
                return string.Empty;
            }

            // Smart formatting reads the global variables at this moment, so they must be set
            // before this call.
            return stringTableEntry.GetLocalizedString();
        }

        public string GetLocalizedStringOrDefault(string key, int pluralReference = 0)       
        {
            // Plural is written on every call. Without an argument it is reset to 0, so a count
            // from an earlier call never carries over.
            SetPluralReference(pluralReference);
            string localizedString = GetLocalizedString(key);
            // Falls back to the key itself, which also happens when an entry exists but its text
            // is empty.
            return localizedString.Equals(string.Empty) ? key : localizedString;
        }

        public string GetLocalizedStringOrDefault(string key, string variableName, string variableValue, int pluralReference = 0)
        {
            // The variable is set before the lookup so the formatter sees it. It stays set
            // afterwards for every later string that reads it.
            SetGlobalVariable(variableName, variableValue);
            return GetLocalizedStringOrDefault(key, pluralReference);
        }

        public string GetLocalizedStringOrDefault(string key, string variableName, int variableValue, int pluralReference = 0)
        {
            SetGlobalVariable(variableName, variableValue);
            return GetLocalizedStringOrDefault(key, pluralReference);
        }

        private void SetPluralReference(int pluralReference)        
        {
            SetGlobalVariable("plural", pluralReference);
        }

        private StringTable GetStringTable(string key)        
        {            
            string prefix = ExtractPrefix(key);
            
            // A hit returns the table cached for the current locale without loading anything.
            if (_stringTableDictionary.TryGetValue(prefix, out var stringTable))                           
                return stringTable;
                        
            if (!_localizedStringTableDictionary.ContainsKey(prefix))            
            {                
                Debug.LogError($"LocalizationManager : Missing localization table for prefix : ({prefix})");
                return null;
            }

            Debug.Log($"LocalizationManager : Loading string table for prefix : ({prefix})");

            // WaitForCompletion blocks the calling thread until the table loads. This happens on
            // the first lookup per prefix after start-up or after a locale change.
            stringTable = _localizedStringTableDictionary[prefix].GetTableAsync().WaitForCompletion();
            if (stringTable == null)            
            {                
                Debug.LogError($"LocalizationManager : Failed to load string table for prefix : ({prefix})");
                return null;
            }

            // Only a table that loaded is cached. A failed load is attempted again on the next
            // lookup with that prefix.
            _stringTableDictionary.Add(prefix, stringTable);
            return stringTable;            
        }        

        public void SetGlobalVariable(string variableName, string variableValue)
        {            
            // The as cast yields null when the variable exists but has another type. That case
            // logs the same missing-variable error.
            var stringVariable = GetPersistentVariableSource()["global"][variableName] as StringVariable;
            if (stringVariable == null)
            {
                Debug.LogError($"LocalizationManager : Missing global string variable : ({variableName})");
                return;
            }
            stringVariable.Value = variableValue;
        }

        public void SetGlobalVariable(string variableName, int variableValue)        
        {            
            var stringVariable = GetPersistentVariableSource()["global"][variableName] as IntVariable;
            if (stringVariable == null)            
            {                
                Debug.LogError($"LocalizationManager : Missing global int variable : ({variableName})");
                return;
            }
            stringVariable.Value = variableValue;
        }

        public void SetGlobalVariable(string variableName, bool variableValue)        
        {            
            var stringVariable = GetPersistentVariableSource()["global"][variableName] as BoolVariable;
            if (stringVariable == null)            
            {                
                Debug.LogError($"LocalizationManager : Missing global bool variable : ({variableName})");
                return;
            }
            stringVariable.Value = variableValue;
        }

        /// <summary>
        /// Fetched from the smart formatter on first use and kept from then on, including across
        /// locale changes.
        /// </summary>
        private PersistentVariablesSource GetPersistentVariableSource()        
        {
            if (_persistentVariablesSource == null)            
            {                
                _persistentVariablesSource = LocalizationSettings.StringDatabase.SmartFormatter.GetSourceExtension<PersistentVariablesSource>();
            }
            return _persistentVariablesSource;
        }
    }
}
