/*
 * Runs a splash screen. Begin picks a logo from the remote configuration, makes the canvas group
 * opaque and input-blocking, then waits fadeSeconds. End fades it out along fadeCurve and stops
 * blocking. SetStatus swaps the status text's localization entry. The config must be injected
 * before Begin, because choosing the logo reads it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity
{
    public class Splash : MonoBehaviour
    {
        [Space]
        [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image _logo;
        [SerializeField] private Sprite[] _logoSprites;
        [SerializeField] private Text _statusText;
        [SerializeField] private float fadeSeconds = 0.5f;

        private IRemoteConfiguration _config;
        
        [Inject]
        public void Construct(IRemoteConfiguration config)
        {
            _config = config;
        }
        
        public async UniTask Begin(CancellationToken cancellationToken)
        {
            SetLogo();
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            await UniTask.Delay(TimeSpan.FromSeconds(fadeSeconds), cancellationToken: cancellationToken);
        }

        public async UniTask End(CancellationToken cancellationToken)
        {
            // Alpha is 1 minus the curve value, so the default ease curve fades from fully visible
            // to invisible.
            await Tween(t => canvasGroup.alpha = 1f - fadeCurve.Evaluate(t), fadeSeconds, cancellationToken);
            canvasGroup.blocksRaycasts = false;
        }

        public void SetStatus(string localizedStringID)
        {
            _statusText.LocalizedString.TableEntryReference = localizedStringID;
        }
        
        private async UniTask Tween(Action<float> step, float seconds, CancellationToken cancellationToken)
        {
            var t = 0f;
            while (!Mathf.Approximately(t, 1.0f))
            {
                await UniTask.NextFrame(cancellationToken);
                // Each frame t advances by elapsed time over seconds, clamped to 1. With 0.5
                // seconds at 60 fps that is about 30 frames, and the loop ends only after step has
                // received 1. A zero duration gives infinity, which is clamped to 1 and finishes
                // in one frame.
                t = Mathf.Clamp01(t + Time.deltaTime / seconds);
                step(t);
            }
        }

        private void SetLogo()
        {
            // "a" selects the first sprite and "b" the second. A missing key falls back to the
            // first, while any other value leaves the sprite unchanged.
            if (_config.AppAttributes.ServicesConfig.TryGetValue("splash", out var splash))
            {
                switch (splash)
                {
                    case "a":
                        _logo.sprite = _logoSprites[0];
                        break;
                    case "b":
                        _logo.sprite = _logoSprites[1];
                        break;
                }
            }
            else
            {
                _logo.sprite = _logoSprites[0];
            }
        }
    }
}
