using UnityEngine;

namespace Tangle.App.Unity.Settings
{
    /// <summary>
    /// The "call end" (log out) button the app shows over its views: hidden on the login screen and
    /// when logging out, shown from server select on. The scene holds one; Instance is that one.
    /// </summary>
    public class Logout : MonoBehaviour
    {
        [SerializeField] private GameObject callEndButton;

        public static Logout Instance { get; private set; }

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void ShowCallEndButton() => callEndButton.SetActive(true);

        public void HideCallEndButton() => callEndButton.SetActive(false);
    }
}
