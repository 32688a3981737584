/*
 * Opens a serialized URL on click, playing the injected click sound first; calling Open directly
 * skips the sound.
 */
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.UI.Actions
{
    [AddComponentMenu("tangle/UI/Actions/Open URL")]
    public class OpenURL : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Passed to Application.OpenURL as is.
        /// </summary>
        public string url;

        IAudioFXService _audioFX;

        [Inject]
        public void Construct(IAudioFXService audioFXService)
        {
            _audioFX = audioFXService;
        }

        public void Open()
        {
            Application.OpenURL(url);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _audioFX.Play(AudioKey.CLICK);
            Open();
        }
    }
}
