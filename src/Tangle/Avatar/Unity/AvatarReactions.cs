/*
 * Drives a whole avatar: a body animator gets reaction triggers and status states, while an
 * AvatarReactionSlotContainer on the head gets the matching reaction, status, blink, talk and
 * particle calls. Each SetReaction resets the head, fires the new reaction, and starts a timed
 * task that resets the head again after a per-reaction delay in seconds. A fresh token source per
 * reaction is the only state that task shares with later calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JalroLix.Core;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class AvatarReactions : MonoBehaviour
    {
        private const int ANIM_STATUS_LAYER = 1;

        private static readonly int ANIM_STATUS_NONE = Animator.StringToHash("Status_None");
        private static readonly int ANIM_STATUS_OPEN = Animator.StringToHash("Status_Open");
        private static readonly int ANIM_STATUS_FOCUSED = Animator.StringToHash("Status_Focused");
        private static readonly int ANIM_STATUS_MUSIC = Animator.StringToHash("Status_Music");

        /// <summary>
        /// Seconds used when a reaction has no ReactionDelay entry.
        /// </summary>
        private const int DEFAULT_DELAY = 1;

        [ElementTitle("reaction", "{0}")]
        [SerializeField]
        private List<ReactionDelay> reactionDelays = new List<ReactionDelay>();

        [SerializeField]
        private List<ParticleSystem> particles = new List<ParticleSystem>();

        /// <summary>
        /// Reused buffer that GetCurrentAnimatorClipInfo fills for each layer in IsAnimating.
        /// </summary>
        private readonly List<AnimatorClipInfo> _cachedClipInfo = new List<AnimatorClipInfo>();

        private bool talking = false;

        private CancellationTokenSource _cancelResetToken = new CancellationTokenSource();

        private Reaction _currentReaction = Reaction.Neutral;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private AvatarReactionSlotContainer _headReactions;

        /// <summary>
        /// When nothing is assigned, takes the first AvatarReactionSlotContainer found under this
        /// object and caches it in the field.
        /// </summary>
        public AvatarReactionSlotContainer HeadReactions
        {
            get
            {
                if (_headReactions == null)
                    _headReactions = GetComponentInChildren<AvatarReactionSlotContainer>();
                return _headReactions;
            }
            set => _headReactions = value;
        }

        /// <summary>
        /// Checks the head first, then walks the animator layers in order. On a layer, any playing
        /// body particle gives true; a layer whose current clips are all null or absent ends the
        /// scan with false; otherwise a looping state gives true.
        /// </summary>
        public bool IsAnimating()
        {
            if (HeadReactions != null && HeadReactions.IsAnimating())
                return true;

            for (int i = 0; i < animator.layerCount; i++)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(i);

                bool allClipsNull;
                animator.GetCurrentAnimatorClipInfo(i, _cachedClipInfo);

                for (int clipIndex = 0; clipIndex < particles.Count; clipIndex++)
                {
                    var particle = particles[clipIndex];
                    if (particle.isPlaying)
                        return true;
                }

                allClipsNull = true;
                for (int clipIndex = 0; clipIndex < _cachedClipInfo.Count; clipIndex++)
                {
                    if (_cachedClipInfo[clipIndex].clip != null)
                    {
                        allClipsNull = false;
                        break;
                    }
                }

                if (allClipsNull)
                    return false;

                if (info.loop)
                    return true;

                // A one-shot state counts as running until it reaches its end, e.g. normalizedTime
                // 0.6 gives true.
                if (info.normalizedTime < 1)
                    return true;
            }

            return false;
        }

        public void SetReactionState(string newReaction)
        {
            // TryParse also accepts numeric text, so "3" gives Confused; other unknown text falls
            // back to Neutral with a warning.
            if (Enum.TryParse(newReaction, out Reaction reactionType))
            {
                SetReaction(reactionType);
            }
            else
            {
                Debug.LogWarning("Falling back to default Reaction. Exception thrown while loading: " +
                                 newReaction);
                SetReaction(Reaction.Neutral);
            }
        }

        public void SetReaction(Reaction newReaction)
        {
            // A new source per reaction gives the TimedReset started below its own token.
            CancellationTokenSourceUtility.Release(ref _cancelResetToken);
            _cancelResetToken = new CancellationTokenSource();
            // The head returns to Neutral first, so the previous slot's objects and particles are
            // undone before the new slot is applied.
            ResetReaction();
            _currentReaction = newReaction;
            // Unlike the head, the body trigger is set without checking that the parameter exists.
            animator.SetTrigger(newReaction.ToString());
            HeadReactions.SetReaction(newReaction);
            // With a ReactionDelay of 3 for this reaction, the head resets to Neutral 3 seconds
            // later; the body animator is not touched by that reset.
            TimedReset(GetReactionDelay(newReaction)).Forget();
        }

        public void SetStatus(Status status)
        {
            switch (status)
            {
                case Status.None:
                    animator.Play(ANIM_STATUS_NONE, ANIM_STATUS_LAYER);
                    HeadReactions.SetStatus(Status.None);
                    // No particle name equals null, so every body particle is stopped and cleared.
                    PlayParticleString(null);
                    break;
                case Status.Music:
                    animator.Play(ANIM_STATUS_MUSIC, ANIM_STATUS_LAYER);
                    HeadReactions.SetStatus(Status.Music);
                    break;
                case Status.Focused:
                    animator.Play(ANIM_STATUS_FOCUSED, ANIM_STATUS_LAYER);
                    HeadReactions.SetStatus(Status.None);
                    break;
                case Status.Open:
                    animator.Play(ANIM_STATUS_OPEN, ANIM_STATUS_LAYER);
                    HeadReactions.SetStatus(Status.None);
                    break;
            }
        }

        public void SetBlink(bool blinking)
        {
            HeadReactions.SetBlink(blinking);
        }

        public void PlayParticle()
        {
            // Uses the last reaction set, which stays stored after the timed reset returns the
            // head to Neutral.
            HeadReactions.PlayParticle(_currentReaction);
        }

        /// <summary>
        /// Plays each body particle whose GameObject name equals particleName, including several
        /// that share it, and stops and clears all the rest.
        /// </summary>
        public void PlayParticleString(string particleName)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].gameObject.name == particleName)
                {
                    particles[i].Play();
                    continue;
                }

                particles[i].Stop();
                particles[i].Clear();
            }
        }

        public void ResetReaction()
        {
            HeadReactions.ResetReaction();
        }

        /// <summary>
        /// Linear search; the first matching entry gives the delay in whole seconds.
        /// </summary>
        private int GetReactionDelay(Reaction reaction)
        {
            for (int i = 0; i < reactionDelays.Count; i++)
            {
                if (reactionDelays[i].reaction == reaction)
                {
                    return reactionDelays[i].delay;
                }
            }

            Debug.LogError($"{reaction} not found in {gameObject.name}");
            return DEFAULT_DELAY;
        }

        private async UniTaskVoid TimedReset(int delay)
        {
            // The token is read as the call starts, so it belongs to the SetReaction that launched
            // this task; if it is cancelled, the await throws and ResetReaction is skipped.
            await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: _cancelResetToken.Token);
            ResetReaction();
        }

        #region DebugFunctions

        /// <summary>
        /// Casts the int directly, e.g. 6 gives HeartEyes.
        /// </summary>
        public void DebugReaction(int reaction)
        {
            SetReaction((Reaction) reaction);
        }

        public void SetTalking(bool talking)
        {
            HeadReactions.SetTalking(talking);
        }

        /// <summary>
        /// Only the exact Status names act; any other text does nothing.
        /// </summary>
        public void DebugStatus(string status)
        {
            switch (status)
            {
                case "None":
                    SetStatus(Status.None);
                    break;
                case "Music":
                    SetStatus(Status.Music);
                    break;
                case "Focused":
                    SetStatus(Status.Focused);
                    break;
                case "Open":
                    SetStatus(Status.Open);
                    break;
            }
        }

        #endregion DebugFunctions
    }

    [Serializable]
    public class ReactionDelay
    {
        public Reaction reaction;
        public int delay = 1;
    }
}
