/*
 * Defines the mouth accessory avatar category, which holds a top and a bottom sprite address under
 * their own JSON keys. Load resolves top, then bottom, and keeps a handle for each. Release
 * returns both handles and clears both sprites.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    /// <summary>
    /// The category ID here is MouthAccessory, while AvatarData stores this class under JSON key
    /// AccessoryMouth; GetByCategoryID finds it only when given MouthAccessory.
    /// </summary>
    [System.Serializable]
    [AvatarCategoryID("MouthAccessory")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryMouthData : CustomizationData
    {
        [JsonProperty("AccessoryMouthTopSprite")]
        [SerializeField] private string accessoryMouthTopSpriteAddress;

        [JsonProperty("AccessoryMouthBottomSprite")]
        [SerializeField] private string accessoryMouthBottomSpriteAddress;

        public Sprite AccessoryMouthTopSprite { get; private set; }
        public Sprite AccessoryMouthBottomSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryMouthTopSpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryMouthBottomSpriteHandle;

        public override async UniTask Load()
        {
            AccessoryMouthTopSprite = await ReloadAssetAsync(ref _accessoryMouthTopSpriteHandle, accessoryMouthTopSpriteAddress);
            AccessoryMouthBottomSprite = await ReloadAssetAsync(ref _accessoryMouthBottomSpriteHandle, accessoryMouthBottomSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_accessoryMouthTopSpriteHandle);
            TryRelease(_accessoryMouthBottomSpriteHandle);
            AccessoryMouthTopSprite = null;
            AccessoryMouthBottomSprite = null;
        }
    }
}
