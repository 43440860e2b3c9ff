// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, Cubemap, Sprite, Graphics.Blit):
// pixels are kept as RGBA bytes in memory (rows top first); image coding is real (StbImageSharp / StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public enum FilterMode { Point, Bilinear }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        internal byte[] pixels = new byte[0];

        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }

        protected void Allocate(int width, int height, int layers)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * layers * 4];
        }

        internal void Fill(Color32 color)
        {
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = color.r;
                pixels[i + 1] = color.g;
                pixels[i + 2] = color.b;
                pixels[i + 3] = color.a;
            }
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// Format and mip chain are ignored and every texture holds four bytes per pixel, unlike
        /// Unity, which stores the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height, 1);
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = image.Data;
            return true;
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            // With no active render texture nothing is copied, while Unity reads from the screen
            // instead.
            if (from == null)
            {
                return;
            }
            int x0 = (int)source.x, y0 = (int)source.y;
            int columns = Math.Min((int)source.width, Math.Min(from.width - x0, width - destX));
            int rows = Math.Min((int)source.height, Math.Min(from.height - y0, height - destY));
            for (int row = 0; row < rows && columns > 0; row++)
            {
                int fromIndex = ((from.height - 1 - (y0 + row)) * from.width + x0) * 4;
                int toIndex = ((height - 1 - (destY + row)) * width + destX) * 4;
                Buffer.BlockCopy(from.pixels, fromIndex, pixels, toIndex, columns * 4);
            }
        }

        /// <summary>
        /// Empty, since there is no GPU copy to upload; pixel changes are seen without it.
        /// </summary>
        public void Apply()
        {
        }
    }

    /// <summary>A render target; Graphics.Blit fills it and makes it the active one.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height, 1);
        }
    }

    /// <summary>Six square faces of size x size pixels, stored one below the other.</summary>
    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            Allocate(width, width, 6);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are dropped, while Unity keeps them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// The material is ignored, unlike Unity, which renders through its shader; pixels are
        /// copied nearest-neighbour.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            int sourceRows = source.width == 0 ? 0 : source.pixels.Length / 4 / source.width;
            for (int y = 0; y < dest.height && sourceRows > 0; y++)
            {
                int sy = y * sourceRows / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    Buffer.BlockCopy(source.pixels, (sy * source.width + x * source.width / dest.width) * 4, dest.pixels, (y * dest.width + x) * 4, 4);
                }
            }
            RenderTexture.active = dest;
        }
    }
}
