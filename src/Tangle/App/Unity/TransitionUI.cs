/*
 * Covers the screen with a fade transition. Begin blocks input, shows the screen, fades in the
 * fill and then the wiggle layer, and holds. End unblocks input and fades the two layers out in
 * reverse order. The _began flag keeps Begin and End alternating. Both stop on the caller's token
 * or when this object is destroyed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class TransitionUI : MonoBehaviour, ITransition
    {
        [SerializeField] private float fadeSeconds = 0.5f;
        [SerializeField] private float holdDuration = 0.5f;

        [Header("Canvas Groups")]
        [SerializeField] private CanvasGroup screen;
        [SerializeField] private CanvasGroup fill;
        [SerializeField] private CanvasGroup wiggle;

        private bool _began;

        private void Awake()
        {
            // Skipped if Begin already ran before Awake, so an inactive object activated
            // mid-transition is not reset to hidden.
            if (!_began)
            {
                screen.alpha = 0;
                fill.alpha = 0;
                wiggle.alpha = 0;
                screen.blocksRaycasts = false;
            }
        }

        public async Task Begin(CancellationToken cancellationToken)
        {
            if(_began || screen == null || cancellationToken.IsCancellationRequested) return;
            _began = true;
            screen.blocksRaycasts = true;
            screen.alpha = 1.0f;
            fill.alpha = 0;
            wiggle.alpha = 0;
            using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy(), cancellationToken);
            await Tween(fadeSeconds * 0.5f, t => fill.alpha = t, cts.Token);
            await Tween(fadeSeconds * 0.5f, t => wiggle.alpha = t, cts.Token);
            await UniTask.Delay(TimeSpan.FromSeconds(holdDuration), false, PlayerLoopTiming.Update, cts.Token);
        }
        
        public async Task End(CancellationToken cancellationToken)
        {
            if(!_began || screen == null || cancellationToken.IsCancellationRequested) return;
            using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy(), cancellationToken);
            // The flag is cleared before fading, so Begin may run again while End is still fading
            // out.
            _began = false;
            screen.blocksRaycasts = false;
            await Tween(fadeSeconds * 0.5f, t => wiggle.alpha = (1-t), cts.Token);
            await Tween(fadeSeconds * 0.5f, t => fill.alpha = (1-t), cts.Token);
        }

        /// <summary>
        /// Advances t by the frame time divided by duration, clamped to 1, and passes the
        /// smoothstepped value to onStep each frame. Clamping makes t reach exactly 1, which ends
        /// the loop. Example: a duration of 0.25 at 60 frames per second takes about 15 frames. A
        /// duration of 0 finishes in one frame, because the infinite step clamps to 1.
        /// </summary>
        private async UniTask Tween(float duration, Action<float> onStep, CancellationToken cancellationToken)
        {
            float t = 0.0f;
            while (!Mathf.Approximately(t, 1.0f))
            {
                await UniTask.NextFrame(cancellationToken);
                t = Mathf.Clamp01(t + Time.deltaTime / duration);
                onStep(Mathf.SmoothStep(0.0f, 1.0f, t));
            }
        }
    }
}
