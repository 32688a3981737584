/*
 * Resolves localized strings from Unity's Localization string tables. Load must finish before
 * lookups work, because it waits for the localization system to initialize. Lookups go from table
 * to entry (with fallback) and are wrapped in a UnityLocalizedString that formats later with
 * stored or overridden arguments. GetLocalizedResult logs failures and returns readable error
 * text, whereas TryGetLocalizedResult fails silently with null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Tangle.App.Unity.Localization
{
	/// <summary>
	/// Get access to localized strings. Implemented using Unity's built-in Localization system.
	/// </summary>
	public partial class UnityLocalizationProvider : ILocalizationProvider, ILoadable
	{
		private readonly ITangleLogger _logger;
		/// <summary>
		/// Set only after LocalizationSettings finishes initializing; until then both lookup
		/// methods fail.
		/// </summary>
		private bool _loaded;

		public UnityLocalizationProvider(ITangleLogger logger)
		{
			_logger = logger;
		}

		public async UniTask Load(CancellationToken cancellationToken)
		{
			await LocalizationSettings.InitializationOperation;

			_loaded = true;
		}

		public ILocalizedResult GetLocalizedResult(LocalizedTableName table, string stringId, params object[] args)
		{
			if (!_loaded)
			{
				_logger.Error("Localization cannot be accessed before Load");
				// Returns a placeholder string instead of null, so callers always get something to
				// display.
				return GenerateErrorText(table, stringId, "uninitialized");
			}
			
			if (!TryGetStringTable(table, out StringTable stringTable))
			{
				_logger.Error("No such table name: " + table.Name);
				return GenerateErrorText(table, stringId, "invalid table");
			}
			
			if (!TryGetStringTableEntry(stringTable, stringId, out StringTableEntry stringTableEntry))
			{
				_logger.Error("No such key: " + stringId + " in table: " + stringTable.TableCollectionName);
				if (Debug.isDebugBuild)
				{
					// In development builds the table's contents are logged as well, to help spot
					// a misspelled key.
					PrintAllEntriesInStringTable(stringTable);
				}
				return GenerateErrorText(table, stringId, "invalid key");
			}

			return UnityLocalizedString.FromStringTableEntry(stringTableEntry, args);
		}

		/// <summary>
		/// Follows the same steps as GetLocalizedResult, but logs nothing and returns false with a
		/// null result.
		/// </summary>
		public bool TryGetLocalizedResult(LocalizedTableName table, string stringId, out ILocalizedResult result, params object[] args)
		{
			if (!_loaded)
			{
				result = null;
				return false;
			}
			
			if (!TryGetStringTable(table, out StringTable stringTable))
			{
				result = null;
				return false;
			}
			
			if (!TryGetStringTableEntry(stringTable, stringId, out StringTableEntry stringTableEntry))
			{
				result = null;
				return false;
			}

			result = UnityLocalizedString.FromStringTableEntry(stringTableEntry, args);
			return true;
		}

		#region UnityUtility

		bool TryGetStringTableEntry(StringTable stringTable, string stringID, out StringTableEntry stringTableEntry)
		{
			// Looks up the entry by the table's collection name, letting the string database fall
			// back to another locale when the current one has no entry.
			var tableEntryResult = LocalizationSettings.StringDatabase.GetTableEntry(stringTable.TableCollectionName, stringID, null, FallbackBehavior.UseFallback);
			stringTableEntry = tableEntryResult.Entry;

			return stringTableEntry != null;
		}
		
		private UnityLocalizedString GenerateErrorText(string tableName, string stringID, string reason)
		{
			// For example, reason "invalid key", table "Menu" and id "Play" give "Loc Failure
			// (invalid key): Menu.Play".
			return UnityLocalizedString.FromString_DEBUG_ONLY("Loc Failure (" + reason + "): " + tableName + "." + stringID);
		}

		#endregion

		/// <summary>
		/// Logs the collection name of every string table after loading them asynchronously.
		/// </summary>
		async UniTaskVoid PrintLoadedLocalizedTables()
		{
			var allTables = await LocalizationSettings.StringDatabase.GetAllTables();
			var updateString = "Localization tables in project:\n";
			foreach (StringTable table in allTables)
			{
				updateString += $"\t{table.TableCollectionName}\n";
			}
			_logger.Info(updateString);
		}
		
		private void PrintAllEntriesInStringTable(StringTable stringTable)
		{
			string updateString = $"Entries in StringTable: {stringTable.TableCollectionName}\n";
			foreach (StringTableEntry entry in stringTable.Values)
			{
				// Logs each entry's value.
				updateString += $"\t{entry.Value}\n";
			}
			_logger.Info(updateString);
		}

		void PrintAvailableLocales()
		{
			List<Locale> locales = LocalizationSettings.AvailableLocales.Locales;

			string updateString = "Localization locales available in project:\n";
			foreach (Locale locale in locales)
			{
				updateString += $"\t{locale.LocaleName}\n";
			}
			
			_logger.Info(updateString);
		}
	}

	/// <summary>
	/// Wraps a LocalizedString in the same result type, so it can be used in place of a table
	/// lookup.
	/// </summary>
	public static class LocalizationExtensions
	{
		public static ILocalizedResult GetLocalizedResult(this LocalizedString localizedString, params object[] args)
		{
			return UnityLocalizedString.FromLocalizedString(localizedString, args);
		}
	}

	/// <summary>
	/// Provides a string value, which might require asynchronous operations to fetch
	/// </summary>
	public class UnityLocalizedString : ILocalizedResult
	{
		/// <summary>
		/// Each factory fills just one of the three sources; GetLocalizedStringAsync checks them in
		/// field order.
		/// </summary>
		private LocalizedString _localizedString;
		private StringTableEntry _stringTableEntry;
		private string _debugRawOutput;
		private object[] _args;

		protected UnityLocalizedString()
		{
		}

		public static UnityLocalizedString FromLocalizedString(LocalizedString localizedString, params object[] args)
		{
			var result = new UnityLocalizedString() {_localizedString = localizedString, _args = args};
			return result;
		}

		public static UnityLocalizedString FromStringTableEntry(StringTableEntry tableEntry, params object[] args)
		{
			var result = new UnityLocalizedString() {_stringTableEntry = tableEntry, _args = args};
			return result;
		}

		public static UnityLocalizedString FromString_DEBUG_ONLY(string rawString)
		{
			var result = new UnityLocalizedString() {_debugRawOutput = rawString};
			return result;
		}

		/// <summary>
		/// Formats with the arguments stored at creation; the error-text result has no stored
		/// arguments.
		/// </summary>
		public async UniTask<string> GetLocalizedStringAsync()
		{
			return await GetLocalizedStringAsync(_args);
		}

		/// <summary>
		/// Override arguments replace the stored ones entirely rather than merging with them.
		/// </summary>
		public async UniTask<string> GetLocalizedStringAsync(params object[] overrideArgs)
		{
			if (_stringTableEntry != null)
			{
				// A table entry formats synchronously; only a LocalizedString needs awaiting.
				return _stringTableEntry.GetLocalizedString(overrideArgs);
			}

			if (_localizedString != null)
			{
				string result = await _localizedString.GetLocalizedStringAsync(overrideArgs);
				return result;
			}

			// With neither source set, returns the debug text, or a fixed failure message when
			// that is null or empty.
			return string.IsNullOrEmpty(_debugRawOutput) ? "LOCALIZATION FAILURE" : _debugRawOutput;
		}
	}
}
