using Tangle.App.Utility;

namespace Tangle.App.Streaming
{
    /// <summary>
    /// One picture, its pixels ready to load into a texture of the given format.
    /// </summary>
    public class VideoFrameData
    {
        /// <summary>
        /// An I420 picture, also named YUV420, is converted to BGRA32 on arrival.
        /// </summary>
        public enum FrameTextureFormat { RGBA32, BGRA32, YUV420 = BGRA32, I420 = BGRA32 }

        public readonly int width, height;
        public readonly FrameTextureFormat textureFormat;
        public readonly byte[] yDataOrRGBData;

        /// <summary>
        /// BGRA32 pixels, as TRTC renders them.
        /// </summary>
        public VideoFrameData(int width, int height, byte[] data)
        {
            this.width = width;
            this.height = height;
            textureFormat = FrameTextureFormat.BGRA32;
            yDataOrRGBData = data;
        }

        /// <summary>
        /// The three planes of an I420 picture.
        /// </summary>
        public VideoFrameData(int width, int height, byte[] y, byte[] u, byte[] v, FrameTextureFormat format)
            : this(width, height, VideoFrameConversion.I420ToBgra32(width, height, y, u, v))
        {
        }
    }
}
