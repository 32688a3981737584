/*
 * Three-part unsigned version number written as Major.Minor.Revision. FromString pads or rejects
 * the text in FixStringFormatting, parses each segment as a uint and passes the array to
 * FromUintArray. Every failure either throws ArgumentException or, when throwExceptions is false,
 * yields the all-zero default that Uninitalized detects.
 */
using System;

namespace Tangle
{
    public struct AppVersion
    {
        public readonly uint Major;
        public readonly uint Minor;
        public readonly uint Revision;

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Revision}";
        }

        public AppVersion(uint major, uint minor, uint revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        /// <summary>
        /// True for 0.0.0, which is also what default(AppVersion) holds, so it cannot tell an
        /// explicit 0.0.0 from a failed parse.
        /// </summary>
        public bool Uninitalized()
        {
            return Major == 0 && Minor == 0 && Revision == 0;
        }

        private static string FixStringFormatting(string input, bool throwExceptions = true)
        {
            // More than three segments is rejected. When not throwing, the empty string returned
            // here makes the caller's parse of its single empty segment fail, which gives the
            // default version.
            if (input.Split('.').Length > 3)
            {
                if (throwExceptions)
                {
                    throw new ArgumentException("Invalid version number: " + input);
                }
                
                return string.Empty;
            }

            // Pads short input, e.g. "2" becomes "2.0.0" and "2.1" becomes "2.1.0".
            while (input.Split('.').Length < 3)
            {
                input += ".0";
            }

            return input;
        }

        public static AppVersion FromString(string input, bool throwExceptions = true)
        {
            input = FixStringFormatting(input, throwExceptions);
            string[] split = input.Split('.');
            
            uint[] uintTieredData = new uint[split.Length];
            for (int i = 0; i < split.Length; i++)
            {
                if (!uint.TryParse(split[i], out uintTieredData[i]))
                {
                    if (throwExceptions)
                    {
                        throw new ArgumentException("Version segment was not a uint: " + split[i]);
                    }

                    return new AppVersion();
                }
            }

            return FromUintArray(uintTieredData, throwExceptions);
        }

        /// <summary>
        /// Accepts exactly three elements only; FromString always passes three, so this length
        /// check matters for direct callers.
        /// </summary>
        public static AppVersion FromUintArray(uint[] array, bool throwExceptions = true)
        {
            if (array.Length != 3)
            {
                if (throwExceptions)
                {
                    throw new ArgumentException("Version segments not of length 3");
                }

                return new AppVersion();
            }

            return new AppVersion(array[0], array[1], array[2]);
        }
    }
}
