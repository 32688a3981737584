/*
 * Models a full avatar as a set of customization categories, each a separate object that is read
 * and written as a named JSON property. At startup, Initialize loads a default avatar JSON text
 * asset and also stores one JSON string per category. Overwrite methods rebuild an instance from
 * that default, optionally layered with caller JSON. Categories uses reflection to collect every
 * category property into a type-keyed dictionary, and lookup, LoadAll and ReleaseAll all work from
 * it. The expected order is to overwrite first, then LoadAll before the sprites are used, and
 * ReleaseAll when done.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AvatarData
    {
        /// <summary>
        /// The dictionary is built on first access to Categories and then reused. It keeps the
        /// category instances that existed at that moment and is never rebuilt.
        /// </summary>
        private Dictionary<Type, CustomizationData> _categories;

        // Version number is a string in format "Major.Minor.Patch"
        [JsonProperty("Version")]
        public string Version { get; private set; } = "0.0.0";

        /// <summary>
        /// Every category field starts as a new instance, so a fresh AvatarData has all categories
        /// before any JSON is applied. Include means an explicit JSON null is assigned to the field
        /// rather than skipped.
        /// </summary>
        [JsonProperty("BodyType", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BodyTypeData bodyType = new BodyTypeData();

        [JsonProperty("Body", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BodyData body = new BodyData();

        [JsonProperty("HairColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private HairColorData hairColor = new HairColorData();

        [JsonProperty("EyebrowColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyebrowColorData eyebrowColor = new EyebrowColorData();

        [JsonProperty("FacialHairColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private FacialHairColorData facialHairColor = new FacialHairColorData();

        [JsonProperty("SkinColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private SkinColorData skinColor = new SkinColorData();

        [JsonProperty("EyeColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyeColorData eyeColor = new EyeColorData();

        [JsonProperty("BgColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BackgroundColorData bgColor = new BackgroundColorData();

        [JsonProperty("ApparelColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private ApparelColorData apparelColor = new ApparelColorData();

        [JsonProperty("HeadwearColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private HeadwearColorData headwearColor = new HeadwearColorData();

        [JsonProperty("EyewearColor", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyewearColorData eyewearColor = new EyewearColorData();

        [JsonProperty("Apparel", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private ApparelData apparel = new ApparelData();

        [JsonProperty("Head", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private HeadData head = new HeadData();

        [JsonProperty("Eyes", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyesData eyes = new EyesData();

        [JsonProperty("Eyebrows", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyebrowData eyebrows = new EyebrowData();

        [JsonProperty("Nose", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private NoseData nose = new NoseData();

        [JsonProperty("Mouth", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private MouthData mouth = new MouthData();

        [JsonProperty("Hair", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private HairData hair = new HairData();

        [JsonProperty("Beard", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BeardData beard = new BeardData();

        [JsonProperty("Moustache", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private MoustacheData moustache = new MoustacheData();

        [JsonProperty("Eyewear", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private EyewearData eyewear = new EyewearData();

        [JsonProperty("Headwear", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private HeadwearData headwear = new HeadwearData();

        [JsonProperty("Freckles", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private FrecklesData freckles = new FrecklesData();

        [JsonProperty("Wrinkles", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private WrinklesData wrinkles = new WrinklesData();

        [JsonProperty("Blush", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BlushData blush = new BlushData();

        [JsonProperty("AccessoryBody", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryBodyData accessoryBody = new AccessoryBodyData();

        [JsonProperty("AccessoryNeck", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryNeckData accessoryNeck = new AccessoryNeckData();

        [JsonProperty("AccessoryEars", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryEarsData accessoryEars = new AccessoryEarsData();

        [JsonProperty("AccessoryNose", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryNoseData accessoryNose = new AccessoryNoseData();

        [JsonProperty("AccessoryMouth", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryMouthData accessoryMouth = new AccessoryMouthData();

        [JsonProperty("AccessoryFace", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryFaceData accessoryFace = new AccessoryFaceData();

        [JsonProperty("AccessoryAnimal", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryAnimalData accessoryAnimal = new AccessoryAnimalData();

        [JsonProperty("AccessoryChair", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private AccessoryChairData accessoryChair = new AccessoryChairData();

        [JsonProperty("Background", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private BackgroundData background = new BackgroundData();

        [JsonProperty("Fingies", NullValueHandling = NullValueHandling.Include)]
        [SerializeField] private FingiesData fingies = new FingiesData();

        /// <summary>
        /// Text of the DefaultAvatarData asset. It stays null until Initialize has run, and both
        /// Overwrite methods pass it to PopulateObject.
        /// </summary>
        public static string DefaultAvatarDataJson { get; private set; }
        /// <summary>
        /// Maps each category type to that category serialized on its own from the default avatar.
        /// For example, the AccessoryChairData entry holds only the chair object's JSON.
        /// </summary>
        public static Dictionary<Type, string> DefaultCustomizationDataJson { get; private set; } = new Dictionary<Type, string>();

        /// <summary>
        /// Runs on its own when the player starts. It blocks on WaitForCompletion, so the default
        /// JSON is available to code that runs later.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            var defaultAvatarDataAsset = Addressables.LoadAssetAsync<TextAsset>("DefaultAvatarData").WaitForCompletion();
            DefaultAvatarDataJson = defaultAvatarDataAsset.text;
            // The text was already copied into a string, so the asset can be released immediately.
            Addressables.Release(defaultAvatarDataAsset);

            // Cleared first because Add throws on a duplicate key if Initialize runs more than
            // once.
            DefaultCustomizationDataJson.Clear();
            var avatarData = JsonConvert.DeserializeObject<AvatarData>(DefaultAvatarDataJson);
            // Categories on this temporary instance supplies the type keys, so the map holds
            // exactly the category types that Categories reports.
            foreach (var (type, data) in avatarData.Categories)
            {
                DefaultCustomizationDataJson.Add(type, JsonConvert.SerializeObject(data));
            }
        }

        public BodyTypeData BodyType => bodyType;
        public BodyData Body => body;
        public HairColorData HairColor => hairColor;
        public EyebrowColorData EyebrowColor => eyebrowColor;
        public FacialHairColorData FacialHairColor => facialHairColor;
        public SkinColorData SkinColor => skinColor;
        public EyeColorData EyeColor => eyeColor;
        public BackgroundColorData BgColor => bgColor;
        public ApparelColorData ApparelColor => apparelColor;
        public HeadwearColorData HeadwearColor => headwearColor;
        public EyewearColorData EyewearColor => eyewearColor;
        public ApparelData Apparel => apparel;
        public HeadData Head => head;
        public EyesData Eyes => eyes;
        public EyebrowData Eyebrows => eyebrows;
        public NoseData Nose => nose;
        public MouthData Mouth => mouth;
        public HairData Hair => hair;
        public BeardData Beard => beard;
        public MoustacheData Moustache => moustache;
        public EyewearData Eyewear => eyewear;
        public HeadwearData Headwear => headwear;
        public FrecklesData Freckles => freckles;
        public WrinklesData Wrinkles => wrinkles;
        public BlushData Blush => blush;
        public AccessoryBodyData AccessoryBody => accessoryBody;
        public AccessoryNeckData AccessoryNeck => accessoryNeck;
        public AccessoryEarsData AccessoryEars => accessoryEars;
        public AccessoryNoseData AccessoryNose => accessoryNose;
        public AccessoryMouthData AccessoryMouth => accessoryMouth;
        public AccessoryFaceData AccessoryFace => accessoryFace;
        public AccessoryAnimalData AccessoryAnimal => accessoryAnimal;
        public AccessoryChairData AccessoryChair => accessoryChair;
        public BackgroundData Background => background;
        public FingiesData Fingies => fingies;

        /// <summary>
        /// Reflects over public instance properties and keeps those whose declared type derives
        /// from CustomizationData. The base type itself is excluded, and so is this
        /// Dictionary-typed property. Each property type becomes a key, so two properties of the
        /// same category type would make ToDictionary throw.
        /// </summary>
        public Dictionary<Type, CustomizationData> Categories
        {
            get
            {
                if (_categories != null)
                {
                    return _categories;
                }

                // Values are read through the getters, so a field set to null by JSON yields a
                // null entry, which LoadAll and ReleaseAll would then call methods on.
                return _categories = GetType()
                    .GetProperties()
                    .Where(fi => fi.PropertyType.IsSubclassOf(typeof(CustomizationData)))
                    .Select(fieldInfo => (key: fieldInfo.PropertyType, value: (CustomizationData)fieldInfo.GetValue(this)))
                    .ToDictionary(kvp => kvp.key, kvp => kvp.value);
            }
        }

        /// <summary>
        /// Matches the exact type key only, so asking for a base type or an unlisted type returns
        /// null instead of throwing.
        /// </summary>
        public T Get<T>()
            where T : CustomizationData
        {
            return Categories.TryGetValue(typeof(T), out var data) ? (T)data : null;
        }


        /// <summary>
        /// Scans keys in dictionary order and reads the AvatarCategoryID attribute on each call.
        /// Types without the attribute are skipped. The string comparison is ordinal and
        /// case-sensitive, and the first match wins.
        /// </summary>
        public CustomizationData GetByCategoryID(string categoryID)
        {
            foreach (var key in Categories.Keys)
            {
                var categoryAttribute = key.GetCustomAttribute<AvatarCategoryIDAttribute>();
                if (categoryAttribute != null && categoryAttribute.CategoryID == categoryID)
                    return Categories[key];
            }

            return null;
        }

        /// <summary>
        /// Actively Release all addressable assets.
        /// </summary>
        public void ReleaseAll()
        {
            // Release runs for every category, whether or not it was loaded.
            foreach (var data in Categories.Values)
                data.Release();
        }
        /// <summary>
        /// Overwrite this instance from JSON data.
        /// </summary>
        /// <param name="json">JSON data to overwrite</param>
        public void OverwriteFromJson(string json)
        {
            // Uses default as base
            JsonConvert.PopulateObject(DefaultAvatarDataJson, this);
            
            // Applying the default first means keys missing from json keep their default values,
            // not earlier ones. For example, json holding only Hair resets every other category to
            // the default. A null, empty or whitespace json leaves the defaults as they are.
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonConvert.PopulateObject(json, this);
            }
        }

        /// <summary>
        /// Overwrite this instance from default settings.
        /// </summary>
        public void OverwriteFromDefault()
        {
            // Only properties present in the default JSON are overwritten; anything it does not
            // mention keeps its current value.
            JsonConvert.PopulateObject(DefaultAvatarDataJson, this);
        }
        
        /// <summary>
        /// Load all resources of all categories.
        /// </summary>
        /// <param name="safely">
        /// Should you handle errors of each asset loading. 
        /// </param>
        public async UniTask LoadAll(CancellationToken cancellationToken, bool safely = true)
        {
            // All categories start loading together and WhenAll waits for every one of them.
            // Within a single category, sprites still load in sequence. With safely false, an
            // exception from any Load surfaces from the awaited WhenAll.
            if (safely)
            {
                await UniTask.WhenAll(Categories.Values.Select(d => d.LoadSafely()));
            }
            else
            {
                await UniTask.WhenAll(Categories.Values.Select(d => d.Load()));
            }
            
            // The token is checked only after every load has finished. It does not stop loads in
            // flight, and if cancellation was requested it throws with the assets already loaded.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
