// Stand-in for UnityEngine.Localization.Settings (Localization package): the available and selected
// locales, the initialization operation (completes in the next frame) and the string database over the
// tables the program registers with the stand-in hook `LocalizationSettings.StringDatabase.AddTable`
// (a table's locale joins AvailableLocales). A table is found by collection name for a locale; a table
// without a locale code serves every locale. The selected locale is the first available one unless
// set. Fallback (UseFallback, and UseProjectSettings) looks in the first available locale next. A missing
// entry gives Unity's "No translation found for '<key>' in <table>" text with a warning.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings, DontUseFallback, UseFallback }

    public class LocalizationSettings : ScriptableObject
    {
        static LocalizationSettings s_Instance;
        static AsyncOperationHandle<LocalizationSettings>? s_Initialization;
        static Locale s_Selected;

        static LocalizationSettings() => EngineLoop.ResetHandlers += () =>
        {
            s_Instance = null;
            s_Initialization = null;
            s_Selected = null;
            AvailableLocales = new LocalesProvider();
            StringDatabase = new LocalizedStringDatabase();
        };

        /// <summary>
        /// This stub creates an empty settings object on first use. It has no startup locale
        /// selectors, which the Localization package runs to choose the locale when none is set
        /// (command line, system language or a chosen locale).
        /// </summary>
        public static LocalizationSettings Instance => s_Instance ??= CreateInstance<LocalizationSettings>();
        public static LocalesProvider AvailableLocales { get; private set; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; private set; } = new LocalizedStringDatabase();
        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            s_Initialization ??= ResourceOperation<LocalizationSettings>.Start(() => Instance);

        public static Locale SelectedLocale
        {
            get => s_Selected ?? AvailableLocales.Locales.FirstOrDefault();
            set
            {
                if (value == SelectedLocale) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);

        public void AddLocale(Locale locale)
        {
            if (!Locales.Contains(locale)) Locales.Add(locale);
        }
    }

    public class LocalizedStringDatabase
    {
        readonly List<StringTable> m_Tables = new List<StringTable>();

        public struct TableEntryResult
        {
            public StringTableEntry Entry { get; }
            public StringTable Table { get; }
            internal TableEntryResult(StringTableEntry entry, StringTable table) { Entry = entry; Table = table; }
        }

        // Stand-in hook: makes a table available, replacing one of the same collection and locale.
        public void AddTable(StringTable table)
        {
            m_Tables.RemoveAll(t => t.TableCollectionName == table.TableCollectionName && t.LocaleIdentifier.Code == table.LocaleIdentifier.Code);
            m_Tables.Add(table);
            var code = table.LocaleIdentifier.Code;
            if (!string.IsNullOrEmpty(code) && LocalizationSettings.AvailableLocales.GetLocale(code) == null)
                LocalizationSettings.AvailableLocales.AddLocale(Locale.CreateLocale(code));
        }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            var code = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code;
            var tables = m_Tables.Where(t => t.TableCollectionName == tableReference.TableCollectionName).ToList();
            return tables.FirstOrDefault(t => t.LocaleIdentifier.Code == code)
                ?? tables.FirstOrDefault(t => string.IsNullOrEmpty(t.LocaleIdentifier.Code) || code == null);
        }

        /// <summary>
        /// This completes at once in this stub, with whatever GetTable finds, or null. The
        /// Localization package loads tables asynchronously through Addressables.
        /// </summary>
        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference, Locale locale = null) =>
            ResourceOperation<StringTable>.Done(GetTable(tableReference, locale));

        public AsyncOperationHandle<IList<StringTable>> GetAllTables(Locale locale = null)
        {
            var code = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code;
            IList<StringTable> tables = m_Tables.Where(t => code == null || string.IsNullOrEmpty(t.LocaleIdentifier.Code) || t.LocaleIdentifier.Code == code).ToList();
            return ResourceOperation<IList<StringTable>>.Done(tables);
        }

        public TableEntryResult GetTableEntry(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            var table = GetTable(tableReference, locale);
            var entry = table?.GetEntry(tableEntryReference);
            // Fallback here always goes to the first available locale. The Localization package
            // instead follows the fallback locales set in each locale's metadata.
            var fallback = LocalizationSettings.AvailableLocales.Locales.FirstOrDefault();
            if (entry == null && fallbackBehavior != FallbackBehavior.DontUseFallback && fallback != null && fallback != locale)
            {
                var fallbackTable = GetTable(tableReference, fallback);
                var fallbackEntry = fallbackTable?.GetEntry(tableEntryReference);
                if (fallbackEntry != null) return new TableEntryResult(fallbackEntry, fallbackTable);
            }
            return new TableEntryResult(entry, table);
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, params object[] arguments) =>
            GetLocalizedString(tableReference, tableEntryReference, arguments, null);

        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, IReadOnlyDictionary<string, IVariable> variables)
        {
            var result = GetTableEntry(tableReference, tableEntryReference);
            if (result.Entry != null) return result.Entry.GetLocalizedString(arguments, variables);
            var message = $"No translation found for '{tableEntryReference}' in {tableReference}";
            Debug.LogWarning(message);
            return message;
        }
    }
}
