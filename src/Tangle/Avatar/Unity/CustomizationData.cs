/*
 * Defines one customization record per avatar category. Each record is filled from JSON and then
 * turns its string asset addresses into Unity assets through Addressables. Each concrete class
 * keeps its addresses in private serialized fields. Its Load awaits ReloadAssetAsync for each
 * address in turn and exposes the results through read-only properties, and Release frees the
 * handles and clears those properties. The properties hold assets only after JSON population is
 * followed by Load, and LoadSafely wraps Load with one retry from per-type default JSON. Overwrite
 * copies another record's serialized values into this one and leaves already loaded assets in
 * place until the next Load.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
	/// <summary>
	/// Eyewear record with a front and a back sprite layer; neither address is required.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Eyewear")]
	[Serializable]
	public class EyewearData : CustomizationData
	{
		/// <summary>
		/// Null until Load resolves the matching address, and null again after Release or when the
		/// address is empty.
		/// </summary>
		public Sprite EyewearFrontSprite { get; private set; }
		public Sprite EyewearBackSprite { get; private set; }

		/// <summary>
		/// The JSON key is named after the sprite property, but the value stored under it is an
		/// Addressables key string, not sprite data.
		/// </summary>
		[SerializeField]
		[JsonProperty(nameof(EyewearFrontSprite))]
		private string eyewearFrontSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(EyewearBackSprite))]
		private string eyewearBackSpriteAddress;

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _eyewearFrontSpriteHandle;
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _eyewearBackSpriteHandle;

		/// <summary>
		/// Loads run one after another, so the back sprite request starts only after the front one
		/// completes; an empty address yields a null sprite rather than an error.
		/// </summary>
		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			EyewearFrontSprite = await ReloadAssetAsync(ref _eyewearFrontSpriteHandle, eyewearFrontSpriteAddress);
			EyewearBackSprite = await ReloadAssetAsync(ref _eyewearBackSpriteHandle, eyewearBackSpriteAddress);
		}

		/// <summary>
		/// Handles are released before the properties are cleared; clearing the properties alone
		/// would leave the assets held by Addressables.
		/// </summary>
		public override void Release()
		{
			TryRelease(_eyewearFrontSpriteHandle);
			TryRelease(_eyewearBackSpriteHandle);

			EyewearFrontSprite = null;
			EyewearBackSprite = null;
		}
	}

	/// <summary>
	/// Adds no members: it reuses HairColorData's palette loading under a different category tag.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("FacialHairColor")]
	[Serializable]
	public class FacialHairColorData : HairColorData
	{
	}

	/// <summary>
	/// Finger layers made of fill, outline and drop shadow sprites, all three of which are
	/// required.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Fingies")]
	[Serializable]
	public class FingiesData : CustomizationData
	{
		public Sprite FingiesFillSprite { get; private set; }
		public Sprite FingiesOutlineSprite { get; private set; }
		public Sprite FingiesDropshadowSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(FingiesFillSprite))]
		private string fingiesFillAddress;

		[SerializeField]
		[JsonProperty(nameof(FingiesOutlineSprite))]
		private string fingiesOutlineAddress;

		[SerializeField]
		[JsonProperty(nameof(FingiesDropshadowSprite))]
		private string fingiesDropshadowAddress;

		private AsyncOperationHandle<Sprite> _fingiesFillSpriteHandle;
		private AsyncOperationHandle<Sprite> _fingiesOutlineSpriteHandle;
		private AsyncOperationHandle<Sprite> _fingiesDropshadowSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			// All three addresses are checked before any load starts, so a missing outline address
			// throws before the fill sprite is requested and no handle is taken.
			ThrowIfMissingAddress(fingiesFillAddress);
			ThrowIfMissingAddress(fingiesOutlineAddress);
			ThrowIfMissingAddress(fingiesDropshadowAddress);

			FingiesFillSprite = await ReloadAssetAsync(ref _fingiesFillSpriteHandle, fingiesFillAddress);
			FingiesOutlineSprite = await ReloadAssetAsync(ref _fingiesOutlineSpriteHandle, fingiesOutlineAddress);
			FingiesDropshadowSprite = await ReloadAssetAsync(ref _fingiesDropshadowSpriteHandle, fingiesDropshadowAddress);
		}

		public override void Release()
		{
			TryRelease(_fingiesFillSpriteHandle);
			TryRelease(_fingiesOutlineSpriteHandle);
			TryRelease(_fingiesDropshadowSpriteHandle);

			FingiesFillSprite = null;
			FingiesOutlineSprite = null;
			FingiesDropshadowSprite = null;
		}
	}

	/// <summary>
	/// Freckle overlay sprite plus a blend mode that is stored as text and parsed on load.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Freckles")]
	[Serializable]
	public class FrecklesData : CustomizationData
	{
		/// <summary>
		/// Returns the enum's default value until Load has parsed the stored name.
		/// </summary>
		public BlendMode BlendMode => _blendMode;
		public Sprite FrecklesSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(FrecklesSprite))]
		private string frecklesSpriteAddress;

		/// <summary>
		/// Holds an enum member name; when the JSON omits this key, the field keeps "Additive".
		/// </summary>
		[SerializeField]
		[JsonProperty(nameof(BlendMode))]
		private string blendMode = "Additive";

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _frecklesSpriteHandle;

		private BlendMode _blendMode;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			// Parsing happens before the sprite request, so an unknown name throws
			// ArgumentException and no load is attempted; LoadSafely would catch that and retry
			// with defaults.
			_blendMode = Enum.Parse<BlendMode>(blendMode);

			FrecklesSprite = await ReloadAssetAsync(ref _frecklesSpriteHandle, frecklesSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_frecklesSpriteHandle);

			FrecklesSprite = null;
		}
	}

	/// <summary>
	/// Color record whose only asset is a hair tone palette; its swatch strings come from
	/// ColorCustomizationData.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("HairColor")]
	[Serializable]
	public class HairColorData : ColorCustomizationData
	{
		public AvatarHairtonePalette Palette { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(Palette))]
		private string paletteAddress;

		private AsyncOperationHandle<AvatarHairtonePalette> _paletteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			// The palette address is mandatory, unlike most sprite addresses in this file.
			ThrowIfMissingAddress(paletteAddress);
			Palette = await ReloadAssetAsync(ref _paletteHandle, paletteAddress);
		}

		/// <summary>
		/// Releases the palette handle only.
		/// </summary>
		public override void Release()
		{
			TryRelease(_paletteHandle);
		}
	}

	/// <summary>
	/// Hair made of four sprite layers, each optional and loaded in the order main, volume, front,
	/// back.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryIDAttribute("Hairstyle")]
	[Serializable]
	public class HairData : CustomizationData
	{
		public Sprite HairMainSprite { get; private set; }
		public Sprite HairVolumeSprite { get; private set; }
		public Sprite HairFrontSprite { get; private set; }
		public Sprite HairBackSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(HairMainSprite))]
		private string hairMainSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(HairVolumeSprite))]
		private string hairVolumeSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(HairFrontSprite))]
		private string hairFrontSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(HairBackSprite))]
		private string hairBackSpriteAddress;

		private AsyncOperationHandle<Sprite> _hairMainSpriteHandle;
		private AsyncOperationHandle<Sprite> _hairVolumeSpriteHandle;
		private AsyncOperationHandle<Sprite> _hairFrontSpriteHandle;
		private AsyncOperationHandle<Sprite> _hairBackSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			HairMainSprite = await ReloadAssetAsync(ref _hairMainSpriteHandle, hairMainSpriteAddress);
			HairVolumeSprite = await ReloadAssetAsync(ref _hairVolumeSpriteHandle, hairVolumeSpriteAddress);
			HairFrontSprite = await ReloadAssetAsync(ref _hairFrontSpriteHandle, hairFrontSpriteAddress);
			HairBackSprite = await ReloadAssetAsync(ref _hairBackSpriteHandle, hairBackSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_hairMainSpriteHandle);
			TryRelease(_hairVolumeSpriteHandle);
			TryRelease(_hairFrontSpriteHandle);
			TryRelease(_hairBackSpriteHandle);

			HairMainSprite = null;
			HairVolumeSprite = null;
			HairFrontSprite = null;
			HairBackSprite = null;
		}
	}

	/// <summary>
	/// Head record pairing a sprite with a prefab asset.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Head")]
	[Serializable]
	public class HeadData : CustomizationData
	{
		public Sprite HeadSprite { get; private set; }
		public GameObject HeadShapePrefab { get; private set; }

		/// <summary>
		/// Serialized under "HeadShape" rather than the property name, so JSON must use that key.
		/// </summary>
		[SerializeField]
		[JsonProperty("HeadShape")]
		private string headShapePrefabAddress;

		[SerializeField]
		[JsonProperty(nameof(HeadSprite))]
		private string headSpriteAddress;

		private AsyncOperationHandle<Sprite> _headSpriteHandle;
		private AsyncOperationHandle<GameObject> _headShapePrefabHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			// Only the prefab address is required; an empty sprite address leaves HeadSprite null.
			ThrowIfMissingAddress(headShapePrefabAddress);

			HeadSprite = await ReloadAssetAsync(ref _headSpriteHandle, headSpriteAddress);
			HeadShapePrefab = await ReloadAssetAsync(ref _headShapePrefabHandle, headShapePrefabAddress);
		}


		public override void Release()
		{
			TryRelease(_headSpriteHandle);
			TryRelease(_headShapePrefabHandle);

			HeadSprite = null;
			HeadShapePrefab = null;
		}
	}

	/// <summary>
	/// Adds no members of its own; everything comes from ApparelColorData.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("HeadwearColor")]
	[Serializable]
	public class HeadwearColorData : ApparelColorData
	{
		
	}

	/// <summary>
	/// Headwear split into front, middle and back layers, each with a color and a static sprite,
	/// plus a hair mask setting.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Headwear")]
    [Serializable]
    public class HeadwearData : CustomizationData
    {
		/// <summary>
		/// Holds the enum default until Load parses hairMask.
		/// </summary>
		public HairMask HairMask => _hairMask;
		public Sprite HeadwearFrontColor { get; private set; }
		public Sprite HeadwearFrontStatic { get; private set; }

		public Sprite HeadwearMiddleColor { get; private set; }
		public Sprite HeadwearMiddleStatic { get; private set; }

		public Sprite HeadwearBackColor { get; private set; }
		public Sprite HeadwearBackStatic { get; private set; }

		/// <summary>
		/// Enum member name parsed in Load; "None" is used when the JSON omits the key.
		/// </summary>
		[SerializeField]
		[JsonProperty(nameof(HairMask))]
		private string hairMask = "None";

		[SerializeField]
		[JsonProperty("HeadwearFrontColorSprite")]
		private string headwearFrontColorSpriteAddress;

		[SerializeField]
		[JsonProperty("HeadwearFrontStaticSprite")]
		private string headwearFrontStaticSpriteAddress;

		[SerializeField]
		[JsonProperty("HeadwearMiddleColorSprite")]
		private string headwearMiddleColorSpriteAddress;

		[SerializeField]
		[JsonProperty("HeadwearMiddleStaticSprite")]
		private string headwearMiddleStaticSpriteAddress;

		[SerializeField]
		[JsonProperty("HeadwearBackColorSprite")]
		private string headwearBackColorSpriteAddress;

		[SerializeField]
		[JsonProperty("HeadwearBackStaticSprite")]
		private string headwearBackStaticSpriteAddress;

		private AsyncOperationHandle<Sprite> _thumbnailSpriteHandleHandle;
		private AsyncOperationHandle<Sprite> _headwearFrontColorHandle;
		private AsyncOperationHandle<Sprite> _headwearFrontStaticHandle;
		private AsyncOperationHandle<Sprite> _headwearMiddleColorHandle;
		private AsyncOperationHandle<Sprite> _headwearMiddleStaticHandle;
		private AsyncOperationHandle<Sprite> _headwearBackColorHandle;
		private AsyncOperationHandle<Sprite> _headwearBackStaticHandle;

		private HairMask _hairMask;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			// Parsed before any sprite request, so an invalid mask name aborts Load before any
			// handle is taken.
			_hairMask = Enum.Parse<HairMask>(hairMask);

			HeadwearFrontColor = await ReloadAssetAsync(ref _headwearFrontColorHandle, headwearFrontColorSpriteAddress);
			HeadwearFrontStatic = await ReloadAssetAsync(ref _headwearFrontStaticHandle, headwearFrontStaticSpriteAddress);
			HeadwearMiddleColor = await ReloadAssetAsync(ref _headwearMiddleColorHandle, headwearMiddleColorSpriteAddress);
			HeadwearMiddleStatic = await ReloadAssetAsync(ref _headwearMiddleStaticHandle, headwearMiddleStaticSpriteAddress);
			HeadwearBackColor = await ReloadAssetAsync(ref _headwearBackColorHandle, headwearBackColorSpriteAddress);
			HeadwearBackStatic = await ReloadAssetAsync(ref _headwearBackStaticHandle, headwearBackStaticSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_thumbnailSpriteHandleHandle);
			TryRelease(_headwearFrontColorHandle);
			TryRelease(_headwearFrontStaticHandle);
			TryRelease(_headwearMiddleColorHandle);
			TryRelease(_headwearMiddleStaticHandle);
			TryRelease(_headwearBackColorHandle);
			TryRelease(_headwearBackStaticHandle);

			HeadwearFrontColor = null;
			HeadwearFrontStatic = null;
			HeadwearMiddleColor = null;
			HeadwearMiddleStatic = null;
			HeadwearBackColor = null;
			HeadwearBackStatic = null;
		}
	}

	/// <summary>
	/// Base for color categories: three color strings read from JSON, with Load and Release left to
	/// subclasses.
	/// </summary>
	public abstract class ColorCustomizationData : CustomizationData
	{
		/// <summary>
		/// Kept as a raw string; this class does not parse it into a color.
		/// </summary>
		[JsonProperty(nameof(SwatchColor))]
		public string SwatchColor { get; protected set; }
		
		[JsonProperty(nameof(SecondarySwatchColor))]
		public string SecondarySwatchColor { get; protected set; }
		
		[JsonProperty(nameof(CheckmarkColor))]
		public string CheckmarkColor { get; protected set; }
	}

	/// <summary>
	/// Single optional moustache sprite.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Moustache")]
	[Serializable]
	public class MoustacheData : CustomizationData
	{
		public Sprite MoustacheSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(MoustacheSprite))]
		private string moustacheSpriteAddress;

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _moustacheSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			MoustacheSprite = await ReloadAssetAsync(ref _moustacheSpriteHandle, moustacheSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_moustacheSpriteHandle);

			MoustacheSprite = null;
		}
	}

	/// <summary>
	/// Mouth built from four optional sprite layers, loaded in declaration order.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Mouth")]
	[Serializable]
	public class MouthData : CustomizationData
	{
		public Sprite MouthSprite { get; private set; }
		public Sprite TeethSprite { get; private set; }
		public Sprite LipsSprite { get; private set; }
		public Sprite MouthSkinSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(MouthSprite))]
		private string mouthSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(TeethSprite))]
		private string teethSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(LipsSprite))]
		private string lipsSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(MouthSkinSprite))]
		private string mouthSkinSpriteAddress;

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _mouthSpriteHandle;
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _teethSpriteHandle;
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _lipsSpriteHandle;
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _mouthSkinSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			MouthSprite = await ReloadAssetAsync(ref _mouthSpriteHandle, mouthSpriteAddress);
			TeethSprite = await ReloadAssetAsync(ref _teethSpriteHandle, teethSpriteAddress);
			LipsSprite = await ReloadAssetAsync(ref _lipsSpriteHandle, lipsSpriteAddress);
			MouthSkinSprite = await ReloadAssetAsync(ref _mouthSkinSpriteHandle, mouthSkinSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_mouthSpriteHandle);
			TryRelease(_teethSpriteHandle);
			TryRelease(_lipsSpriteHandle);
			TryRelease(_mouthSkinSpriteHandle);

			MouthSprite = null;
			TeethSprite = null;
			LipsSprite = null;
			MouthSkinSprite = null;
		}
	}

	/// <summary>
	/// Nose line and skin sprites, both optional.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Nose")]
	[Serializable]
	public class NoseData : CustomizationData
	{
		public Sprite NoseLineSprite { get; private set; }
		public Sprite NoseSkinSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(NoseLineSprite))]
		private string noseLineSpriteAddress;

		[SerializeField]
		[JsonProperty(nameof(NoseSkinSprite))]
		private string noseSkinSpriteAddress;

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _noseLineSpriteHandle;
		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _noseSkinSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			NoseLineSprite = await ReloadAssetAsync(ref _noseLineSpriteHandle, noseLineSpriteAddress);
			NoseSkinSprite = await ReloadAssetAsync(ref _noseSkinSpriteHandle, noseSkinSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_noseLineSpriteHandle);
			TryRelease(_noseSkinSpriteHandle);

			NoseLineSprite = null;
			NoseSkinSprite = null;
		}
	}

	/// <summary>
	/// Skin color record whose asset is a skin tone palette with a required address.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("SkinColor")]
	[Serializable]
	public class SkinColorData : ColorCustomizationData
	{
		public AvatarSkintonePalette Palette { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(Palette))]
		private string paletteAddress;

		private AsyncOperationHandle<AvatarSkintonePalette> _paletteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			ThrowIfMissingAddress(paletteAddress);
			Palette = await ReloadAssetAsync(ref _paletteHandle, paletteAddress);
		}

		public override void Release()
		{
			TryRelease(_paletteHandle);

			// Cleared after the release so the property never points at an asset whose handle has
			// been freed.
			Palette = null;
		}
	}

	/// <summary>
	/// Single optional wrinkle overlay sprite.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[AvatarCategoryID("Wrinkles")]
	[Serializable]
	public class WrinklesData : CustomizationData
	{
		public Sprite WrinklesSprite { get; private set; }

		[SerializeField]
		[JsonProperty(nameof(WrinklesSprite))]
		private string wrinklesSpriteAddress;

		private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> _wrinklesSpriteHandle;

		public override async Cysharp.Threading.Tasks.UniTask Load()
		{
			WrinklesSprite = await ReloadAssetAsync(ref _wrinklesSpriteHandle, wrinklesSpriteAddress);
		}

		public override void Release()
		{
			TryRelease(_wrinklesSpriteHandle);

			WrinklesSprite = null;
		}
	}

	/// <summary>
	/// Common base: JSON metadata shared by every category, the Load/Release contract, and the
	/// handle helpers that subclasses call.
	/// </summary>
	public abstract class CustomizationData
	{
		/// <summary>
		/// A public field rather than a property; nothing in this file loads this address.
		/// </summary>
		[JsonProperty(nameof(ThumbnailAddress))]
		public string ThumbnailAddress;

		/// <summary>
		/// The private setter still receives its value from JSON because the member carries
		/// JsonProperty.
		/// </summary>
		[JsonProperty(nameof(CategoryID))]
		public int CategoryID { get; private set; }

		/// <summary>
		/// Read from the JSON key "GroupOrder" and kept as a string.
		/// </summary>
		[JsonProperty("GroupOrder")]
		public string GroupOrderID { get; private set; }

		/// <summary>
		/// Retries a failed Load once, after resetting this record's fields from the default JSON
		/// registered for its runtime type.
		/// </summary>
		public async Cysharp.Threading.Tasks.UniTask LoadSafely()
		{
			try
			{
				await Load();
			}
			catch (Exception)
			{
				// PopulateObject overwrites only the members present in the default JSON, and
				// other members keep their current values. Handles already taken by the first
				// attempt are still in the fields, so the retry's ReloadAssetAsync calls release
				// them. An exception from the second Load is not caught.
				JsonConvert.PopulateObject(AvatarData.DefaultCustomizationDataJson[GetType()], this);
				await Load();
			}
		}

		/// <summary>
		/// Copies the serialized (opt-in JSON) values of source into this instance; loaded assets
		/// are not serialized, so the properties keep their old assets until Load runs again.
		/// </summary>
		public void Overwrite<T>(T source) where T : CustomizationData
		{
			// The target's type must equal or derive from source's type. For example, a
			// HairColorData source into a FacialHairColorData target passes, but the reverse
			// throws.
			if (!source.GetType().IsAssignableFrom(GetType()))
				throw new ArgumentException($"{GetType().Name} is not assignable from {source.GetType().Name} and cannot be overwritten.");

			// Round-tripping through JSON copies only the members the concrete type opts in, which
			// for these classes are the JsonProperty members.
			var sourceJson = JsonConvert.SerializeObject(source);
			JsonConvert.PopulateObject(sourceJson, this);
		}

		/// <summary>
		/// Implementations resolve their addresses into assets and may throw on a missing required
		/// address or an invalid stored name.
		/// </summary>
		public abstract Cysharp.Threading.Tasks.UniTask Load();

		/// <summary>
		/// Implementations free their handles; calling this on a record that never loaded is
		/// harmless because of the validity check in TryRelease.
		/// </summary>
		public abstract void Release();

		/// <summary>
		/// Async methods cannot take ref parameters, so this plain method replaces the caller's
		/// handle field synchronously and returns an awaitable for the new load.
		/// </summary>
		protected static Cysharp.Threading.Tasks.UniTask<T> ReloadAssetAsync<T>(ref UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> currentHandle, string key) where T : UnityEngine.Object
		{
			// An empty key means no asset: the current handle is released at once and the awaited
			// result is null.
			if (string.IsNullOrEmpty(key))
			{
				TryRelease(currentHandle);
				return Cysharp.Threading.Tasks.UniTask.FromResult<T>(default);
			}

			// Copied so the lambda below captures the old handle value and not the ref, which by
			// then points at the new handle.
			var previousHandle = currentHandle;
			currentHandle = Addressables.LoadAssetAsync<T>(key);
			// The old asset stays loaded until the new load finishes. Reloading from address A to
			// address B frees A's handle only once B's operation completes, so there is no gap
			// with neither asset held.
			currentHandle.Completed += _ =>
			{
				TryRelease(previousHandle);
			};

			// Awaiting this yields the loaded asset, and a failed load surfaces as an exception to
			// the awaiting Load.
			return currentHandle.ToUniTask();
		}

		/// <summary>
		/// Accepts any handle, including the default value of a field that was never loaded.
		/// </summary>
		protected static void TryRelease<T>(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> handle)
		{
			// A default handle is not valid, so the IsValid check keeps it from being passed to
			// Addressables.Release.
			if (handle.IsValid())
				Addressables.Release(handle);
		}

		/// <summary>
		/// Used by Load implementations for addresses that must be present; the Addressables
		/// InvalidKeyException it throws is caught by LoadSafely like any other exception.
		/// </summary>
		protected static void ThrowIfMissingAddress(string key)
		{
			if (string.IsNullOrEmpty(key))
				throw new InvalidKeyException("Key is null or empty");
		}
	}
}
