/*
 * Base for components that bind to an avatar and its state. OnDestroy calls Unbind, so Unbind must
 * handle never having been bound.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public abstract class AvatarMotor : MonoBehaviour
    {
        public abstract void Unbind();
        public abstract void BindTo(Avatar avatar, IAvatarState state);

        private void OnDestroy()
        {
            Unbind();
        }
    }
}
