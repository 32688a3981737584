/*
 * Defines the chair accessory avatar category, which stores one sprite address under JSON key
 * AccessoryChairSprite. Load resolves it into a Sprite and keeps the handle, and Release gives the
 * handle back and clears the sprite.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    [System.Serializable]
    [AvatarCategoryID("AccessoryChair")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryChairData : CustomizationData
    {
        [JsonProperty("AccessoryChairSprite")]
        [SerializeField] private string accessoryChairSpriteAddress;

        public Sprite AccessoryChairSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryChairSpriteHandle;

        public override async UniTask Load()
        {
            // The handle field is passed by ref so the helper can store the new handle here for
            // Release to use later.
            AccessoryChairSprite =
                await ReloadAssetAsync(ref _accessoryChairSpriteHandle, accessoryChairSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_accessoryChairSpriteHandle);
            AccessoryChairSprite = null;
        }
    }
}
