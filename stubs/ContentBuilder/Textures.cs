// Content stand-in: Texture2D and TextureCube in SurfaceFormat.Color (RGBA bytes), one level.
using System;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    public static class Textures
    {
        public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader";
        public const string TextureCubeReader = "Microsoft.Xna.Framework.Content.TextureCubeReader";

        /// <summary>count pixels of one colour given as RRGGBBAA.</summary>
        public static byte[] Fill(int count, string rgba)
        {
            uint colour = uint.Parse(rgba, NumberStyles.HexNumber);
            byte[] pixels = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                // The channels are stored exactly as given, not premultiplied by alpha as the XNA
                // TextureProcessor does by default, so a colour with alpha below ff keeps its full
                // red, green and blue.
                pixels[i * 4] = (byte)(colour >> 24);
                pixels[i * 4 + 1] = (byte)(colour >> 16);
                pixels[i * 4 + 2] = (byte)(colour >> 8);
                pixels[i * 4 + 3] = (byte)colour;
            }
            return pixels;
        }

        public static void WriteTexture(Xnb xnb, int width, int height, byte[] pixels)
        {
            xnb.Object(Texture2DReader);
            WriteTextureData(xnb.Writer, width, height, pixels);
        }

        /// <summary>The Texture2DReader layout, without the reader index in front.</summary>
        public static void WriteTextureData(BinaryWriter w, int width, int height, byte[] pixels)
        {
            w.Write(0); // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(pixels.Length);
            w.Write(pixels);
        }

        public static void WriteCube(Xnb xnb, int size, string rgba)
        {
            xnb.Object(TextureCubeReader);
            BinaryWriter w = xnb.Writer;
            w.Write(0);
            w.Write(size);
            w.Write(1);
            byte[] face = Fill(size * size, rgba);
            for (int i = 0; i < 6; i++)
            {
                w.Write(face.Length);
                w.Write(face);
            }
        }

        /// <summary>
        /// A map drawn in text, one character a pixel: '#' tall wall (red 128), 'r' low wall (red
        /// 255), '.' floor (black), 'S' start (green), 'E' exit (blue).
        /// </summary>
        public static void WriteMaze(Xnb xnb, string path)
        {
            string[] rows = File.ReadAllLines(path);
            int width = rows[0].Length;
            byte[] pixels = new byte[width * rows.Length * 4];
            for (int z = 0; z < rows.Length; z++)
            {
                if (rows[z].Length != width)
                    throw new FormatException(path + ": row " + (z + 1) + " is not " + width + " wide");
                for (int x = 0; x < width; x++)
                {
                    string rgba;
                    switch (rows[z][x])
                    {
                        case '#': rgba = "800000ff"; break;
                        case 'r': rgba = "ff0000ff"; break;
                        case '.': rgba = "000000ff"; break;
                        case 'S': rgba = "00ff00ff"; break;
                        case 'E': rgba = "0000ffff"; break;
                        default: throw new FormatException(path + ": unknown cell '" + rows[z][x] + "'");
                    }
                    Array.Copy(Fill(1, rgba), 0, pixels, (z * width + x) * 4, 4);
                }
            }
            WriteTexture(xnb, width, rows.Length, pixels);
        }
    }
}
