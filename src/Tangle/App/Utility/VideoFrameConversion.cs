/*
 * Converts a planar I420 frame into interleaved BGRA32 bytes, one output pixel per luma sample,
 * with each 2×2 block of pixels sharing a single U and V sample.
 */
using System;

namespace Tangle.App.Utility
{
    public static class VideoFrameConversion
    {
        /// <summary>
        /// I420 (BT.601 video range; U and V at half width and height) to BGRA32 pixels.
        /// </summary>
        public static byte[] I420ToBgra32(int width, int height, byte[] y, byte[] u, byte[] v)
        {
            var bgra = new byte[width * height * 4];
            // Rounding up handles odd widths: a width of 5 gives 3 chroma columns, and pixel
            // column 4 maps to chroma column 2.
            int chromaWidth = (width + 1) / 2;
            for (int row = 0, i = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++, i += 4)
                {
                    int chroma = row / 2 * chromaWidth + col / 2;
                    float luma = 1.164f * (y[row * width + col] - 16), d = u[chroma] - 128, e = v[chroma] - 128;
                    bgra[i] = ToByte(luma + 2.018f * d);
                    bgra[i + 1] = ToByte(luma - 0.391f * d - 0.813f * e);
                    bgra[i + 2] = ToByte(luma + 1.596f * e);
                    bgra[i + 3] = 255;
                }
            }
            return bgra;
        }

        /// <summary>
        /// Rounds halves to even, then clamps, so sums outside the range saturate at 0 or 255
        /// instead of wrapping in the byte cast.
        /// </summary>
        static byte ToByte(float value) => (byte)Math.Clamp(MathF.Round(value), 0, 255);
    }
}
