using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using OneOf;
using Tangle.App.Unity;
using UnityEngine;


namespace Tangle
{
	public static class ImageUtils
	{
        static string[] imageExtensions = new[] { "jpeg", "jpg", "png" };

        public static bool IsValueLocalImagePath(string url)
        {
            // Matches anywhere in the string, case-insensitive, so "jpeg" also covers "jpg" and a
            // path like "png-folder/x" counts.
            return imageExtensions.Any(extension => url.ToLower().Contains(extension));
        }

        /// <summary>
        /// Returns a either created Sprite or an exception for error by sending an async web request to the URL provided
        /// </summary>
        /// <param name="imageUrl">Target image URL</param>
        public static async Task<OneOf<Sprite, SpriteCreationError>> CreateSpriteFromImageUrl(
            UnityTextureCache textureCache, string imageUrl, CancellationToken cancellationToken)
        {
            // Empty input throws rather than returning a SpriteCreationError.
            if (string.IsNullOrEmpty(imageUrl))
                throw new ArgumentNullException(nameof(imageUrl));

            // Invalid URIs and fetch failures, including cancellation, come back as a
            // SpriteCreationError instead of throwing.
            try
            {
                var retrievedImage = await textureCache.RetrieveImage(cancellationToken, new Uri(imageUrl));
                return TryCreateSpriteFromTexture(retrievedImage);
            }
            catch (Exception e)
            {
                return new SpriteCreationError(e.Message, e);
            }
        }

        /// <summary>
        /// Returns a either created Sprite or an exception for error 
        /// </summary>
        static OneOf<Sprite, SpriteCreationError> TryCreateSpriteFromTexture(Texture2D texture)
        {
            try
            {
                var rect = new Rect(0, 0, texture.width, texture.height);
                // Sprite.Create reads the pivot as normalized 0..1; 0.5 on each axis is the
                // centre.
                var pivot = new Vector2(0.5f, 0.5f);

                // 48 pixels per world unit: a 480 px wide image is 10 units wide.
                return Sprite.Create(texture, rect, pivot, 48f);
            }
            catch (Exception e)
            {
                var exception = new SpriteCreationError($"Can't create sprite from web response. Error: {e}", e);
                return exception;
            }
        }
    }
}
