/*
 * A fixed set of localization table names as typed values: both constructors are private, so the
 * static fields are the complete set, and each converts implicitly to its name string.
 */
namespace Tangle.App
{
	public class LocalizedTableName
	{
		public readonly string Name;
		
		private LocalizedTableName() { }
		
		private LocalizedTableName(string name)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}

		// implicit conversion to/from string for convenience
		public static implicit operator string(LocalizedTableName tableType)
		{
			// Converting a null reference throws, since Name is read from it.
			return tableType.Name;
		}
		
		#region Known types
		public static readonly LocalizedTableName AvatarCustomization = new LocalizedTableName("Avatar Customization");
		public static readonly LocalizedTableName Debug = new LocalizedTableName("Debug");
		public static readonly LocalizedTableName LoginFlow = new LocalizedTableName("LoginFlow");
		public static readonly LocalizedTableName SettingsMenu = new LocalizedTableName("Settings Menu");
		public static readonly LocalizedTableName ServerSelect = new LocalizedTableName("Server Select");
		public static readonly LocalizedTableName SessionDirectory = new LocalizedTableName("Session Directory");
		public static readonly LocalizedTableName Session = new LocalizedTableName("Session");
		#endregion
	}
}
