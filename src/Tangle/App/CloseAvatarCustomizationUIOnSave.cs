/*
 * Closes the avatar customization UI whenever it reports a saved avatar. The handler is attached
 * in the constructor and detached in Dispose, so closing stops after disposal.
 */
using System;
using JalroLix.Core;
using Zenject;

namespace Tangle.App
{
    public class CloseAvatarCustomizationUIOnSave : IDisposable
    {
        private readonly IAvatarCustomizationUI _avatarCustomizationUI;

        public CloseAvatarCustomizationUIOnSave(IAvatarCustomizationUI avatarCustomizationUI)
        {
            _avatarCustomizationUI = avatarCustomizationUI;
            _avatarCustomizationUI.AvatarSaved += OnSaved;
        }

        public void Dispose()
        {
            _avatarCustomizationUI.AvatarSaved -= OnSaved;
        }

        void OnSaved()
        {
            _avatarCustomizationUI.Close();
        }
    }
}
