/*
 * Maps any color onto the style's named palette. GetDesignColor compares the color with each enum
 * member's lowercase "<name>-normal" value in the given Style and keeps the closest; the two
 * conversion methods run that match and read the winner's normal color back, so an input color
 * snaps to a palette color.
 */
using JalroLix.Core;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Tangle.Unity;
using UnityEngine;

namespace Tangle.UI
{
    public enum DesignSystemColor
    {
        Red,
        Orange,
        Yellow,
        Green,
        Teal,
        Blue,
        Purple,
        Pink
    }

    public static class DesignSystemColorUtility
    {
        public static Color ColorToDesignColor(Color color, Style style)
        {
            var designColor = GetDesignColor(color, style);

            var colorDesignNormalPropertyId = new PropertyID(designColor.ToString().ToLower() + "-normal");
            
            return style.GetValue<Color>(colorDesignNormalPropertyId);
        }

        public static Color Float4ToDesignColor(Float4 colorFloat, Style style)
        {
            var color = colorFloat.AsColor();

            var designColor = GetDesignColor(color, style);

            var colorDesignNormalPropertyId = new PropertyID(designColor.ToString().ToLower() + "-normal");
            
            return style.GetValue<Color>(colorDesignNormalPropertyId);
        }

        public static DesignSystemColor GetDesignColor(Color color, Style style)
        {
            var v2 = color.AsFloat4().AsVector4();

            // Red is returned if no distance beats infinity.
            var designColor = DesignSystemColor.Red;
            var colorDistance = Mathf.Infinity;
            var designColorNames = System.Enum.GetNames(typeof(DesignSystemColor));

            foreach (var colorName in designColorNames)
            {
                if (colorName == "Warning")
                {
                    continue;
                }

                var propertyID = new PropertyID(colorName.ToLower() + "-normal");
                var value = style.GetValue<Color>(propertyID);
                var vector4 = value.AsFloat4().AsVector4();
                // Vector3.Distance takes the Vector4s through Unity's implicit conversion, which
                // drops the fourth component, so only red, green and blue count and alpha is
                // ignored.
                var distance = Vector3.Distance(vector4, v2);

                // Strict less-than keeps the earlier enum member on a tie; a color equal to
                // blue-normal gives distance 0 and returns Blue unless an earlier entry also
                // matches exactly.
                if (distance < colorDistance)
                {
                    colorDistance = distance;
                    designColor = System.Enum.Parse<DesignSystemColor>(colorName);
                }
            }

            return designColor;
        }

        public static Color DesignSystemColorToColor(DesignSystemColor color, Style style)
        {
            var propertyID = new PropertyID(color.ToString().ToLower() + "-normal");

            return style.GetValue<Color>(propertyID);
        }
    }
}
