// Content stand-in: SpriteFont, glyphs 32 to 126 rasterised from a TrueType font.
using System;
using System.Collections.Generic;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    public static class Fonts
    {
        public static unsafe void Write(Xnb xnb, string ttf, float pixelHeight)
        {
            byte[] data = File.ReadAllBytes(ttf);
            StbTrueType.stbtt_fontinfo font = new StbTrueType.stbtt_fontinfo();
            const int atlasWidth = 512;
            List<int[]> glyphs = new List<int[]>(); // x y w h xoff yoff advance
            List<byte[]> bitmaps = new List<byte[]>();
            int ascent, descent, lineGap;
            float scale;
            fixed (byte* p = data)
            {
                if (StbTrueType.stbtt_InitFont(font, p, 0) == 0)
                    throw new InvalidDataException(ttf + " is not a TrueType font");
                scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
                StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);

                int x = 1, y = 1, rowHeight = 0;
                for (char c = ' '; c <= '~'; c++)
                {
                    int w, h, xoff, yoff, advance, bearing;
                    byte* bitmap = StbTrueType.stbtt_GetCodepointBitmap(font, scale, scale, c, &w, &h, &xoff, &yoff);
                    byte[] pixels = new byte[w * h];
                    for (int i = 0; i < pixels.Length; i++)
                        pixels[i] = bitmap[i];
                    if (bitmap != null)
                        StbTrueType.stbtt_FreeBitmap(bitmap, null);
                    StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &bearing);

                    if (x + w + 1 > atlasWidth)
                    {
                        x = 1;
                        y += rowHeight + 1;
                        rowHeight = 0;
                    }
                    glyphs.Add(new[] { x, y, w, h, xoff, yoff, (int)Math.Round(advance * scale) });
                    bitmaps.Add(pixels);
                    x += w + 1;
                    rowHeight = Math.Max(rowHeight, h);
                }

                int atlasHeight = y + rowHeight + 1;
                byte[] atlas = new byte[atlasWidth * atlasHeight * 4];
                for (int g = 0; g < glyphs.Count; g++)
                {
                    int[] r = glyphs[g];
                    for (int j = 0; j < r[3]; j++)
                        for (int i = 0; i < r[2]; i++)
                        {
                            // White, premultiplied by the glyph's coverage.
                            byte a = bitmaps[g][j * r[2] + i];
                            int o = ((r[1] + j) * atlasWidth + r[0] + i) * 4;
                            atlas[o] = atlas[o + 1] = atlas[o + 2] = atlas[o + 3] = a;
                        }
                }

                BinaryWriter w2 = xnb.Writer;
                int baseline = (int)Math.Round(ascent * scale);
                xnb.Object("Microsoft.Xna.Framework.Content.SpriteFontReader");
                xnb.Object(Textures.Texture2DReader);
                Textures.WriteTextureData(w2, atlasWidth, atlasHeight, atlas);

                // Glyph rectangles in the atlas, then where each sits in its cell.
                xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]");
                xnb.Reader("Microsoft.Xna.Framework.Content.RectangleReader");
                w2.Write(glyphs.Count);
                foreach (int[] r in glyphs)
                    WriteRectangle(w2, r[0], r[1], r[2], r[3]);
                xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]");
                w2.Write(glyphs.Count);
                foreach (int[] r in glyphs)
                    WriteRectangle(w2, r[4], baseline + r[5], r[6], (int)Math.Round((ascent - descent) * scale));

                xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib]]");
                xnb.Reader("Microsoft.Xna.Framework.Content.CharReader");
                w2.Write(glyphs.Count);
                for (char c = ' '; c <= '~'; c++)
                    w2.Write(c);

                w2.Write((int)Math.Round((ascent - descent + lineGap) * scale));
                w2.Write(0f);

                // Kerning: left bearing, width, right bearing; the advance is all in the width.
                xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]");
                xnb.Reader("Microsoft.Xna.Framework.Content.Vector3Reader");
                w2.Write(glyphs.Count);
                foreach (int[] r in glyphs)
                {
                    // MonoGame's font processor fills the left and right values from each glyph's
                    // bearings, but here both stay zero, so the spacing between letters comes from
                    // the rounded advance alone.
                    w2.Write(0f);
                    w2.Write((float)r[6]);
                    w2.Write(0f);
                }

                w2.Write(true);
                // Characters outside 32 to 126 draw as '?' here, while MonoGame's processor sets
                // no default character unless the font description names one, so DrawString would
                // throw on them.
                w2.Write('?');
            }
        }

        private static void WriteRectangle(BinaryWriter w, int x, int y, int width, int height)
        {
            w.Write(x);
            w.Write(y);
            w.Write(width);
            w.Write(height);
        }
    }
}
