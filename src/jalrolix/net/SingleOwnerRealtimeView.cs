/*
 * Claims an unowned RealtimeView for the local client and reports ownership as UnityEvents. Each
 * Update checks whether the view is locally owned. When connected and the view is unowned, it
 * starts a coroutine that waits three frames and then requests ownership if the view is still
 * unowned. ownershipRequestPending limits this to one wait at a time. A change from the previous
 * frame raises OnGainedOwnership or OnLostOwnership, and every owned frame raises
 * OnUpdateWithOwnership.
 */
using System;
using System.Collections;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = System.Object;

namespace jalrolix.net {
    [RequireComponent(typeof(RealtimeView))]
    public sealed class SingleOwnerRealtimeView : MonoBehaviour {
        private RealtimeView realtimeView;
        /// <summary>
        /// The previous frame's ownership, compared against the current frame to detect
        /// transitions. It starts false.
        /// </summary>
        private bool wasOwnedLastFrame;
        private bool ownershipRequestPending;

        public UnityEvent OnGainedOwnership;
        public UnityEvent OnUpdateWithOwnership;
        public UnityEvent OnLostOwnership;

        private void OnEnable() {
            realtimeView = GetComponent<RealtimeView>();
            // Clears the flag so Update may start a new request after the component is enabled.
            ownershipRequestPending = false;
        }

        private void Update() {
            bool ownedLastFrame = false;
            // Without a realtime instance or connection, ownedLastFrame stays false. If the view
            // was owned before, this counts as a loss.
            if (realtimeView.realtime != null && realtimeView.realtime.connected) {
                if (realtimeView.isOwnedLocallySelf) {
                    ownedLastFrame = true;
                }
                else if (realtimeView.isUnownedSelf && !ownershipRequestPending) {
                    // Starts a request while the view stays unowned, with at most one pending at once.
                    ownershipRequestPending = true;
                    StartCoroutine(RequestOwnershipAfterThreeFrames());
                }
            }

            // Invoke appropriate ownership changed events
            if (ownedLastFrame != wasOwnedLastFrame) {
                // Exactly one of the two transition events fires per change. For example, going
                // from owned to not owned fires only OnLostOwnership.
                if (ownedLastFrame) {
                    OnGainedOwnership.Invoke();
                } else {
                    OnLostOwnership.Invoke();
                }

                wasOwnedLastFrame = ownedLastFrame;
            }
            
            // Invoke update event with ownership
            if (ownedLastFrame) {
                // Runs after any OnGainedOwnership in the same frame.
                OnUpdateWithOwnership.Invoke();
            }
        }

        private IEnumerator RequestOwnershipAfterThreeFrames() {
            // Each yield return null resumes on the next frame, so the request happens three
            // frames after the coroutine starts.
            yield return null;
            yield return null;
            yield return null;
            // Cleared before the check, so Update can start another wait if this attempt does not
            // end in ownership.
            ownershipRequestPending = false;
            // Checked again because ownership can change during the three-frame wait.
            if (realtimeView.isUnownedSelf) {
                realtimeView.RequestOwnership();
            }
            yield break;
        }
    }
}
