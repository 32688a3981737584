/*
 * Static one-line helpers that set text, font style, color or enabled state on TextMeshPro texts
 * and UI Images.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.UI 
{
    public static class UIUtility
    {
        /*******************************
         * Change Texts
        /******************************/

        public static void ChangeText(TMP_Text text, string newPlaceholderText)
        {
            text.text = newPlaceholderText;
        }

        public static void ChangeTextStyle(TMP_Text text, FontStyles fontStyles)
        {
            text.fontStyle = fontStyles;
        }

        public static void ChangeTextColor(TMP_Text text, Color color)
        {
            text.color = color;
        }

        /// <summary>
        /// Color is a struct passed by value, so this only returns newColor; the caller's variable
        /// changes only if it assigns the result.
        /// </summary>
        public static Color ChangeColor(Color colorToChange, Color newColor)
        {
            colorToChange = newColor;
            return colorToChange;
        }

        /*******************************
        * Change Images
        /******************************/

        public static void ChangeImageColor(Image image, Color color)
        {
            image.color = color;
        }

        /// <summary>
        /// Disables only the Image component; its GameObject and children stay active.
        /// </summary>
        public static void ToggleImageVisibility(Image image, bool shown)
        {
            image.enabled = shown;
        }

        public static void ToggleTextVisibility(TMP_Text text, bool shown)
        {
            text.enabled = shown;
        }
    }
}
