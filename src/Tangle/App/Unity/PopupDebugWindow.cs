/*
 * Adds an SRDebugger option that opens a floating IMGUI window for queuing sample actionable
 * popups through INotificationService, using texts from the Debug localization table. One button
 * queues a popup with a single action and the other a popup with two, and each action only writes
 * a line to the console. Construction registers the object with SRDebugger; Dispose unregisters it
 * and releases the window's cancellation source.
 */
using System;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using Tangle.App.UI;
using SRDebugger;
using Tangle.App.Localization;
using UnityEngine;
using SRF.UI.Layout;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Rect = UnityEngine.Rect;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace Tangle.App.Unity {
    public class PopupDebugWindow : IDisposable {
        private readonly INotificationService _notifications;
        private readonly ILocalizationProvider _localizationProvider;
        private CancellationTokenSource _windowCancellationTokenSource;

        public PopupDebugWindow(INotificationService notifications, ILocalizationProvider localizationProvider) {
            _notifications = notifications;
            _localizationProvider = localizationProvider;

            // From here on the instance is listed in SRDebugger's options, so OpenWindow shows up
            // under the Notifications category.
            SRDebug.Instance.AddOptionContainer(this);
        }
        [IgnoreAttribute]
        public void Dispose() {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            // Release runs before this check, so the token source is freed even when SRDebugger is
            // already gone.
            if (SRDebug.Instance == null) {
                return;
            }

            SRDebug.Instance.RemoveOptionContainer(this);
        }
        
        [CategoryAttribute("Notifications"),
         DisplayName("Popup Debug Window")]
        public void OpenWindow() {
            _windowCancellationTokenSource = new CancellationTokenSource();
            // The window is 250 by 200 pixels at the top-left; its id is the title's hash and is
            // shared by every open.
            var windowRect = new Rect(0, 0, 250, 200);
            AsyncGUI.FromWindow(OnGUI, "Popup Debug Window".GetHashCode(), windowRect, "Popup Debug Window", true, _windowCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Runs on each GUI pass of the window; the X button calls complete, which AsyncGUI
        /// supplies to close the window.
        /// </summary>
        private void OnGUI(Action complete) {
            using (new GUILayout.HorizontalScope()) {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }

            using (new GUILayout.VerticalScope()) {
                if (GUILayout.Button("Actionable PopUp w/1 Button")) {
                    // The popup type and its data type are given as type arguments, and the
                    // queuing task is dropped with Forget rather than awaited.
                    _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleOneButtonPopupTitle"),
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleOneButtonPopupContent"),
                        new NotificationActionData( () => Console.Write("Primary PopUp Action performed") , _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleOneButtonPopupAction"))
                    )).Forget();
                }

                // Same as the one-button case, except the data carries two NotificationActionData,
                // a primary and a secondary action, each with its own localized label.
                if (GUILayout.Button("Actionable PopUp w/2 Buttons")) {
                    _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleTwoButtonPopupTitle"),
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleTwoButtonPopupContent"),
                        new NotificationActionData( () => Console.Write("Primary PopUp Action performed") , _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleTwoButtonPopupActionA")),
                        new NotificationActionData( () => Console.Write("Secondary PopUp Action performed") , _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleTwoButtonPopupActionB"))
                    )).Forget();
                }
            }
        }
    }
}
