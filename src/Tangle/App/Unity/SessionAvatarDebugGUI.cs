/*
 * Adds Copy and Paste actions for the local member's stored avatar data to the SRDebugger panel.
 * The object registers itself in the constructor and unregisters on Dispose. Both actions fetch
 * the local member profile and stop with a warning if the directory is not connected. Copy puts
 * the profile's AvatarData on the system clipboard. Paste writes the clipboard into AvatarData and
 * awaits a profile update through the directory.
 */
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using JalroLix.AbsurdServer;
using Newtonsoft.Json;
using Tangle.PersistentData;
using OneOf;

namespace Tangle.App.Unity
{
    /// <summary>
    /// SRDebugger settings for opening the debug drawer comfy: 
    ///  http://debug.comfy.tools/doc/details/customize
    /// </summary>
    public class SessionAvatarDebugGUI : INotifyPropertyChanged, System.IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly MemberProfileDirectory _memberProfileDirectory;

        /// <summary>
        /// Its token cancels an in-flight profile update when the object is disposed.
        /// </summary>
        private CancellationTokenSource _disposeCancellationTokenSource;
        private readonly ITangleLogger _logger;

        public SessionAvatarDebugGUI(MemberProfileDirectory memberProfileDirectory, ITangleLogger logger)
        {
            _memberProfileDirectory = memberProfileDirectory;
            _logger = logger;
            _disposeCancellationTokenSource = new CancellationTokenSource();
            global::SRDebug.Instance.AddOptionContainer(this);
        }

        /// <summary>
        /// Kept out of the debugger panel.
        /// </summary>
        [SRDebugger.Ignore]
        public void Dispose()
        {
            global::SRDebug.Instance?.RemoveOptionContainer(this);
            CancellationTokenSourceUtility.Release(ref _disposeCancellationTokenSource);
        }

        [Category("Avatar Customization")]
        public void Copy()
        {
            OneOf<MembershipProfile<MemberProfileData>, NotConnected> result
                = _memberProfileDirectory.GetOrGenerateLocalMemberProfile(out var dataWasJustGenerated);
            if (!result.TryPickT0(out var profile, out var notConnectIssue))
            {
                _logger.Warning("MemberProfileDirectory is not connected");
                return;
            }

            // Copies the raw stored string, not data serialized from a live avatar.
            GUIUtility.systemCopyBuffer = profile.data.AvatarData;
        }

        [Category("Avatar Customization")]
        public async void Paste()
        {
            OneOf<MembershipProfile<MemberProfileData>, NotConnected> getProfileResult
                = _memberProfileDirectory.GetOrGenerateLocalMemberProfile(out var dataWasJustGenerated);
            if (!getProfileResult.TryPickT0(out var profile, out var notConnectIssue))
            {
                _logger.Warning("MemberProfileDirectory is not connected");
                return;
            }
            // The fetched profile's data is changed before being sent, and the clipboard text is
            // stored without any checks.
            profile.data.AvatarData = GUIUtility.systemCopyBuffer;
            // The update uses the profile's own user id, so it always targets the local member.
            await _memberProfileDirectory.UpdateMemberProfile(profile.userId,
                    profile.data,
                    _disposeCancellationTokenSource.Token).AsUniTask();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
