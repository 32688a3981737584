/*
 * Defines the ear accessory avatar category, which holds two sprite addresses, one per ear, each
 * under its own JSON key. Load resolves both addresses through the base-class helper and keeps a
 * handle for each. Release returns both handles and nulls both sprite properties.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    [System.Serializable]
    [AvatarCategoryID("AccessoryEars")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryEarsData : CustomizationData
    {
        [JsonProperty("AccessoryEar1Sprite")]
        [SerializeField] private string accessoryEar1SpriteAddress;

        [JsonProperty("AccessoryEar2Sprite")]
        [SerializeField] private string accessoryEar2SpriteAddress;

        public Sprite AccessoryEar1Sprite { get; private set; }
        public Sprite AccessoryEar2Sprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryEar1SpriteHandle;
        private AsyncOperationHandle<Sprite> _accessoryEar2SpriteHandle;

        public override async UniTask Load()
        {
            // Ear 1 finishes loading before ear 2 starts, so an exception here skips ear 2
            // entirely.
            AccessoryEar1Sprite =
                await ReloadAssetAsync(ref _accessoryEar1SpriteHandle, accessoryEar1SpriteAddress);
            AccessoryEar2Sprite =
                await ReloadAssetAsync(ref _accessoryEar2SpriteHandle, accessoryEar2SpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_accessoryEar1SpriteHandle);
            TryRelease(_accessoryEar2SpriteHandle);
            AccessoryEar1Sprite = null;
            AccessoryEar2Sprite = null;
        }
    }
}
