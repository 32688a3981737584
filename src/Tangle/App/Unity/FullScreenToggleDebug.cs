using Tangle.App.Input;
using Zenject;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class FullScreenToggleDebug : MonoBehaviour
    {
        [SerializeField] GameObject parentContainer;
        [SerializeField] RawImage rawImage;

        InputSystemUIInputModule inputModule;
        IInputSystem _inputSystem;

        [Inject]
        public void Construct(IInputSystem inputSystem)
        {
            _inputSystem = inputSystem;
            // Subscribed on injection and removed in OnDestroy; if injection never ran, OnDestroy
            // would dereference a null _inputSystem.
            _inputSystem.TangleActions.Session.ToggleFullScreen.Performed += ToggleFullScreen;
        }

        void Start()
        {
            inputModule = FindObjectOfType<InputSystemUIInputModule>();
        }

        void OnDestroy()
        {
            _inputSystem.TangleActions.Session.ToggleFullScreen.Performed -= ToggleFullScreen;
        }

        public void ToggleFullScreen()
        {
            // An open full screen view always closes on the next toggle, whatever is under the
            // pointer.
            if (parentContainer.activeSelf)
            {
                DisableFullScreen();
                return;
            }

            // Uses the last UI raycast of pointer 0, so it acts on what is hovered rather than
            // clicked.
            var raycastResult = inputModule.GetLastRaycastResult(0);

            if (!raycastResult.isValid)
            {
                return;
            }

            //if clicked object is a stream
            var parent = raycastResult.gameObject.transform.parent;
            //Make sure we click a valid stream. The current stream's parent's name will be screenzoomui
            //In full screen we don't change the name, which allows us to click the "same" stream to disable
            if (parent.name == "screenzoomui")
            {
                // Shows the texture of the first UserPanelVideo found, not necessarily the hovered
                // stream.
                var raw = FindAnyObjectByType<UserPanelVideo>().GetComponentInChildren<RawImage>();
                EnableFullScreen(raw.texture);
            }

            else
            {
                Debug.Log("Mouseover a stream to activate.");
            }
        }

        public void EnableFullScreen(Texture newTexture)
        {
            rawImage.texture = newTexture;
            //this could be changed to allow bottom-up video, but is not in use.
            var isRightwayUp = false;
            var tform = rawImage.transform;
            var newScale = tform.transform.localScale;
            // Keeps the magnitude of the y scale and forces it negative, flipping the image
            // vertically; repeated calls do not flip it back.
            newScale.y = Mathf.Abs(newScale.y) * (isRightwayUp ? 1f : -1f);
            tform.transform.localScale = newScale;

            parentContainer.SetActive(true);
        }

        public void DisableFullScreen()
        {
            // Clearing the texture drops the reference to the stream's texture while hidden.
            rawImage.texture = null;
            parentContainer.SetActive(false);
        }
    }
}
