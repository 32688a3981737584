/*
 * Maps each Reaction to a slot of objects to show, objects to hide and particle systems, and
 * drives a head's reaction and talk animators from it. SetReaction looks up the slot, toggles its
 * objects, stores it as current and fires a matching trigger. ResetReaction undoes the current
 * slot's toggles and stops its particles, then applies the Neutral slot the same way. Status,
 * blink and talking go straight to animator states or parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    public class AvatarReactionSlot
    {
        public Reaction AvatarReaction;
        public GameObject[] EnableObjects;
        public GameObject[] DisableObjects;
        public ParticleSystem[] Particles;
    }

    public class AvatarReactionSlotContainer : MonoBehaviour
    {
        private const int ANIM_STATUS_LAYER = 1;

        private static readonly int ANIM_STATUS_NONE = Animator.StringToHash("Status_None");
        private static readonly int ANIM_STATUS_OPEN = Animator.StringToHash("Status_Open");
        private static readonly int ANIM_STATUS_FOCUSED = Animator.StringToHash("Status_Focused");
        private static readonly int ANIM_STATUS_MUSIC = Animator.StringToHash("Status_Music");
        
        private static readonly int ANIM_BLINK = Animator.StringToHash("Blink");
        private static readonly int ANIM_TALK = Animator.StringToHash("Talk");

        [SerializeField]
        private Animator reactionAnimator = null;

        public Animator ReactionAnimator
        {
            get => reactionAnimator;
            set => reactionAnimator = value;
        }

        [SerializeField]
        private Animator talkAnimator = null;

        [SerializeField]
        [ElementTitle("AvatarReaction", "{0}")]
        private List<AvatarReactionSlot> avatarReactions;

        /// <summary>
        /// Set by SetReaction; null before the first call, which ResetReaction checks before
        /// undoing toggles.
        /// </summary>
        private AvatarReactionSlot _currentReactionSlot;

        private AnimatorMonitor _reactionAnimatorMonitor;
        private AnimatorMonitor _talkAnimatorMonitor;

        /// <summary>
        /// Any playing particle system in any slot gives true; otherwise the two monitors decide.
        /// Both monitors are built on the first call from whatever animators are assigned at that
        /// moment.
        /// </summary>
        public bool IsAnimating()
        {
            if (_reactionAnimatorMonitor == null)
                _reactionAnimatorMonitor = new AnimatorMonitor(reactionAnimator);

            if (_talkAnimatorMonitor == null)
                _talkAnimatorMonitor = new AnimatorMonitor(talkAnimator);

            for (int reactionIndex = 0; reactionIndex < avatarReactions.Count; reactionIndex++)
            {
                var reactionSlot = avatarReactions[reactionIndex];
                for (int particleIndex = 0; particleIndex < reactionSlot.Particles.Length; particleIndex++)
                {
                    var particle = reactionSlot.Particles[particleIndex];
                    if (particle.isPlaying)
                        return true;
                }
            }

            return _reactionAnimatorMonitor.IsAnimating() || _talkAnimatorMonitor.IsAnimating();
        }

        public void SetReaction(Reaction reaction)
        {
            _currentReactionSlot = FindReactionSlot(reaction);
            // Toggles are applied without undoing an earlier slot, so switching relies on a reset
            // first, as AvatarReactions.SetReaction does.
            foreach (var item in _currentReactionSlot.EnableObjects)
                item.gameObject.SetActive(true);
            foreach (var item in _currentReactionSlot.DisableObjects)
                item.gameObject.SetActive(false);
            PlayAnimationTrigger(_currentReactionSlot);
        }

        public void ResetReaction()
        {
            if (_currentReactionSlot != null)
            {
                foreach (var item in _currentReactionSlot.EnableObjects)
                    item.gameObject.SetActive(false);
                foreach (var item in _currentReactionSlot.DisableObjects)
                    item.gameObject.SetActive(true);
                foreach (var item in _currentReactionSlot.Particles)
                {
                    // Clear after Stop also removes particles already emitted, so none linger
                    // after the reset.
                    item.Stop();
                    item.Clear();
                }
            }

            // Always ends on the Neutral slot, so avatarReactions needs a Neutral entry.
            SetReaction(Reaction.Neutral);
        }

        private AvatarReactionSlot FindReactionSlot(Reaction reaction)
        {
            // With duplicate entries for one reaction, the first one in the list wins.
            int index = avatarReactions.FindIndex(reactionSlot => reactionSlot.AvatarReaction == reaction);
            if (index < 0)
                Debug.LogWarning($"Could not find reaction slot for {reaction}");
            return avatarReactions[index];
        }

        public void SetStatus(Status status)
        {
            // Only None and Music play a state here; Focused and Open leave the head animator
            // unchanged.
            switch (status)
            {
                case Status.None:
                    reactionAnimator.Play(ANIM_STATUS_NONE, ANIM_STATUS_LAYER);
                    break;
                case Status.Music:
                    reactionAnimator.Play(ANIM_STATUS_MUSIC, ANIM_STATUS_LAYER);
                    break;
                case Status.Focused:
                    break;
                case Status.Open:
                    break;
            }
        }

        public void SetBlink(bool blinking)
        {
            reactionAnimator.SetBool(ANIM_BLINK, blinking);
        }

        /// <summary>
        /// Plays the slot's particles without toggling its objects or changing the current slot.
        /// </summary>
        public void PlayParticle(Reaction reaction)
        {
            var reactionSlot = FindReactionSlot(reaction);
            foreach (var particle in reactionSlot.Particles)
                particle.Play();
        }

        private void PlayAnimationTrigger(AvatarReactionSlot reactionSlot)
        {
            // The enum name is the trigger name, e.g. Reaction.HeartEyes sets "HeartEyes". It
            // fires only when the controller has a Trigger parameter of that name, so a reaction
            // without one changes no animation.
            string trigger = reactionSlot.AvatarReaction.ToString();
            if (reactionAnimator.parameters
                .Where(p => p.type == AnimatorControllerParameterType.Trigger)
                .Any(p => p.name == trigger))
                reactionAnimator.SetTrigger(trigger);
        }

        public void SetTalking(bool talk)
        {
            talkAnimator.SetBool(ANIM_TALK, talk);
        }
    }
}
