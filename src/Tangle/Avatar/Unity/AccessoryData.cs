/*
 * Defines one customization record per avatar category. Each record holds asset address strings
 * that come in through JSON (opt-in, keyed by the JsonProperty names) or Unity serialization. Load
 * turns those addresses into loaded Sprites, GameObjects or palette assets, and Release gives them
 * back. Each Load awaits ReloadAssetAsync once per address, in declaration order, and passes the
 * matching handle field by ref so the call can store the handle; Release later passes those same
 * handle fields to TryRelease. The public asset properties are only meaningful after Load
 * completes. A few records also parse string fields into an enum or a bool at load time, and the
 * empty color classes add little beyond a category ID to an inherited type.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    // Neck Accessory: Collar, Bowtie, Ribbon, etc.
    [Serializable]
    [AvatarCategoryID("AccessoryNeck")]
    [JsonObject(MemberSerialization.OptIn)]
    public class AccessoryNeckData : CustomizationData
    {
        /// <summary>
        /// The JSON key differs from the field name. With OptIn, only members marked JsonProperty,
        /// such as these address strings, are read or written, so the loaded Sprite properties and
        /// the handles never appear in the JSON.
        /// </summary>
        [JsonProperty("AccessoryNeckScalableSprite"), SerializeField]
        private string accessoryNeckScalableSpriteAddress;
        [JsonProperty("AccessoryNeckStaticSprite"), SerializeField]
        private string accessoryNeckStaticSpriteAddress;

        /// <summary>
        /// Holds no sprite until Load has awaited the matching address, and Release sets it back to
        /// null.
        /// </summary>
        public Sprite AccessoryNeckScalableSprite { get; private set; }
        public Sprite AccessoryNeckStaticSprite { get; private set; }

        /// <summary>
        /// Filled through the ref argument of ReloadAssetAsync and kept so Release can hand the
        /// same handle to TryRelease; it is a default handle if Load has never reached this slot.
        /// </summary>
        private AsyncOperationHandle<Sprite> _accessoryNeckScalableSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryNeckStaticSpriteHandle;

        public override async UniTask Load()
        {
            // The two loads run strictly one after another, so if this await throws, the static
            // sprite is never requested and its property keeps whatever value it had before.
            AccessoryNeckScalableSprite = await ReloadAssetAsync<Sprite>(ref _accessoryNeckScalableSpriteHandle, accessoryNeckScalableSpriteAddress);
            AccessoryNeckStaticSprite = await ReloadAssetAsync<Sprite>(ref _accessoryNeckStaticSpriteHandle, accessoryNeckStaticSpriteAddress);
        }

        public override void Release()
        {
            // Both fields are passed even when Load never ran or stopped partway, so TryRelease
            // can receive a default, never-filled handle here.
            TryRelease(_accessoryNeckScalableSpriteHandle);
            TryRelease(_accessoryNeckStaticSpriteHandle);

            // Clearing the properties after the handles are released means readers see null
            // instead of a reference to an asset whose handle has been given back.
            AccessoryNeckScalableSprite = null;
            AccessoryNeckStaticSprite = null;
        }
    }

    // Facial Accessory: Nosepad I, Nosepad II, Eye Patch.
    [Serializable]
    [AvatarCategoryID("AccessoryNose")]
    [JsonObject(MemberSerialization.OptIn)]
    public class AccessoryNoseData : CustomizationData
    {
        /// <summary>
        /// Same opt-in mapping as the neck record. Neither address goes through
        /// ThrowIfMissingAddress, so both reach ReloadAssetAsync exactly as deserialized.
        /// </summary>
        [JsonProperty("AccessoryNoseFrontSprite"), SerializeField]
        private string accessoryNoseFrontSpriteAddress;
        [JsonProperty("AccessoryNoseBackSprite"), SerializeField]
        private string accessoryNoseBackSpriteAddress;

        public Sprite AccessoryNoseFrontSprite { get; private set; }
        public Sprite AccessoryNoseBackSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryNoseFrontSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryNoseBackSpriteHandle;

        public override async UniTask Load()
        {
            // The back sprite is requested only after the front sprite's await completes, so a
            // failure on the front leaves the back handle untouched.
            AccessoryNoseFrontSprite = await ReloadAssetAsync<Sprite>(ref _accessoryNoseFrontSpriteHandle, accessoryNoseFrontSpriteAddress);
            AccessoryNoseBackSprite = await ReloadAssetAsync<Sprite>(ref _accessoryNoseBackSpriteHandle, accessoryNoseBackSpriteAddress);
        }

        public override void Release()
        {
            // Handles are released in the same front-then-back order in which Load filled them.
            TryRelease(_accessoryNoseFrontSpriteHandle);
            TryRelease(_accessoryNoseBackSpriteHandle);

            AccessoryNoseFrontSprite = null;
            AccessoryNoseBackSprite = null;
        }
    }

    // keeping it here to avoid breaking all the instance ids 
    [Serializable]
    [AvatarCategoryID("ApparelColor")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ApparelColorData : ColorCustomizationData
    {
        /// <summary>
        /// This field has no default value, so unless JSON or serialized data supplies the
        /// "Palette" key, Load depends entirely on what ThrowIfMissingAddress does with an absent
        /// address.
        /// </summary>
        [JsonProperty("Palette"), SerializeField]
        private string paletteAddress;

        /// <summary>
        /// Set by Load and reset to its default by Release; subclasses such as the eyewear color
        /// record inherit this same property and lifecycle.
        /// </summary>
        public AvatarApparelColorPalette Palette { get; private set; }
        
        private AsyncOperationHandle<AvatarApparelColorPalette> _paletteHandle;

        public override async UniTask Load()
        {
            // If this check throws, ReloadAssetAsync is never reached, and both _paletteHandle and
            // Palette keep their earlier values.
            ThrowIfMissingAddress(paletteAddress);
            Palette = await ReloadAssetAsync<AvatarApparelColorPalette>(ref _paletteHandle, paletteAddress);
        }

        public override void Release()
        {
            TryRelease(_paletteHandle);

            Palette = default;
        }
    }

    // Outfit (One-Piece): Casual Hoodie, Reindeer Sweater, Tuxedo, etc.
    [Serializable]
    [AvatarCategoryID("Apparel")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ApparelData : CustomizationData
    {
        /// <summary>
        /// Three of the ten addresses have defaults that name a sprite inside an atlas file, using
        /// the Addressables "file[sub-object]" form. Newtonsoft leaves an initializer's value in
        /// place when the key is absent, so a record without these keys still loads the default
        /// sprites.
        /// </summary>
        [JsonProperty("ApparelScalableColorSprite"), SerializeField]
        private string apparelScalableColorSpriteAddress = "Apparel/Atlas_Apparel_01.png[Apparel_01_Scalable_Color]";
        /// <summary>
        /// This slot has no default and no missing-address check; whatever the JSON holds,
        /// including nothing, is passed straight to ReloadAssetAsync.
        /// </summary>
        [JsonProperty("ApparelScalableStaticSprite"), SerializeField]
        private string apparelScalableStaticSpriteAddress;
        [JsonProperty("ApparelFrontColorSprite"), SerializeField]
        private string apparelFrontColorSpriteAddress;
        [JsonProperty("ApparelFrontStaticSprite"), SerializeField]
        private string apparelFrontStaticSpriteAddress;
        [JsonProperty("ApparelBackColorSprite"), SerializeField]
        private string apparelBackColorSpriteAddress;
        [JsonProperty("ApparelBackStaticSprite"), SerializeField]
        private string apparelBackStaticSpriteAddress;
        [JsonProperty("ApparelArm1ColorSprite"), SerializeField]
        private string apparelArm1ColorSpriteAddress = "Apparel/Atlas_Apparel_01.png[Apparel_01_Arm1_Color]";
        [JsonProperty("ApparelArm1StaticSprite"), SerializeField]
        private string apparelArm1StaticSpriteAddress;
        [JsonProperty("ApparelArm2ColorSprite"), SerializeField]
        private string apparelArm2ColorSpriteAddress = "Apparel/Atlas_Apparel_01.png[Apparel_01_Arm2_Color]";
        [JsonProperty("ApparelArm2StaticSprite"), SerializeField]
        private string apparelArm2StaticSpriteAddress;

        /// <summary>
        /// The ten properties pair with the ten address fields and the ten handles by position
        /// (Scalable, Front, Back, Arm1, Arm2), each with a Color and a Static variant. Adding a
        /// slot means adding a field, a property and a handle, plus a line in both Load and
        /// Release.
        /// </summary>
        public Sprite ApparelScalableColor { get; private set; }
        public Sprite ApparelScalableStatic { get; private set; }
        public Sprite ApparelFrontColor { get; private set; }
        public Sprite ApparelFrontStatic { get; private set; }
        public Sprite ApparelBackColor { get; private set; }
        public Sprite ApparelBackStatic { get; private set; }
        public Sprite ApparelArm1Color { get; private set; }
        public Sprite ApparelArm1Static { get; private set; }
        public Sprite ApparelArm2Color { get; private set; }
        public Sprite ApparelArm2Static { get; private set; }

        private AsyncOperationHandle<Sprite> _apparelScalableColorHandle;
        private AsyncOperationHandle<Sprite> _apparelScalableStaticHandle;
        private AsyncOperationHandle<Sprite> _apparelFrontColorHandle;
        private AsyncOperationHandle<Sprite> _apparelFrontStaticHandle;
        private AsyncOperationHandle<Sprite> _apparelBackColorHandle;
        private AsyncOperationHandle<Sprite> _apparelBackStaticHandle;
        private AsyncOperationHandle<Sprite> _apparelArm1ColorHandle;
        private AsyncOperationHandle<Sprite> _apparelArm1StaticHandle;
        private AsyncOperationHandle<Sprite> _apparelArm2ColorHandle;
        private AsyncOperationHandle<Sprite> _apparelArm2StaticHandle;

        public override async UniTask Load()
        {
            // Ten sequential awaits mean the total load time is the sum of the individual loads.
            // If any await throws, the properties after it are not assigned by this call.
            ApparelScalableColor = await ReloadAssetAsync<Sprite>(ref _apparelScalableColorHandle, apparelScalableColorSpriteAddress);
            ApparelScalableStatic = await ReloadAssetAsync<Sprite>(ref _apparelScalableStaticHandle, apparelScalableStaticSpriteAddress);
            ApparelFrontColor = await ReloadAssetAsync<Sprite>(ref _apparelFrontColorHandle, apparelFrontColorSpriteAddress);
            ApparelFrontStatic = await ReloadAssetAsync<Sprite>(ref _apparelFrontStaticHandle, apparelFrontStaticSpriteAddress);
            ApparelBackColor = await ReloadAssetAsync<Sprite>(ref _apparelBackColorHandle, apparelBackColorSpriteAddress);
            ApparelBackStatic = await ReloadAssetAsync<Sprite>(ref _apparelBackStaticHandle, apparelBackStaticSpriteAddress);
            ApparelArm1Color = await ReloadAssetAsync<Sprite>(ref _apparelArm1ColorHandle, apparelArm1ColorSpriteAddress);
            ApparelArm1Static = await ReloadAssetAsync<Sprite>(ref _apparelArm1StaticHandle, apparelArm1StaticSpriteAddress);
            ApparelArm2Color = await ReloadAssetAsync<Sprite>(ref _apparelArm2ColorHandle, apparelArm2ColorSpriteAddress);
            ApparelArm2Static = await ReloadAssetAsync<Sprite>(ref _apparelArm2StaticHandle, apparelArm2StaticSpriteAddress);
        }

        public override void Release()
        {
            // All ten handles are passed to TryRelease in the same order Load filled them, whether
            // or not Load got that far.
            TryRelease(_apparelScalableColorHandle);
            TryRelease(_apparelScalableStaticHandle);
            TryRelease(_apparelFrontColorHandle);
            TryRelease(_apparelFrontStaticHandle);
            TryRelease(_apparelBackColorHandle);
            TryRelease(_apparelBackStaticHandle);
            TryRelease(_apparelArm1ColorHandle);
            TryRelease(_apparelArm1StaticHandle);
            TryRelease(_apparelArm2ColorHandle);
            TryRelease(_apparelArm2StaticHandle);

            // After the handles are given back, the properties are cleared in the same slot order,
            // so a reader sees null for every slot.
            ApparelScalableColor = null;
            ApparelScalableStatic = null;
            ApparelFrontColor = null;
            ApparelFrontStatic = null;
            ApparelBackColor = null;
            ApparelBackStatic = null;
            ApparelArm1Color = null;
            ApparelArm1Static = null;
            ApparelArm2Color = null;
            ApparelArm2Static = null;
        }
    }

    // Background Color
    [Serializable]
    [AvatarCategoryID("BackgroundColor")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BackgroundColorData : ColorCustomizationData
    {
        /// <summary>
        /// The default address lets a record that lacks the "Palette" key still load a palette; the
        /// ThrowIfMissingAddress call in Load still runs on whatever value the field ends up with.
        /// </summary>
        [JsonProperty("Palette"), SerializeField]
        private string paletteAddress = "BgColorPalette/BgColorPalette_00.asset";

        /// <summary>
        /// Holds the loaded background palette once Load has finished.
        /// </summary>
        public AvatarBgColorPalette Palette { get; private set; }

        private AsyncOperationHandle<AvatarBgColorPalette> _paletteHandle;

        public override async UniTask Load()
        {
            // The check comes before ReloadAssetAsync, so if it throws, no palette handle is
            // stored for this call.
            ThrowIfMissingAddress(paletteAddress);
            Palette = await ReloadAssetAsync<AvatarBgColorPalette>(ref _paletteHandle, paletteAddress);
        }

        public override void Release()
        {
            // The stored palette handle is passed back through TryRelease.
            TryRelease(_paletteHandle);
        }
    }

    // Background
    [Serializable]
    [AvatarCategoryID("Background")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BackgroundData : CustomizationData
    {
        /// <summary>
        /// Only this sprite address goes through ThrowIfMissingAddress in Load; the prefab address
        /// below is passed to ReloadAssetAsync without that check.
        /// </summary>
        [JsonProperty("BackgroundSprite"), SerializeField]
        private string backgroundSpriteAddress;
        [JsonProperty("BackgroundPrefab"), SerializeField]
        private string backgroundPrefabAddress;
        
        public Sprite BackgroundSprite { get; private set; }
        /// <summary>
        /// Loaded as a GameObject asset; nothing here instantiates it into a scene.
        /// </summary>
        public GameObject BackgroundPrefab  { get; private set; }

        private AsyncOperationHandle<Sprite> _backgroundSpriteHandle;
        private AsyncOperationHandle<GameObject> _backgroundPrefabHandle;
        
        public override async UniTask Load()
        {
            ThrowIfMissingAddress(backgroundSpriteAddress);
            // The sprite is awaited before the prefab, so if the sprite fails, the prefab is never
            // requested.
            BackgroundSprite = await ReloadAssetAsync<Sprite>(ref _backgroundSpriteHandle, backgroundSpriteAddress);
            BackgroundPrefab = await ReloadAssetAsync<GameObject>(ref _backgroundPrefabHandle, backgroundPrefabAddress);
        }

        public override void Release()
        {
            // Both handles are released before the two properties are cleared.
            TryRelease(_backgroundSpriteHandle);
            TryRelease(_backgroundPrefabHandle);

            BackgroundSprite = null;
            BackgroundPrefab = null;
        }
    }

    // Facial Hair: Full Beard, Chin Strap, Sideburns(use the eyebrow slot), etc.
    [Serializable]
    [AvatarCategoryID("Beard")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BeardData : CustomizationData
    {
        /// <summary>
        /// The JSON key "BeardFrontSprite" feeds a property named BeardFrontMainSprite, and the
        /// masked key works the same way, so a rename has to track both spellings.
        /// </summary>
        [JsonProperty("BeardFrontSprite"), SerializeField]
        private string beardFrontSpriteAddress;
        [JsonProperty("BeardMaskedSprite"), SerializeField]
        private string beardMaskedSpriteAddress;

        public Sprite BeardFrontMainSprite { get; private set; }
        public Sprite BeardMaskedMainSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _beardFrontMainSpriteHandle;
        private AsyncOperationHandle<Sprite> _beardMaskedMainSpriteHandle;

        public override async UniTask Load()
        {
            // Front first, then masked; each handle field is filled by its own ReloadAssetAsync
            // call.
            BeardFrontMainSprite = await ReloadAssetAsync<Sprite>(ref _beardFrontMainSpriteHandle, beardFrontSpriteAddress);
            BeardMaskedMainSprite = await ReloadAssetAsync<Sprite>(ref _beardMaskedMainSpriteHandle, beardMaskedSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_beardFrontMainSpriteHandle);
            TryRelease(_beardMaskedMainSpriteHandle);

            BeardFrontMainSprite = null;
            BeardMaskedMainSprite = null;
        }
    }

    // Blush: Red Blush, Pink Blush, Blue Blush, etc.
    [Serializable]
    [AvatarCategoryID("Blush")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BlushData : CustomizationData
    {
        /// <summary>
        /// The sprite address has no default and is not checked before loading.
        /// </summary>
        [JsonProperty("BlushSprite"), SerializeField]
        private string blushSpriteAddress;
        /// <summary>
        /// Default is an empty string, and Enum.Parse&lt;BlendMode&gt; throws ArgumentException on
        /// an empty or unknown name. A usable record must therefore supply a BlendMode member name,
        /// or a numeric string, which Enum.Parse also accepts.
        /// </summary>
        [JsonProperty("BlendMode"), SerializeField]
        private string blendMode = "";

        /// <summary>
        /// The parsed copy of blendMode. It holds the enum's default value until Load has run.
        /// </summary>
        private BlendMode _blendMode;
        private AsyncOperationHandle<Sprite> _blushSpriteHandle;

        public BlendMode BlendMode => _blendMode;
        public Sprite BlushSprite { get; private set; }

        public override async UniTask Load()
        {
            // The parse runs before the sprite await, so a bad BlendMode string fails Load without
            // touching _blushSpriteHandle. This overload is case-sensitive, so a value that
            // differs from a member name only in letter case does not match.
            _blendMode = Enum.Parse<BlendMode>(blendMode);
            BlushSprite = await ReloadAssetAsync<Sprite>(ref _blushSpriteHandle, blushSpriteAddress);
        }

        public override void Release()
        {
            // Only the sprite has a handle to give back; the parsed blend mode stays as it was.
            TryRelease(_blushSpriteHandle);

            BlushSprite = null;
        }
    }

    // Body
    [Serializable]
    [AvatarCategoryID("Body")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BodyData : CustomizationData
    {
        /// <summary>
        /// Four addresses, none with defaults or missing-address checks, loaded in the order body,
        /// arm1, arm2, neck.
        /// </summary>
        [JsonProperty("BodySprite"), SerializeField]
        private string bodySpriteAddress;
        [JsonProperty("Arm1Sprite"), SerializeField]
        private string arm1SpriteAddress;
        [JsonProperty("Arm2Sprite"), SerializeField]
        private string arm2SpriteAddress;
        [JsonProperty("NeckSprite"), SerializeField]
        private string neckSpriteAddress;

        public Sprite BodySprite { get; private set; }
        public Sprite Arm1Sprite { get; private set; }
        public Sprite Arm2Sprite { get; private set; }
        public Sprite NeckSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _bodySpriteHandle;
        private AsyncOperationHandle<Sprite> _arm1SpriteHandle;
        private AsyncOperationHandle<Sprite> _arm2SpriteHandle;
        private AsyncOperationHandle<Sprite> _neckSpriteHandle;

        public override async UniTask Load()
        {
            // Each await finishes before the next starts, so an exception here leaves the arm and
            // neck sprites unrequested by this call.
            BodySprite = await ReloadAssetAsync<Sprite>(ref _bodySpriteHandle, bodySpriteAddress);
            Arm1Sprite = await ReloadAssetAsync<Sprite>(ref _arm1SpriteHandle, arm1SpriteAddress);
            Arm2Sprite = await ReloadAssetAsync<Sprite>(ref _arm2SpriteHandle, arm2SpriteAddress);
            NeckSprite = await ReloadAssetAsync<Sprite>(ref _neckSpriteHandle, neckSpriteAddress);
        }

        public override void Release()
        {
            // The four handles are given back in load order.
            TryRelease(_bodySpriteHandle);
            TryRelease(_arm1SpriteHandle);
            TryRelease(_arm2SpriteHandle);
            TryRelease(_neckSpriteHandle);
        }
    }

    // keeping it here to avoid breaking all the instance ids 
    [Serializable]
    [AvatarCategoryID("BodyType")]
    [JsonObject(MemberSerialization.OptIn)]
    public class BodyTypeData : CustomizationData
    {
        /// <summary>
        /// Here the JSON key is the camelCase field name itself, unlike the PascalCase keys used
        /// elsewhere, so stored data must use "bodyPrefabAddress". The default prefab address
        /// applies when that key is absent.
        /// </summary>
        [JsonProperty("bodyPrefabAddress"), SerializeField]
        private string bodyPrefabAddress = "Body/Body_03.prefab";
        
        public GameObject BodyPrefab  { get; private set; }
        private AsyncOperationHandle<GameObject> _bodyPrefabHandle;

        public override async UniTask Load()
        {
            // If the check throws, the prefab is not requested and the handle keeps its earlier
            // value.
            ThrowIfMissingAddress(bodyPrefabAddress);
            BodyPrefab = await ReloadAssetAsync<GameObject>(ref _bodyPrefabHandle, bodyPrefabAddress);
        }

        public override void Release()
        {
            TryRelease(_bodyPrefabHandle);
            
            BodyPrefab = null;
        }
    }

    /// <summary>
    /// Adds only its own category ID and serialization attributes; the fields, Load and Release all
    /// come from HairColorData.
    /// </summary>
    [Serializable]
    [AvatarCategoryID("EyebrowColor")]
    [JsonObject(MemberSerialization.OptIn)]
    public class EyebrowColorData : HairColorData
    {}

    // Eyebrows
    [Serializable]
    [AvatarCategoryID("Eyebrows")]
    [JsonObject(MemberSerialization.OptIn)]
    public class EyebrowData : CustomizationData
    {
        /// <summary>
        /// The default names one sprite inside an eyebrow atlas. There is no ThrowIfMissingAddress
        /// call, so an explicit null from JSON would reach ReloadAssetAsync unchanged.
        /// </summary>
        [JsonProperty("EyebrowSprite"), SerializeField]
        private string eyebrowSpriteAddress = "Eyebrows/Atlas_Eyebrow_03.png[Eyebrow_03]";

        public Sprite EyebrowSprite { get; private set; }
        private AsyncOperationHandle<Sprite> _eyebrowSpriteHandle;

        public override async UniTask Load()
        {
            // A single asset, so only one handle is stored and later given back by Release.
            EyebrowSprite = await ReloadAssetAsync<Sprite>(ref _eyebrowSpriteHandle, eyebrowSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_eyebrowSpriteHandle);
            
            EyebrowSprite = null;
        }
    }

    // Eye Color: Brown, Blue, Green, Red, etc.
    [Serializable]
    [AvatarCategoryID("EyeColor")]
    [JsonObject(MemberSerialization.OptIn)]
    public class EyeColorData : ColorCustomizationData
    {
        /// <summary>
        /// This default palette address is used when the key is absent, and ThrowIfMissingAddress
        /// in Load checks it before loading.
        /// </summary>
        [JsonProperty("Palette"), SerializeField]
        private string paletteAddress = "EyeColorPalette/EyeColorPalette_01.asset";
        /// <summary>
        /// A plain serialized int exposed unchanged through IrisColor; nothing in this class checks
        /// it against the loaded Palette.
        /// </summary>
        [JsonProperty("IrisColor"), SerializeField]
        private int irisColor;
        
        public AvatarColorSelectionPalette Palette  { get; private set; }
        public int IrisColor => irisColor;

        private AsyncOperationHandle<AvatarColorSelectionPalette> _paletteHandle;

        public override async UniTask Load()
        {
            ThrowIfMissingAddress(paletteAddress);
            // Only the palette is loaded; IrisColor needs no loading and is usable even before
            // Load.
            Palette = await ReloadAssetAsync<AvatarColorSelectionPalette>(ref _paletteHandle, paletteAddress);
        }

        public override void Release()
        {
            // The palette handle is returned before Palette is cleared.
            TryRelease(_paletteHandle);
            
            Palette = null;
        }
    }

    // Eyes: Eye Shape, Lashes, Iris, Eye Whites, etc.
    [Serializable]
    [AvatarCategoryID("EyesShape")]
    [JsonObject(MemberSerialization.OptIn)]
    public class EyesData : CustomizationData
    {
        /// <summary>
        /// The eye shape and tint flag are stored as strings and only parsed in Load. The defaults
        /// "Short" and "false" must stay valid for the EyeShape enum and bool.Parse, or every
        /// record missing those keys fails to load.
        /// </summary>
        [JsonProperty("EyeShape"), SerializeField]
        private string eyeShape = "Short";
        [JsonProperty("EyeTintable"), SerializeField]
        private string eyeTintable = "false";
        /// <summary>
        /// Of the four eye sprite addresses, only the iris has a default, again an atlas sub-sprite
        /// address.
        /// </summary>
        [JsonProperty("IrisSprite"), SerializeField]
        private string irisSpriteAddress = "Eyes/Atlas_Eyes_01.png[Eyes_01_Iris]";
        [JsonProperty("LashesSprite"), SerializeField]
        private string lashesSpriteAddress;
        [JsonProperty("EyeWhitesSprite"), SerializeField]
        private string eyeWhitesSpriteAddress;
        [JsonProperty("EyeSkinSprite"), SerializeField]
        private string eyeSkinSpriteAddress;
        
        /// <summary>
        /// The parsed values. They hold false and the EyeShape default until Load runs.
        /// </summary>
        private bool _eyeTintable;
        private EyeShape _eyeShape;
        public bool EyeTintable => _eyeTintable;
        public EyeShape EyeShape => _eyeShape;

        public Sprite IrisSprite { get; private set; }
        public Sprite LashesSprite { get; private set; }
        public Sprite EyeWhitesSprite { get; private set; }
        public Sprite EyeSkinSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _irisSpriteHandle;
        private AsyncOperationHandle<Sprite> _lashesSpriteHandle;
        private AsyncOperationHandle<Sprite> _eyeWhitesSpriteHandle;
        private AsyncOperationHandle<Sprite> _eyeSkinSpriteHandle;

        public override async UniTask Load()
        {
            // Both parses happen before any await, so a bad string throws before any sprite handle
            // is filled. bool.Parse ignores letter case and surrounding whitespace, so " TRUE "
            // yields true, but it throws FormatException for strings like "1" or "yes".
            _eyeShape = Enum.Parse<EyeShape>(eyeShape);
            _eyeTintable = bool.Parse(eyeTintable);
            // The four sprites load in sequence (iris, lashes, whites, skin), each filling its own
            // handle through the ref argument.
            IrisSprite = await ReloadAssetAsync<Sprite>(ref _irisSpriteHandle, irisSpriteAddress);
            LashesSprite = await ReloadAssetAsync<Sprite>(ref _lashesSpriteHandle, lashesSpriteAddress);
            EyeWhitesSprite = await ReloadAssetAsync<Sprite>(ref _eyeWhitesSpriteHandle, eyeWhitesSpriteAddress);
            EyeSkinSprite = await ReloadAssetAsync<Sprite>(ref _eyeSkinSpriteHandle, eyeSkinSpriteAddress);
        }

        public override void Release()
        {
            // All four handles are given back whether or not Load reached each slot; a slot Load
            // never reached still holds a default handle.
            TryRelease(_irisSpriteHandle);
            TryRelease(_lashesSpriteHandle);
            TryRelease(_eyeWhitesSpriteHandle);
            TryRelease(_eyeSkinSpriteHandle);

            // The sprites are cleared after release. EyeTintable and EyeShape keep their parsed
            // values, since they are not tied to any handle.
            IrisSprite = null;
            LashesSprite = null;
            EyeWhitesSprite = null;
            EyeSkinSprite = null;
        }
    }

    // For the eyeglass frame color and earrings, earings support 2 color
    [Serializable]
    [AvatarCategoryID("EyewearColor")]
    [JsonObject(MemberSerialization.OptIn)]
    public class EyewearColorData : ApparelColorData
    {
    }
}
