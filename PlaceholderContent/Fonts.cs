/*
 * Rasterises the printable ASCII characters from a TrueType file at three pixel heights and writes
 * each size as a sprite font asset. Write measures and renders each character, packs the bitmaps
 * in rows of a 512-pixel-wide atlas, copies them into one RGBA texture, then writes texture,
 * rectangles, characters, spacing, kerning and default character in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using StbTrueTypeSharp;

namespace PlaceholderContent
{
    /// <summary>
    /// The sprite fonts: printable ASCII rasterised from DejaVu Sans (package fonts-dejavu-core) with
    /// StbTrueTypeSharp, packed into one white texture, written as SpriteFontReader reads them.
    /// </summary>
    static unsafe class Fonts
    {
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        // asset name, pixel height
        static readonly (string Name, int Size)[] All =
        {
            ("HUDFont", 20),
            ("Kremlin", 48),
            ("LEDfontNumbers", 48),
        };

        public static void WriteAll(string folder)
        {
            byte[] ttf = File.ReadAllBytes(FontFile);
            foreach ((string name, int size) in All)
            {
                // A fresh font info is made for each size from the same bytes; index 0 picks the
                // first font in the file.
                Write(folder, name, StbTrueType.CreateFont(ttf, 0), size);
            }
        }

        static void Write(string folder, string name, StbTrueType.stbtt_fontinfo font, int pixelHeight)
        {
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            // Baseline is the ascent in pixels, e.g. an ascent of 1900 units at a scale of 0.01
            // gives 19 pixels below the line's top.
            int baseline = (int)Math.Round(ascent * scale);
            int lineSpacing = (int)Math.Ceiling((ascent - descent + lineGap) * scale);

            const int atlasWidth = 512;
            List<Rectangle> glyphs = new List<Rectangle>();
            List<Rectangle> cropping = new List<Rectangle>();
            List<char> characters = new List<char>();
            List<Vector3> kerning = new List<Vector3>();
            List<byte[]> bitmaps = new List<byte[]>();

            // Lay the glyphs out in rows, one pixel apart.
            int penX = 1, penY = 1, rowHeight = 0;
            for (char c = ' '; c <= '~'; c++)
            {
                int advance, bearing, x0, y0, x1, y1;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &bearing);
                StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
                int w = x1 - x0, h = y1 - y0;
                // Starts a new row below the tallest glyph of this one when the glyph and its
                // one-pixel gap would pass the atlas edge.
                if (penX + w + 1 > atlasWidth)
                {
                    penX = 1;
                    penY += rowHeight + 1;
                    rowHeight = 0;
                }

                // A space has an empty box, so w * h is 0; the array keeps at least one byte so
                // the fixed statement pins a real buffer.
                byte[] bitmap = new byte[Math.Max(w * h, 1)];
                fixed (byte* p = bitmap)
                {
                    StbTrueType.stbtt_MakeCodepointBitmap(font, p, w, h, w, scale, scale, c);
                }

                characters.Add(c);
                bitmaps.Add(bitmap);
                glyphs.Add(new Rectangle(penX, penY, w, h));
                // y0 is negative above the baseline, so baseline + y0 is the glyph's top measured
                // from the line's top; the width is the advance in pixels and the height the whole
                // line.
                cropping.Add(new Rectangle(0, baseline + y0, (int)Math.Round(advance * scale), lineSpacing));
                // Left bearing, glyph width, and what remains of the advance as right bearing: an
                // advance of 12 pixels with x0 of 1 and width 9 leaves 2.
                kerning.Add(new Vector3(x0, w, advance * scale - x0 - w));
                penX += w + 1;
                rowHeight = Math.Max(rowHeight, h);
            }

            // White glyphs, premultiplied: every channel holds the coverage.
            int atlasHeight = penY + rowHeight + 1;
            byte[] rgba = new byte[atlasWidth * atlasHeight * 4];
            for (int i = 0; i < glyphs.Count; i++)
            {
                Rectangle g = glyphs[i];
                for (int y = 0; y < g.Height; y++)
                {
                    for (int x = 0; x < g.Width; x++)
                    {
                        byte a = bitmaps[i][y * g.Width + x];
                        // Byte offset of the pixel: atlas row times atlas width plus column, four
                        // bytes per pixel.
                        int o = ((g.Y + y) * atlasWidth + g.X + x) * 4;
                        rgba[o] = rgba[o + 1] = rgba[o + 2] = rgba[o + 3] = a;
                    }
                }
            }

            Xnb xnb = new Xnb();
            BinaryWriter w0 = xnb.Body;
            xnb.Object(w0, Xnb.SpriteFontReader);
            Textures.WriteObject(xnb, w0, atlasWidth, atlasHeight, rgba);
            // the lists' element readers must be listed too, for ListReader to find them
            xnb.Reader(Xnb.RectangleReader);
            xnb.Reader(Xnb.CharReader);
            xnb.Reader(Xnb.Vector3Reader);
            WriteRectangles(xnb, w0, glyphs);
            WriteRectangles(xnb, w0, cropping);
            xnb.Object(w0, Xnb.CharListReader);
            w0.Write(characters.Count);
            foreach (char c in characters)
            {
                w0.Write(c);
            }
            w0.Write(lineSpacing);
            w0.Write(0f);
            xnb.Object(w0, Xnb.Vector3ListReader);
            w0.Write(kerning.Count);
            foreach (Vector3 k in kerning)
            {
                Xnb.Write(w0, k);
            }
            // True marks that a default character follows; '?' is then drawn for characters not in
            // the list.
            w0.Write(true);
            w0.Write('?');
            xnb.Save(folder, name);
        }

        /// <summary>
        /// Writes a rectangle list as its reader prefix, the count, then X, Y, width and height of
        /// each rectangle.
        /// </summary>
        static void WriteRectangles(Xnb xnb, BinaryWriter w, List<Rectangle> list)
        {
            xnb.Object(w, Xnb.RectangleListReader);
            w.Write(list.Count);
            foreach (Rectangle r in list)
            {
                w.Write(r.X);
                w.Write(r.Y);
                w.Write(r.Width);
                w.Write(r.Height);
            }
        }
    }
}
