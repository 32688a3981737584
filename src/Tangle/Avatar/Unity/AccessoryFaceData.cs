/*
 * Defines the face accessory avatar category, whose three sprite layers (base, middle and front)
 * each come from an address string under its own JSON key. Load resolves the layers in that order
 * through the base-class helper and keeps one handle per layer. Release returns every handle first
 * and then nulls every property, so nothing is left pointing at released sprites. Read the
 * properties only after Load has completed.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    /// <summary>
    /// Opt-in serialization limits JSON to the three address fields; handles and loaded sprites
    /// never appear in serialized output.
    /// </summary>
    [System.Serializable]
    [AvatarCategoryID("AccessoryFace")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryFaceData : CustomizationData
    {
        [JsonProperty("AccessoryFaceSprite")]
        [SerializeField] private string accessoryFaceSpriteAddress;

        [JsonProperty("AccessoryFaceMiddleSprite")]
        [SerializeField] private string accessoryFaceMiddleSpriteAddress;

        [JsonProperty("AccessoryFaceFrontSprite")]
        [SerializeField] private string accessoryFaceFrontSpriteAddress;

        public Sprite AccessoryFaceSprite { get; private set; }
        public Sprite AccessoryFaceMiddleSprite { get; private set; }
        public Sprite AccessoryFaceFrontSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryFaceSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryFaceMiddleSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryFaceFrontSpriteHandle;

        public override async UniTask Load()
        {
            AccessoryFaceSprite = await ReloadAssetAsync(ref _accessoryFaceSpriteHandle, accessoryFaceSpriteAddress);
            AccessoryFaceMiddleSprite = await ReloadAssetAsync(ref _accessoryFaceMiddleSpriteHandle, accessoryFaceMiddleSpriteAddress);
            AccessoryFaceFrontSprite = await ReloadAssetAsync(ref _accessoryFaceFrontSpriteHandle, accessoryFaceFrontSpriteAddress);
        }

        /// <summary>
        /// All three handles go to TryRelease even if Load never ran or failed partway, so that
        /// helper decides whether each handle has anything to free.
        /// </summary>
        public override void Release()
        {
            TryRelease(_accessoryFaceSpriteHandle);
            TryRelease(_accessoryFaceMiddleSpriteHandle);
            TryRelease(_accessoryFaceFrontSpriteHandle);
            AccessoryFaceSprite = null;
            AccessoryFaceMiddleSprite = null;
            AccessoryFaceFrontSprite = null;
        }
    }
}
