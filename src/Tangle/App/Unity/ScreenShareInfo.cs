/*
 * Shows or hides a screen-share indicator made of an image and a text label, and starts hidden as
 * soon as Zenject injects it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class ScreenShareInfo : MonoBehaviour
    {
        [SerializeField]
        private Image _image;
        
        [SerializeField]
        private TextMeshProUGUI _text;

        [Inject]
        public void Construct()
        {
            Toggle(false);
        }

        public void Toggle(bool isOn)
        {
            _image.enabled = isOn;
            _text.enabled = isOn;
        }
    }
}
