/*
 * Owns a render texture of the given size with a 32-bit depth buffer and ARGB32 colour; Dispose
 * releases its GPU memory and destroys the Unity object.
 */
using System;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class AvatarIcon : IAvatarIcon
    {
        public AvatarIcon(int width, int height)
        {
            RenderTexture = new RenderTexture(width, height, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        }

        public RenderTexture RenderTexture { get; }
        
        public void Dispose()
        {
            if (RenderTexture != null)
            {
                RenderTexture.Release();
                UnityEngine.Object.Destroy(RenderTexture);
            }
        }
    }
}
