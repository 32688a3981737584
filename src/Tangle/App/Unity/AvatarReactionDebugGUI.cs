/*
 * Adds an SRDebugger option that opens a small in-game window with one button per avatar reaction,
 * and each button sets that reaction on the local avatar.
 */
using System;
using System.ComponentModel;
using System.Threading;
using JalroLix.Core;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using Tangle.Avatar;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class AvatarReactionDebugGUI : IDisposable
    {
        private readonly ITangleLogger _logger;
        private IAvatarStateProvider _avatarState;
        private CancellationTokenSource _windowCancellationTokenSource;

        public AvatarReactionDebugGUI(IAvatarStateProvider avatarState, ITangleLogger logger)
        {
            _avatarState = avatarState;
            _logger = logger;
            // Registering this object lists its public methods, such as OpenWindow, among the
            // debug options.
            SRDebug.Instance.AddOptionContainer(this);
        }

        /// <summary>
        /// Keeps Dispose out of the debug options list.
        /// </summary>
        [SRDebugger.Ignore]
        public void Dispose()
        {
            SRDebug.Instance?.RemoveOptionContainer(this);
            CancellationTokenSourceUtility.Release(ref _windowCancellationTokenSource);
        }

        [Category("Avatar Reactions")]
        [DisplayName("Avatar Reactions")]
        public void OpenWindow()
        {
            _windowCancellationTokenSource = new CancellationTokenSource();
            Rect rect = new Rect(0, 0, 250, 300);
            // The window ID is the hash of its title string, so each open uses the same ID.
            AsyncGUI.FromWindow(OnGUI, "Avatar Reactions Debug Window".GetHashCode(),
                    rect, "Avatar Reactions Debug Window", true, _windowCancellationTokenSource.Token)
                .Forget();
        }
        
        private void OnGUI(Action complete)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X"))
                    complete();
            }

            Reaction[] reactions = (Reaction[])Enum.GetValues(typeof(Reaction));

            foreach (Reaction reaction in reactions)
            {
                // ConfettiBurst gets no button; every other Reaction value does.
                if (reaction == Reaction.ConfettiBurst)
                {
                    continue;
                }

                if (GUILayout.Button(reaction.ToString()))
                {
                    // The reaction is passed as its enum name string.
                    _avatarState.LocalAvatarState.SetReaction(reaction.ToString());
                }
            }
        }
    }
}
