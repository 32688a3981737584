/*
 * Holds the arrays of selectable customization items, one per category, deserialized from JSON by
 * matching public field names. At player start, a default instance is loaded synchronously from an
 * addressable TextAsset, parsed, and the asset released. If that asset is missing, DefaultIndex
 * stays null. Categories builds a map from item type to array by reflection on first use, and
 * Get<T> and GetByCategoryID look items up through that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Tangle.Avatar.Unity
{
    public class CustomizationDataIndex
    {
        public HeadData [] Head          ;
        public BodyTypeData [] BodyType    ;
        public HairColorData [] HairColor   ;
        public EyebrowColorData [] EyebrowColor;
        public FacialHairColorData [] FacialHairColor;
        public SkinColorData [] SkinColor   ;
        public EyeColorData [] EyeColor     ;
        public BackgroundColorData [] BgColor       ;
        public ApparelColorData [] ApparelColor  ;
        public HeadwearColorData [] HeadwearColor;
        public EyewearColorData [] EyewearColor ;

        public ApparelData [] Apparel       ;
        public EyesData [] Eyes          ;
        public EyebrowData [] Eyebrows      ;
        public NoseData [] Nose          ;
        public MouthData [] Mouth         ;
        public HairData [] Hair          ;
        public BeardData [] Beard         ;
        public MoustacheData [] Moustache     ;
        public EyewearData [] Eyewear       ;
        public HeadwearData [] Headwear      ;
        public FrecklesData [] Freckles      ;
        public WrinklesData [] Wrinkles      ;
        public BlushData [] Blush         ;
        public AccessoryBodyData [] AccessoryBody ;
        public AccessoryNeckData [] AccessoryNeck ;
        public AccessoryEarsData [] AccessoryEars ;
        public AccessoryNoseData [] AccessoryNose ;
        public AccessoryMouthData [] AccessoryMouth;
        public AccessoryFaceData [] AccessoryFace ;
        public AccessoryAnimalData [] AccessoryAnimal;
        public AccessoryChairData [] AccessoryChair;
        public BackgroundData [] Background    ;

        /// <summary>
        /// Null when the addressable text asset could not be loaded.
        /// </summary>
        public static CustomizationDataIndex DefaultIndex { get; private set; }

        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            const string defaultAddressableKey = "CustomizationDataIndex";
            // WaitForCompletion blocks until the asset is loaded, so DefaultIndex is set before
            // this method returns.
            var index = Addressables.LoadAssetAsync<TextAsset>(defaultAddressableKey).WaitForCompletion();

            if (index == null)
            {
                Debug.LogError($"CustomizationDataIndex is missing a default index. \"{defaultAddressableKey}\" addressable was not found.");
                return;
            }
            
            DefaultIndex = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomizationDataIndex>(index.text);
            // The parsed index keeps no reference to the text asset, so the asset handle can be
            // released right after parsing.
            Addressables.Release(index);
        }

        /// <summary>
        /// Filled on first access and never rebuilt, so reassigning a field afterwards is not
        /// reflected in lookups.
        /// </summary>
        private Dictionary<Type, CustomizationData[]> _categories;
        /// <summary>
        /// Keeps every public instance field whose type has an element type deriving from
        /// CustomizationData, keyed by that element type. A field left null maps to null. Two
        /// fields with the same element type would make ToDictionary throw.
        /// </summary>
        public Dictionary<Type, CustomizationData[]> Categories => _categories ??= GetType().GetFields()
            .Where(fieldInfo => fieldInfo.FieldType.GetElementType() is { } elementType && elementType.IsSubclassOf(typeof(CustomizationData)))
            .Select(fieldInfo => (fieldInfo.FieldType.GetElementType(), (CustomizationData[])fieldInfo.GetValue(this)))
            .ToDictionary(kvp => kvp.Item1, kvp => kvp.Item2);

        public T[] Get<T>() where T : CustomizationData
        {
            if (Categories.TryGetValue(typeof(T), out var items))
            {
                // The stored array was created as T[], so this cast succeeds. It returns null for
                // types that are not categories and for categories whose field is null.
                return (T[])items;
            }

            return null;
        }

        /// <summary>
        /// Linear scan that reads each key type's AvatarCategoryIDAttribute. The first type whose
        /// ID matches exactly wins. Types without the attribute never match.
        /// </summary>
        public CustomizationData[] GetByCategoryID(string categoryID)
        {
            foreach (var key in Categories.Keys)
            {
                var categoryIDAttribute = key.GetCustomAttribute<AvatarCategoryIDAttribute>();
                if (categoryIDAttribute?.CategoryID == categoryID)
                {
                    return Categories[key];
                }
            }

            return null;
        }
    }
}
