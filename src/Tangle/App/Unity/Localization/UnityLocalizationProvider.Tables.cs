using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Tangle.App.Unity.Localization
{
	public partial class UnityLocalizationProvider
	{
		/// <summary>
		/// The selected locale's table of that name; false when no such table is loaded.
		/// </summary>
		bool TryGetStringTable(LocalizedTableName table, out StringTable stringTable)
		{
			stringTable = LocalizationSettings.StringDatabase.GetTable(table.Name);
			return stringTable != null;
		}
	}
}
