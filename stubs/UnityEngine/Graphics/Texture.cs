// Stand-in for UnityEngine.Texture, Texture2D, ImageConversion and RenderTexture (Unity engine). Nothing is
// uploaded to a GPU: a Texture2D keeps its pixels as raw bytes in its format's layout (rows bottom to top,
// as Unity stores them), LoadImage decodes PNG/JPEG through StbImageSharp, Compress and Apply change
// nothing. A RenderTexture is a size and format that nothing draws into.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, DXT1 = 10, DXT5 = 12, BGRA32 = 14, ETC2_RGBA8 = 47 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;

        public int width => m_Width;
        public int height => m_Height;
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] TextureFormat m_Format;
        [SerializeField] byte[] m_Data;
        static Texture2D s_White;

        // Mip levels are not kept: the raw data is level 0 only. A new texture is filled with Unity's grey.
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Reinitialize(width, height, textureFormat, mipChain);
            if (Channels(textureFormat) != null) Array.Fill(m_Data, (byte)205);
        }

        public TextureFormat format => m_Format;

        public static Texture2D whiteTexture
        {
            get
            {
                if (!s_White)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    Array.Fill(s_White.m_Data, (byte)255);
                }
                return s_White;
            }
        }

        // Byte order of one pixel for uncompressed formats; compressed ones hold 4x4 blocks.
        static string Channels(TextureFormat f) => f switch
        {
            TextureFormat.RGBA32 => "rgba", TextureFormat.BGRA32 => "bgra", TextureFormat.RGB24 => "rgb", _ => null
        };

        static int DataSize(TextureFormat f, int w, int h)
        {
            var ch = Channels(f);
            if (ch != null) return w * h * ch.Length;
            return ((w + 3) / 4) * ((h + 3) / 4) * (f == TextureFormat.DXT1 ? 8 : 16);
        }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, m_Format, false);

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Data = new byte[DataSize(format, width, height)];
            return true;
        }

        /// <summary>
        /// makeNoLongerReadable is ignored: the pixels stay readable afterwards, where Unity would
        /// then refuse to read them from script.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public void Compress(bool highQuality) { }

        public byte[] GetRawTextureData() => (byte[])m_Data.Clone();

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Data.Length)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(data, m_Data, m_Data.Length);
        }

        /// <summary>
        /// miplevel is ignored and level 0 is always read, where Unity reads the requested mip
        /// level.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            var ch = Layout(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int o = ((y + j) * m_Width + x + i) * ch.Length;
                    var c = new Color32(255, 255, 255, 255);
                    for (int k = 0; k < ch.Length; k++)
                        switch (ch[k]) { case 'r': c.r = m_Data[o + k]; break; case 'g': c.g = m_Data[o + k]; break; case 'b': c.b = m_Data[o + k]; break; default: c.a = m_Data[o + k]; break; }
                    result[j * blockWidth + i] = c;
                }
            return result;
        }

        /// <summary>
        /// Likewise this always writes level 0, whatever miplevel is given.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            var ch = Layout(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int o = ((y + j) * m_Width + x + i) * ch.Length;
                    Color32 c = colors[j * blockWidth + i];
                    for (int k = 0; k < ch.Length; k++)
                        m_Data[o + k] = ch[k] switch { 'r' => c.r, 'g' => c.g, 'b' => c.b, _ => c.a };
                }
        }

        string Layout(int x, int y, int w, int h)
        {
            // Unity can read compressed formats such as DXT through GetPixels; here every
            // compressed format throws.
            var ch = Channels(m_Format) ?? throw new UnityException($"Texture '{name}' has a compressed format ({m_Format}) whose pixels the stand-in cannot read or write");
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            return ch;
        }

        // ImageConversion.LoadImage: PNG comes in as RGBA32, JPEG as RGB24; other data leaves the texture as it was.
        internal bool Decode(byte[] data)
        {
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == (byte)'P', jpeg = data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpeg) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, png ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue); }
            catch (Exception) { return false; }
            Reinitialize(image.Width, image.Height, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
            int row = m_Data.Length / image.Height;
            for (int j = 0; j < image.Height; j++)
                Array.Copy(image.Data, (image.Height - 1 - j) * row, m_Data, j * row, row);
            return true;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable where Unity would drop them from
        /// memory.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Decode(data);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data);
    }

    public class RenderTexture : Texture
    {
        bool m_Created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        /// <summary>
        /// readWrite is dropped: the texture keeps no colour-space setting, where Unity uses it to
        /// choose linear or sRGB handling.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }

        public bool Create() => m_Created = true;
        public void Release() => m_Created = false;
        public bool IsCreated() => m_Created;
        public void DiscardContents() { }
    }
}
