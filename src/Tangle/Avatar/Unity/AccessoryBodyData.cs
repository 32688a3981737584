/*
 * Defines the body accessory avatar category, with three sprites (scalable, front and back), each
 * stored as an address string under its own JSON key. Load resolves the three addresses one after
 * another through the base-class helper and keeps one handle per sprite. Release hands each handle
 * back and then nulls the matching property. The sprite properties are null until Load has run and
 * again after Release.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    /// <summary>
    /// Because JSON is opt-in, only the three address fields travel through JSON; the handles and
    /// Sprite properties exist only at runtime.
    /// </summary>
    [System.Serializable]
    [AvatarCategoryID("AccessoryBody")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryBodyData : CustomizationData
    {
        [JsonProperty("AccessoryBodyScalableSprite")]
        [SerializeField] private string accessoryBodyScalableSpriteAddress;

        [JsonProperty("AccessoryBodyFrontSprite")]
        [SerializeField] private string accessoryBodyFrontSpriteAddress;

        [JsonProperty("AccessoryBodyBackSprite")]
        [SerializeField] private string accessoryBodyBackSpriteAddress;

        public Sprite AccessoryBodyScalableSprite { get; private set; }
        public Sprite AccessoryBodyFrontSprite { get; private set; }
        public Sprite AccessoryBodyBackSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryBodyScalableSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryBodyFrontSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryBodyBackSpriteHandle;

        public override async UniTask Load()
        {
            // Each load is awaited in turn, so if one throws, the sprites after it keep whatever
            // value they had before.
            AccessoryBodyScalableSprite = await ReloadAssetAsync(ref _accessoryBodyScalableSpriteHandle, accessoryBodyScalableSpriteAddress);
            AccessoryBodyFrontSprite = await ReloadAssetAsync(ref _accessoryBodyFrontSpriteHandle, accessoryBodyFrontSpriteAddress);
            AccessoryBodyBackSprite = await ReloadAssetAsync(ref _accessoryBodyBackSpriteHandle, accessoryBodyBackSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_accessoryBodyScalableSpriteHandle);
            TryRelease(_accessoryBodyFrontSpriteHandle);
            TryRelease(_accessoryBodyBackSpriteHandle);
            AccessoryBodyScalableSprite = null;
            AccessoryBodyFrontSprite = null;
            AccessoryBodyBackSprite = null;
        }
    }
}
