/*
 * Adds a debug option to SRDebugger that opens a small floating IMGUI window. The window has
 * buttons that force each patcher notification through PatcherNotifications: the patch notes
 * popup, the update toast, the restart popup, and the failed and successful toasts. The
 * constructor registers the instance as an option container and Dispose removes it, so the option
 * lasts as long as the object. Opening the window creates a cancellation source whose token goes
 * to the window and which Dispose releases.
 */
using System;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using Tangle.App.Update;
using SRDebugger;
using UnityEngine;
using SRF.UI.Layout;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Rect = UnityEngine.Rect;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace Tangle.App.Unity {
    public class PatcherNotificationsDebugWindow : IDisposable {
        private readonly PatcherNotifications _patcherNotifications;
        
        private CancellationTokenSource _windowCancellationTokenSource;

        public PatcherNotificationsDebugWindow(PatcherNotifications patcherNotifications) {
            _patcherNotifications = patcherNotifications;

            // Registration makes SRDebugger list this object's public members, such as OpenWindow,
            // in its options panel.
            SRDebug.Instance.AddOptionContainer(this);
        }
        /// <summary>
        /// The attribute keeps Dispose from being offered as an option.
        /// </summary>
        [IgnoreAttribute]
        public void Dispose() {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            // SRDebug.Instance may already be gone at this point; the token source is released
            // first, so this early return still frees it.
            if (SRDebug.Instance == null) {
                return;
            }

            SRDebug.Instance.RemoveOptionContainer(this);
        }
        
        [CategoryAttribute("Notifications"),
         DisplayName("Patcher Debug Window")]
        public void OpenWindow() {
            _windowCancellationTokenSource = new CancellationTokenSource();
            // The window is a fixed 350 by 250 pixels, placed at the top-left corner.
            var windowRect = new Rect(0, 0, 350, 250);
            // The window id comes from the title's hash, so every open call uses the same id; the
            // returned task is not awaited.
            AsyncGUI.FromWindow(OnGUI, "Patcher Debug Window".GetHashCode(), windowRect, "Patcher Debug Window", true, _windowCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// AsyncGUI calls this on each GUI pass of the window; complete is the callback that the X
        /// button uses to close it.
        /// </summary>
        private void OnGUI(Action complete) {
            using (new GUILayout.HorizontalScope()) {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }

            if (GUILayout.Button("Show Patch Notes Popup")) {
                _patcherNotifications.ForcePatcherModal();
            }

            if (GUILayout.Button("Show Update Available Toast")) {
                _patcherNotifications.ForceUpdateToast();
            }

            if (GUILayout.Button("Show Restart Required Popup")) {
                _patcherNotifications.ForceRestartPopup();
            }

            if (GUILayout.Button("Show Update Failed Toast - Reason: Generic")) {
                _patcherNotifications.ForceUpdateFailedToast();
            }

            if (GUILayout.Button("Show Update Successful Toast")) {
                _patcherNotifications.ForceUpdateSuccessfulToast();
            }
        }
    }
}
