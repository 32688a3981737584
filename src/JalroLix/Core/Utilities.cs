using System;
using System.Security.Cryptography;
using System.Text;

namespace JalroLix.Core
{
    public static class Utilities
    {
        const string PasswordCharacters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// A random password of the given length; with dashes, every fifth character is a dash.
        /// </summary>
        public static string RandomPassword(int length, bool dashes = false)
        {
            var password = new StringBuilder(length);
            for (int i = 0; i < length; i++)
                password.Append(dashes && i % 5 == 4 ? '-' : PasswordCharacters[RandomNumberGenerator.GetInt32(PasswordCharacters.Length)]);
            return password.ToString();
        }

        /// <summary>
        /// Reads the text as an absolute http(s) URI, adding "https://" when the scheme is missing.
        /// </summary>
        public static bool CoerceValueToUri(string value, ref Uri uri)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            var text = value.Trim();
            if (!text.Contains("://")) text = "https://" + text;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var result)) return false;
            if (result.Scheme != Uri.UriSchemeHttp && result.Scheme != Uri.UriSchemeHttps) return false;
            if (!result.Host.Contains(".") && result.Host != "localhost") return false;
            uri = result;
            return true;
        }
    }
}
