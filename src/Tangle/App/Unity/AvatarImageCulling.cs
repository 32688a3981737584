using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Turns the avatar image off while its visibility check reports it off screen, so hidden
    /// panels don't render it.
    /// </summary>
    public class AvatarImageCulling : MonoBehaviour
    {
        [SerializeField] private AvatarImage avatarImage;
        [SerializeField] private UIVisibilityCheck visibility;
        
        void OnEnable()
        {
            visibility.VisibilityChanged += OnVisibilityChanged;
            //We need to update visibility here incase its in the scrollview content panel and the onbecameinvisible
            //method wont update the inner isVisible boolean
            OnVisibilityChanged(visibility.IsVisible);
        }

        void OnDisable()
        {
            visibility.VisibilityChanged -= OnVisibilityChanged;
        }

        /// <summary>
        /// Called both from the event and directly on enable, so the image state always matches the
        /// current flag.
        /// </summary>
        void OnVisibilityChanged(bool visible)
        {
            avatarImage.enabled = visible;
        }
    }
}
