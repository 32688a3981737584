/*
 * Defines the animal accessory avatar category, which stores one sprite address read from JSON key
 * AccessoryAnimalSprite. Load resolves that address through the base-class helper and keeps the
 * handle, so Release can hand it back and clear the sprite.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Tangle.Avatar.Unity
{
    [System.Serializable]
    [AvatarCategoryID("AccessoryAnimal")]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class AccessoryAnimalData : CustomizationData
    {
        [JsonProperty("AccessoryAnimalSprite")]
        [SerializeField] private string accessoryAnimalSpriteAddress;

        public Sprite AccessoryAnimalSprite { get; private set; }

        private AsyncOperationHandle<Sprite> _accessoryAnimalSpriteHandle;

        public override async UniTask Load()
        {
            AccessoryAnimalSprite =
                await ReloadAssetAsync(ref _accessoryAnimalSpriteHandle, accessoryAnimalSpriteAddress);
        }

        public override void Release()
        {
            TryRelease(_accessoryAnimalSpriteHandle);
            // Cleared so the property no longer points at the sprite whose handle was just
            // released.
            AccessoryAnimalSprite = null;
        }
    }
}
