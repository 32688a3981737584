/*
 * Adds avatar customization actions to the SRDebugger panel, which picks up this object's public
 * methods through AddOptionContainer in the constructor. Copy puts the customization UI's
 * serialized data on the system clipboard. Paste, MascotMode and ResetAvatar each set new data on
 * the avatar's customization and then await Apply with the dispose token. Dispose removes the
 * container and releases that token source.
 */
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Tangle.App.Unity
{
    /// <summary>
    /// SRDebugger settings for opening the debug drawer comfy: 
    ///  http://debug.comfy.tools/doc/details/customize
    /// </summary>
    public class ServerSelectAvatarDebugGUI : INotifyPropertyChanged, System.IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly AvatarCustomizationUI _avatarCustomizationUI;

        /// <summary>
        /// Its token is passed to every Apply call.
        /// </summary>
        private CancellationTokenSource _disposeCancellationTokenSource;

        public ServerSelectAvatarDebugGUI(AvatarCustomizationUI avatarCustomizationUI)
        {
            _avatarCustomizationUI = avatarCustomizationUI;
            _disposeCancellationTokenSource = new CancellationTokenSource();
            global::SRDebug.Instance.AddOptionContainer(this);
        }

        /// <summary>
        /// Kept out of the debugger panel so it cannot be triggered as an option.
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
            GUIUtility.systemCopyBuffer = _avatarCustomizationUI.SerializeCustomizationData();
        }

        [Category("Avatar Customization")]
        public async void Paste()
        {
            _avatarCustomizationUI.Avatar.Customization.SetData(GUIUtility.systemCopyBuffer);
            await _avatarCustomizationUI.Avatar.Customization.Apply(_disposeCancellationTokenSource.Token, true);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Loads the "MascotModeData" text asset from Addressables and applies it as the avatar's
        /// customization.
        /// </summary>
        [Category("Avatar Customization")]
        public async void MascotMode()
        {
            // WaitForCompletion blocks the calling thread until the asset has loaded.
            TextAsset mascotAvatarDataTextAsset = Addressables.LoadAssetAsync<TextAsset>("MascotModeData").WaitForCompletion();
            string mascotAvatarDataJson = mascotAvatarDataTextAsset.text;
            // The text is already held in a string, so the asset handle can be released before
            // SetData.
            Addressables.Release(mascotAvatarDataTextAsset);
            _avatarCustomizationUI.Avatar.Customization.SetData(mascotAvatarDataJson);
            await _avatarCustomizationUI.Avatar.Customization.Apply(_disposeCancellationTokenSource.Token, true);
        }

        /// <summary>
        /// Same steps as MascotMode, but with the "DefaultAvatarData" asset.
        /// </summary>
        [Category("Avatar Customization")]
        public async void ResetAvatar()
        {
            TextAsset defaultAvatarDataTextAsset = Addressables.LoadAssetAsync<TextAsset>("DefaultAvatarData").WaitForCompletion();
            string defaultAvatarDataJson = defaultAvatarDataTextAsset.text;
            Addressables.Release(defaultAvatarDataTextAsset);
            _avatarCustomizationUI.Avatar.Customization.SetData(defaultAvatarDataJson);
            await _avatarCustomizationUI.Avatar.Customization.Apply(_disposeCancellationTokenSource.Token, true);
        }

    }
}
