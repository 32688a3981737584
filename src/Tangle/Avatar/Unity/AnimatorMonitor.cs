/*
 * Reports whether an Animator is still in motion by polling all of its layers. A layer counts as
 * animating when it is in a transition, when its current state changed since the previous poll, or
 * when it has an assigned clip whose state loops or has not reached its end. The per-layer state
 * hashes persist between calls, so the result depends on how often IsAnimating is polled, and each
 * state change is reported only once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class AnimatorMonitor
    {
        private readonly Animator _animator;
        /// <summary>
        /// Last seen fullPathHash per layer index. A layer is absent until its first poll, so that
        /// first poll never counts as a state change.
        /// </summary>
        private readonly Dictionary<int, int> _lastAnimationLayerStateHashes = new();
        private readonly List<AnimatorClipInfo> _cachedClipInfo = new();

        public AnimatorMonitor(Animator animator)
        {
            _animator = animator;
        }

        public bool IsAnimating()
        {
            for (var layerIndex = 0; layerIndex < _animator.layerCount; layerIndex++)
            {
                // Returning here skips the hash update for this layer and all later layers, so
                // their change checks compare against an older poll.
                if (_animator.IsInTransition(layerIndex)) return true;

                var currentAnimatorInfo = _animator.GetCurrentAnimatorStateInfo(layerIndex);
                _animator.GetCurrentAnimatorClipInfo(layerIndex, _cachedClipInfo);

                var animationHashIsDifferent = false;
                var currentAnimationHash = currentAnimatorInfo.fullPathHash;
                if (_lastAnimationLayerStateHashes.TryGetValue(layerIndex, out var previousHash))
                    animationHashIsDifferent = previousHash != currentAnimationHash;
                // The hash is stored before the early return below, so the next poll compares
                // against this state.
                _lastAnimationLayerStateHashes[layerIndex] = currentAnimationHash;

                if (animationHashIsDifferent) return true;

                var allClipsAreNull = true;
                for (var clipInfoIndex = 0; clipInfoIndex < _cachedClipInfo.Count; clipInfoIndex++)
                {
                    if (_cachedClipInfo[clipInfoIndex].clip != null)
                    {
                        allClipsAreNull = false;
                        break;
                    }
                }

                // An empty clip list also leaves the flag true, so such a layer is skipped.
                if (allClipsAreNull)
                {
                    // Ignore since all of the clips are missing.
                }
                else
                {
                    if (currentAnimatorInfo.loop) return true;
                    // For example, 0.4 means a non-looping state is 40% through; from 1.0 it is
                    // treated as finished.
                    if (currentAnimatorInfo.normalizedTime < 1.0f) return true;
                }
            }

            return false;
        }
    }
}
