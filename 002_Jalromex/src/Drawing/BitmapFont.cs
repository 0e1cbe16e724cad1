using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Filing;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// A texture font read from a BMFont text file (.fnt) and its page images, one Blitter per
    /// page. Text can be drawn at once through the font's own blitters or queued in the Batcher.
    /// Scales passed in are relative to the normal size: unless the font is a pixel font, each is
    /// multiplied by NormalScale, so glyphs made large can be shown at a sensible size (64 pixel
    /// lines at a NormalScale of 0.3 give lines about 19 pixels apart at scale 1).
    /// Text may hold colour codes {cRRGGBB}, which change the colour of the text after them and
    /// keep the alpha passed in; '\n' starts a new line.
    /// </summary>
    public class BitmapFont
    {
        public enum HorizontalJustification
        {
            Left,
            Centre
        }

        public enum VerticalJustification
        {
            Top,
            Centre,
            Bottom
        }

        struct Glyph
        {
            public int X, Y, Width, Height;
            public int XOffset, YOffset, XAdvance;
            public int Page;
        }

        Dictionary<int, Glyph> mGlyphs = new Dictionary<int, Glyph>();
        /// <summary>
        /// Keyed by (first &lt;&lt; 16) | second.
        /// </summary>
        Dictionary<int, int> mKernings = new Dictionary<int, int>();
        List<Blitter> mBlitters = new List<Blitter>();
        int mLineHeight = 0;

        bool mPixelFont = true;
        float mNormalScale = 1.0f;

        // Scratch quad handed to the blitters, which copy it.
        Vector3f[] mVerts = new Vector3f[4];
        Vector2f[] mTexCoords = new Vector2f[4];
        ColorF[] mColours = new ColorF[4];

        public BitmapFont(string resourceFile)
        {
            string folder = Path.GetDirectoryName(resourceFile);

            foreach (string line in File.ReadAllLines(resourceFile))
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string tag = ParseLine(line, values);

                switch (tag)
                {
                    case "common":
                        mLineHeight = GetInt(values, "lineHeight");
                        break;
                    case "page":
                        {
                            int id = GetInt(values, "id");
                            TextureHandle handle = TextureLoader.Instance.Load(Path.Combine(folder, values["file"]));
                            while (mBlitters.Count <= id)
                                mBlitters.Add(null);
                            mBlitters[id] = new Blitter(handle);
                        }
                        break;
                    case "char":
                        {
                            Glyph g;
                            g.X = GetInt(values, "x");
                            g.Y = GetInt(values, "y");
                            g.Width = GetInt(values, "width");
                            g.Height = GetInt(values, "height");
                            g.XOffset = GetInt(values, "xoffset");
                            g.YOffset = GetInt(values, "yoffset");
                            g.XAdvance = GetInt(values, "xadvance");
                            g.Page = GetInt(values, "page");
                            mGlyphs[GetInt(values, "id")] = g;
                        }
                        break;
                    case "kerning":
                        mKernings[(GetInt(values, "first") << 16) | GetInt(values, "second")] = GetInt(values, "amount");
                        break;
                }
            }
        }

        /// <summary>
        /// Splits a line like 'page id=0 file="a b.png"' into its tag and its key=value pairs;
        /// quoted values keep their spaces and lose the quotes.
        /// </summary>
        static string ParseLine(string line, Dictionary<string, string> values)
        {
            int i = 0;
            string tag = ReadToken(line, ref i);
            while (i < line.Length)
            {
                string token = ReadToken(line, ref i);
                int eq = token.IndexOf('=');
                if (eq > 0)
                    values[token.Substring(0, eq)] = token.Substring(eq + 1).Replace("\"", "");
            }
            return tag;
        }

        static string ReadToken(string line, ref int i)
        {
            while (i < line.Length && char.IsWhiteSpace(line[i]))
                i++;
            StringBuilder token = new StringBuilder();
            bool quoted = false;
            while (i < line.Length && (quoted || !char.IsWhiteSpace(line[i])))
            {
                if (line[i] == '"')
                    quoted = !quoted;
                token.Append(line[i]);
                i++;
            }
            return token.ToString();
        }

        static int GetInt(Dictionary<string, string> values, string key)
        {
            return int.Parse(values[key], CultureInfo.InvariantCulture);
        }

        #region Settings

        /// <summary>
        /// The size scale 1 stands for, as a multiple of the size the glyphs were made at. Not
        /// used by a pixel font.
        /// </summary>
        public float NormalScale
        {
            set { mNormalScale = value; }
        }

        /// <summary>
        /// A pixel font is drawn at the size its glyphs were made, times the scale passed in,
        /// with nearest filtering; otherwise scales are multiplied by NormalScale and the glyphs
        /// are filtered linearly.
        /// </summary>
        public void SetPixelFont(bool pixelFont)
        {
            mPixelFont = pixelFont;
            foreach (Blitter blitter in mBlitters)
            {
                blitter.SetMinFilter(!pixelFont);
                blitter.SetMagFilter(!pixelFont);
            }
        }

        public int NumBlitters { get { return mBlitters.Count; } }

        /// <summary>
        /// The blitter of page i; the font draws through it when it does not batch.
        /// </summary>
        public Blitter GetBlitter(int i)
        {
            return mBlitters[i];
        }

        float ActualScale(float scale)
        {
            if (mPixelFont)
                return scale;
            return scale * mNormalScale;
        }

        #endregion

        #region Measuring

        /// <summary>
        /// Pixels from one line to the next at scale 1.
        /// </summary>
        public int LineHeight { get { return (int)GetLineHeight(1.0f); } }

        public float GetLineHeight(float scale)
        {
            return mLineHeight * ActualScale(scale);
        }

        /// <summary>
        /// Width of the widest line, counting every character as written; colour codes count as
        /// their characters (see GetStringWidthNoFormatting).
        /// </summary>
        public int GetStringWidth(string text)
        {
            return GetStringWidth(text, 1.0f);
        }

        public int GetStringWidth(string text, float scale)
        {
            float widest = 0;
            foreach (string line in text.Split('\n'))
            {
                widest = Math.Max(widest, MeasureLine(line, scale));
            }
            return (int)widest;
        }

        /// <summary>
        /// Width of the text as it shows, with its colour codes left out.
        /// </summary>
        public int GetStringWidthNoFormatting(string text, float scale)
        {
            return GetStringWidth(Deformat(text), scale);
        }

        /// <summary>
        /// Height of the text once wrapped to the width of rect.
        /// </summary>
        public float GetStringHeight(string text, RectangleF rect, float scale)
        {
            return Wrap(text, rect.Width, scale).Count * GetLineHeight(scale);
        }

        float MeasureLine(string line, float scale)
        {
            float s = ActualScale(scale);
            float width = 0;
            int previous = -1;
            foreach (char c in line)
            {
                Glyph g;
                if (mGlyphs.TryGetValue(c, out g))
                {
                    width += (g.XAdvance + Kerning(previous, c)) * s;
                }
                previous = c;
            }
            return width;
        }

        int Kerning(int first, int second)
        {
            int amount;
            if (first >= 0 && mKernings.TryGetValue((first << 16) | second, out amount))
                return amount;
            return 0;
        }

        /// <summary>
        /// The text without its colour codes.
        /// </summary>
        public string Deformat(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (IsColourCode(text, i))
                    i += 8;
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// True when a code {cRRGGBB} starts at i.
        /// </summary>
        static bool IsColourCode(string text, int i)
        {
            if (i + 9 > text.Length || text[i] != '{' || text[i + 1] != 'c' || text[i + 8] != '}')
                return false;
            int rgb;
            return int.TryParse(text.Substring(i + 2, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb);
        }

        /// <summary>
        /// Breaks the text into lines no wider than width (as shown, without colour codes),
        /// breaking at spaces and at '\n'; a word wider than width gets a line of its own.
        /// </summary>
        List<string> Wrap(string text, float width, float scale)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = null;
                foreach (string word in paragraph.Split(' '))
                {
                    if (line == null)
                    {
                        line = word;
                    }
                    else if (MeasureLine(Deformat(line + " " + word), scale) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line += " " + word;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        #endregion

        #region Drawing

        public Vector2i PrintString(string text, int x, int y, Color color)
        {
            return PrintString(text, x, y, color, false, 1.0f, false);
        }

        public Vector2i PrintString(string text, int x, int y, Color color, float scale)
        {
            return PrintString(text, x, y, color, false, scale, false);
        }

        public Vector2i PrintString(string text, int x, int y, Color color, bool shadow)
        {
            return PrintString(text, x, y, color, shadow, 1.0f, false);
        }

        public Vector2i PrintString(string text, int x, int y, Color color, bool shadow, float scale)
        {
            return PrintString(text, x, y, color, shadow, scale, false);
        }

        /// <summary>
        /// Prints the text with the top-left of its first line at (x, y). With shadow a dark copy
        /// is drawn one pixel down and right first. With batch the quads are queued in the
        /// Batcher and show at its next Flush; otherwise they are drawn now.
        /// Returns the width of the widest line and how far the lines after the first went down.
        /// </summary>
        public Vector2i PrintString(string text, int x, int y, Color color, bool shadow, float scale, bool batch)
        {
            List<string> lines = new List<string>(text.Split('\n'));
            return PrintLines(lines, x, y, 0, new ColorF(color), shadow, scale, batch, HorizontalJustification.Left, 0);
        }

        /// <summary>
        /// Prints the text from offset inside rect, wrapped to the width left from there, and
        /// returns as the other PrintString does.
        /// </summary>
        public Vector2i PrintString(string text, Rectangle rect, Vector2i offset, Color color, float scale)
        {
            List<string> lines = Wrap(text, rect.Width - offset.X, scale);
            return PrintLines(lines, rect.X + offset.X, rect.Y + offset.Y, 0, new ColorF(color), false, scale, false, HorizontalJustification.Left, 0);
        }

        /// <summary>
        /// Queues the text in the Batcher with the top-left of its first line at position
        /// (z included).
        /// </summary>
        public void BatchString(string text, Vector3f position, ColorF color, bool shadow, float scale)
        {
            List<string> lines = new List<string>(text.Split('\n'));
            PrintLines(lines, position.X, position.Y, position.Z, color, shadow, scale, true, HorizontalJustification.Left, 0);
        }

        /// <summary>
        /// Draws the text wrapped to the width of rect and placed in it by the justifications, at
        /// depth z; batch as for PrintString.
        /// </summary>
        public void Draw(string text, RectangleF rect, HorizontalJustification hj, VerticalJustification vj, float z, ColorF color, float scale, bool batch)
        {
            List<string> lines = Wrap(text, rect.Width, scale);
            float height = lines.Count * GetLineHeight(scale);

            float y = rect.Y;
            if (vj == VerticalJustification.Centre)
                y = rect.Y + (rect.Height - height) / 2;
            else if (vj == VerticalJustification.Bottom)
                y = rect.Bottom - height;

            PrintLines(lines, rect.X, y, z, color, false, scale, batch, hj, rect.Width);
        }

        Vector2i PrintLines(List<string> lines, float x, float y, float z, ColorF color, bool shadow, float scale, bool batch, HorizontalJustification hj, float width)
        {
            if (shadow)
            {
                ColorF dark = new ColorF(0, 0, 0, color.A * 0.5f);
                RenderLines(lines, x + 1, y + 1, z, dark, false, scale, batch, hj, width);
            }
            Vector2i size = RenderLines(lines, x, y, z, color, true, scale, batch, hj, width);

            if (!batch)
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                foreach (Blitter blitter in mBlitters)
                {
                    blitter.Flush();
                }
            }
            return size;
        }

        /// <summary>
        /// Puts a quad per glyph into the page blitters or the Batcher. Colour codes change the
        /// colour when useCodes is set; a shadow keeps its own colour.
        /// </summary>
        Vector2i RenderLines(List<string> lines, float x, float y, float z, ColorF color, bool useCodes, float scale, bool batch, HorizontalJustification hj, float width)
        {
            float s = ActualScale(scale);
            float lineStep = GetLineHeight(scale);
            float widest = 0;
            ColorF current = color;

            for (int l = 0; l < lines.Count; l++)
            {
                string line = lines[l];
                float lineWidth = MeasureLine(Deformat(line), scale);
                widest = Math.Max(widest, lineWidth);

                float penX = x;
                if (hj == HorizontalJustification.Centre)
                    penX = x + (width - lineWidth) / 2;
                float top = y + l * lineStep;

                int previous = -1;
                for (int i = 0; i < line.Length; i++)
                {
                    if (IsColourCode(line, i))
                    {
                        if (useCodes)
                        {
                            int rgb = int.Parse(line.Substring(i + 2, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            current = new ColorF(((rgb >> 16) & 0xFF) / 255.0f, ((rgb >> 8) & 0xFF) / 255.0f, (rgb & 0xFF) / 255.0f, color.A);
                        }
                        i += 8;
                        continue;
                    }

                    char c = line[i];
                    Glyph g;
                    if (!mGlyphs.TryGetValue(c, out g))
                        continue;

                    penX += Kerning(previous, c) * s;
                    previous = c;

                    if (g.Width > 0 && g.Height > 0)
                    {
                        float left = penX + g.XOffset * s;
                        float glyphTop = top + g.YOffset * s;
                        float right = left + g.Width * s;
                        float bottom = glyphTop + g.Height * s;

                        mVerts[0] = new Vector3f(left, glyphTop, z);
                        mVerts[1] = new Vector3f(right, glyphTop, z);
                        mVerts[2] = new Vector3f(right, bottom, z);
                        mVerts[3] = new Vector3f(left, bottom, z);
                        mTexCoords[0] = new Vector2f(g.X, g.Y);
                        mTexCoords[1] = new Vector2f(g.X + g.Width, g.Y);
                        mTexCoords[2] = new Vector2f(g.X + g.Width, g.Y + g.Height);
                        mTexCoords[3] = new Vector2f(g.X, g.Y + g.Height);
                        mColours[0] = mColours[1] = mColours[2] = mColours[3] = current;

                        Blitter blitter = mBlitters[g.Page];
                        if (batch)
                            Batcher.Instance.Draw(blitter.TextureHandle.crc, mVerts, mTexCoords, mColours);
                        else
                            blitter.Draw(mVerts, mTexCoords, mColours);
                    }

                    penX += g.XAdvance * s;
                }
            }

            return new Vector2i((int)widest, (int)((lines.Count - 1) * lineStep));
        }

        #endregion
    }
}
