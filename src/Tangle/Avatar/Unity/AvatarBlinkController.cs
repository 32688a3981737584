/*
 * Makes the local avatar blink on a loop once Setup hands it the avatar state: wait a delay taken
 * from the configured range, set eye openness to zero, wait the blink duration, then set it back
 * to one. Destroying this component cancels the token, ending the loop during either wait.
 */
using System;
using System.Threading;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using Tangle.Avatar;
using UnityEngine;
using Range = JalroLix.Core.Unity.Range;

namespace Tangle.Avatar.Unity
{
    public class AvatarBlinkController : MonoBehaviour
    {
        [SerializeField] Range delay = new Range(3f, 6f);
        [SerializeField] float duration = 0.3f;
        ILocalAvatarState _localAvatarState;

        public void Setup(ILocalAvatarState localAvatarState)
        {
            _localAvatarState = localAvatarState;
            // Each Setup call starts another loop of its own.
            BlinkLoop(this.GetCancellationTokenOnDestroy()).Forget();
        }
        
        async UniTask BlinkLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(delay.GetValue()), cancellationToken: cancellationToken);
                _localAvatarState.SetEyeOpenness(Float2.Zero);
                await UniTask.Delay(TimeSpan.FromSeconds(duration), cancellationToken: cancellationToken);
                _localAvatarState.SetEyeOpenness(Float2.One);
            }
        }
    }
}
