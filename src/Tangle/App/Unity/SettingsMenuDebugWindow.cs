/*
 * Adds a "Notifications" entry to the SRDebugger options panel. The entry opens a small IMGUI
 * window whose buttons call ToggleManually on the given SettingsMenuToggle. The window's
 * cancellation token is released, and the entry removed, on Dispose.
 */
using System;
using System.ComponentModel;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using SRDebugger;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class SettingsMenuDebugWindow : IDisposable
    {
        private CancellationTokenSource _windowCancellationTokenSource;
        private readonly SettingsMenuToggle _settingsMenuToggle;

        public SettingsMenuDebugWindow(SettingsMenuToggle settingsMenuToggle)
        {
            _settingsMenuToggle = settingsMenuToggle;

            // Registration here is undone by RemoveOptionContainer in Dispose.
            SRDebug.Instance.AddOptionContainer(this);
        }

        [Ignore]
        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
            SRDebug.Instance?.RemoveOptionContainer(this);
        }

        [Category("Notifications")]
        [DisplayName("Settings Menu Debug Window")]
        public void OpenWindow()
        {
            _windowCancellationTokenSource = new CancellationTokenSource();

            var rect = new Rect(0f, 0f, 200f, 250f);
            var title = "Settings Menu Debug Window";
            // The window id is hashed from a string that differs slightly from the displayed
            // title.
            AsyncGUI.FromWindow(OnGUI, "Setting Menu Debug Window".GetHashCode(), rect, title,
                true, _windowCancellationTokenSource.Token).Forget();
        }

        private void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) complete();
            }
            
            // Both buttons call ToggleManually, so each press flips the menu whatever its label
            // says.
            if (GUILayout.Button("Show Settings Menu"))
            {
                _settingsMenuToggle.ToggleManually();
            }
            if (GUILayout.Button("Close Settings Menu"))
            {
                _settingsMenuToggle.ToggleManually();
            }
        }
    }
}
