/*
 * Turns a hex color string into an opaque Unity Color, returning white for null or empty input.
 */
using UnityEngine;

namespace Tangle.Unity
{
    public static class HexToRGBConverter
    {
        public static Color HexToRGB(string hex)
        {
            var color = Color.white;
            if (!string.IsNullOrEmpty(hex))
            {
                int argb = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                // Only the low 24 bits are read: "FF8000" gives r=255, g=128, b=0, and any leading
                // alpha byte is ignored.
                int r = (argb >> 16) & 255;
                int g = (argb >> 8) & 255;
                int b = (argb >> 0) & 255;
                color = new Color(r / 255f, g / 255f, b / 255f);
            }
            return color;
        }
    }
}
