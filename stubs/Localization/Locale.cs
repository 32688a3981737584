// Stand-in for UnityEngine.Localization.Locale and LocaleIdentifier (Localization package): a locale
// named by its code ("en", "fr-FR"), made with Locale.CreateLocale as in Unity.
using System;
using System.Globalization;

namespace UnityEngine.Localization
{
    /// <summary>
    /// A locale here keeps only a code and a name, while the package's Locale also carries metadata
    /// and a sort order.
    /// </summary>
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField] string m_Code;

        public LocaleIdentifier(string code) { m_Code = code; }

        public string Code => m_Code;

        public CultureInfo CultureInfo
        {
            get
            {
                try { return string.IsNullOrEmpty(m_Code) ? null : CultureInfo.GetCultureInfo(m_Code); }
                catch (CultureNotFoundException) { return null; }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public override string ToString() => m_Code ?? "undefined";
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get => name; set => name = value; }

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = code;
            var culture = locale.Identifier.CultureInfo;
            locale.LocaleName = culture != null ? culture.EnglishName : code;
            return locale;
        }

        public override string ToString() => LocaleName;
    }
}
