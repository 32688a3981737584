/*
 * Adds a "Notifications" entry to the SRDebugger options panel. The entry opens an IMGUI window
 * that queues sample toasts on the injected INotificationService. There are three kinds: default,
 * actionable with two buttons, and error. Their texts come from the localization provider's Debug
 * table. The constructor registers the option container; Dispose releases the window's
 * cancellation token and unregisters it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using SRDebugger;
using Tangle.App.Localization;
using Tangle.App.UI;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class ToastDebugWindow : IDisposable
    {
        private readonly INotificationService _notifications;
        private readonly ILocalizationProvider _localizationProvider;

        private CancellationTokenSource _windowCancellationTokenSource;

        public ToastDebugWindow(INotificationService notifications, ILocalizationProvider localizationProviderProvider)
        {
            _notifications = notifications;
            _localizationProvider = localizationProviderProvider;

            // Registering here is what makes OpenWindow appear as a panel button.
            SRDebug.Instance.AddOptionContainer(this);
        }

        [Ignore]
        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            // The null-conditional lets Dispose finish even when SRDebug.Instance is null.
            SRDebug.Instance?.RemoveOptionContainer(this);
        }

        [Category("Notifications")]
        [DisplayName("Toast Debug Window")]
        public void OpenWindow()
        {
            // Releasing this token in Dispose ends the window opened below.
            _windowCancellationTokenSource = new CancellationTokenSource();
            
            var rect = new Rect(0f, 0f, 250f, 200f);
            var title = "Toast Debug Window";
            // The window id is the title's hash code, so it stays the same each time the window is
            // opened.
            AsyncGUI.FromWindow(OnGUI, title.GetHashCode(), rect, title, 
                true, _windowCancellationTokenSource.Token).Forget();
        }

        private void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                // Calling complete ends the window's AsyncGUI loop.
                if (GUILayout.Button("X")) complete();
            }

            if (GUILayout.Button("Default Toast"))
            {
                // The toast text is looked up by key in the Debug localization table on each
                // press.
                _notifications.QueueToast(new DefaultToastData(_localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleDefaultToast")));
            }
            
            if (GUILayout.Button("Actionable Toast"))
            {
                // Each action pairs a callback that writes to Console with a localized button
                // label. The toast is also given a TimeSpan of ten seconds.
                _notifications.QueueToast(new ActionableToastData(_localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleActionableToast"), 
                    new NotificationActionData(() => Console.Write("Primary Toast action performed"), 
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleActionablePrimaryButton")),
                    new NotificationActionData(() => Console.Write("Secondary Toast action performed"), 
                        _localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleActionableSecondaryButton")),
                    TimeSpan.FromSeconds(10)));
            }
            
            if (GUILayout.Button("Error Toast"))
            {
                // The error toast uses the same lookup with its own key.
                _notifications.QueueToast(new ErrorToastData(_localizationProvider.GetLocalizedResult(LocalizedTableName.Debug, "SampleErrorToast")));
            }
        }
    }
}
