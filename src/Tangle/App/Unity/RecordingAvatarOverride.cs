/*
 * Replaces an avatar with one chosen from a list of JSON assets. Once the avatar reports a change,
 * it swaps the head reaction animator controller if an override is set.
 */
using Tangle.Avatar.Unity;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;

namespace Tangle.App.Unity
{
    public class RecordingAvatarOverride : MonoBehaviour
    {
        [SerializeField]
        AvatarCustomization avatarCustomization;
        [SerializeField]
        AvatarReactions avatarReactions;
        [SerializeField]
        RuntimeAnimatorController headAnimatorOverride;
        [SerializeField]
        TextAsset[] overrideJson;
        [SerializeField]
        int selectedJson;

        public void OverrideAvatar()
        {
            if(overrideJson != null)
            {
                // selectedJson picks the asset, either from the serialized field or from
                // SetSelectedJson.
                avatarCustomization.SetData(overrideJson[selectedJson].text);
                // The apply is tied to this component's lifetime and is not awaited.
                avatarCustomization.Apply(this.GetCancellationTokenOnDestroy(), true).Forget();
                avatarCustomization.AvatarChanged += OverrideAnimator;
            }
        }

        void OverrideAnimator()
        {
            // Unsubscribes on the first call, so each OverrideAvatar call swaps the controller at
            // most once.
            avatarCustomization.AvatarChanged -= OverrideAnimator;
            if(headAnimatorOverride != null)
            {
                avatarReactions.HeadReactions.ReactionAnimator.runtimeAnimatorController = headAnimatorOverride;
            }
        }

        /// <summary>
        /// The new index takes effect on the next OverrideAvatar call.
        /// </summary>
        public void SetSelectedJson(int value)
        {
            selectedJson = value;
        }
    }
}
