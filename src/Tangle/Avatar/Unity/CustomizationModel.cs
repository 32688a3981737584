/*
 * Defines avatar customization options as enums, some with alias members that share another
 * member's value, plus an interface for receiving changed avatar data.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public enum BlendMode
    {
        Normal = 0,
        Multiply = 1,
        Additive = 2
    }
    public enum EyeShape
    {
        Short = 0,
        Tall = 1
    }

    public enum Framing
    {
        Full = 0,
        Head = 1,
        /// <summary>
        /// Alias of Full: both equal 0, so a value of 0 matches either name, and a switch cannot
        /// have case labels for both.
        /// </summary>
        FullBodySecondView = Full,
    }

    public enum HairMask
    {
        None = 0,
        Volume = 1,
        VolumeFront = 2,
        VolumeBack = 3,
        VolumeFrontBack = 4,
        All = 5
    }

    public interface ICustomizationBinding
    {
        void OnAvatarDataChanged(AvatarData data);
    }

    public enum ColorPalette
    {
        None = 0,
        SkinColorPalette = 1,
        HairColorPalette = 2,
        EyebrowColorPalette = 3,
        FacialHairColorPalette = 4,
        EyeColorPalette = 5,
        ApparelColorPalette = 6,
        HeadwearColorPalette = 7,
        EyewearColorPalette = 8,
        BgColorPalette = 9,
        /// <summary>
        /// Short aliases of the members above, e.g. Hair equals HairColorPalette at 2, so no new
        /// values are added.
        /// </summary>
        Skin = SkinColorPalette, Hair = HairColorPalette, Eyebrow = EyebrowColorPalette, Facial_Hair = FacialHairColorPalette,
        Eye = EyeColorPalette, Apparel = ApparelColorPalette, Headwear = HeadwearColorPalette, Eyewear = EyewearColorPalette,
        Background = BgColorPalette
    }
}
