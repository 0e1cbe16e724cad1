/*
 * Checks sprites, the Batcher and bitmap fonts by drawing into the shared GL window and reading
 * pixels back. GLWindow is the fixture of the "GL" collection, so xUnit builds it once, setting a
 * 160 by 120 video mode in 2D before any test in the collection runs. Its helpers clear the
 * screen, read one pixel with y counted from the top, compare colours within a tolerance, and make
 * solid surfaces or register them as textures by crc. Quads queued on the Batcher reach the screen
 * only on Flush, and several tests read the same pixel before and after a flush to show it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Filing;
using Jalromex.Maths;
using SdlDotNet.Graphics;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One OpenGL window (SDL 1.2 under Xvfb) for every test that touches GL, SDL or the mixer:
    /// that state is global to the process, so these tests share one collection and never run
    /// side by side.
    /// </summary>
    public class GLWindow
    {
        /// <summary>
        /// ReadPixel flips y with Height, so both constants must match the video mode set below.
        /// </summary>
        public const int Width = 160;
        public const int Height = 120;

        public GLWindow()
        {
            Video.SetVideoMode(Width, Height, 32, false, true, false, true, true);
            GLSurface.Mode2D = true;
        }

        public static string DataFile(string name)
        {
            // Test data is expected in a Data folder beside the test assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        public static void Clear()
        {
            // Sets 2D mode again before clearing, so each test starts from it whatever an earlier
            // test left behind.
            GLSurface.Mode2D = true;
            Gl.glClearColor(0, 0, 0, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
        }

        /// <summary>
        /// The back buffer pixel at (x, y) counted from the top-left.
        /// </summary>
        public static Color ReadPixel(int x, int y)
        {
            IntPtr buffer = Marshal.AllocHGlobal(4);
            // GL counts rows from the bottom: y 20 reads GL row 120 - 1 - 20 = 99.
            Gl.glReadPixels(x, Height - 1 - y, 1, 1, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, buffer);
            // On a little-endian machine the B, G, R, A bytes read as 0xAARRGGBB, the layout
            // Color.FromArgb(int) takes.
            int bgra = Marshal.ReadInt32(buffer);
            Marshal.FreeHGlobal(buffer);
            return Color.FromArgb(bgra);
        }

        public static void AssertColour(Color expected, Color actual)
        {
            // Each of R, G and B must differ by less than 40 and alpha is not compared: an
            // expected (128, 0, 127) accepts red 89 to 167.
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
                "expected " + expected + " but read " + actual);
        }

        public static Surface NewSurface(int width, int height, Color colour)
        {
            // Masks place red in the low byte and alpha in the high byte; unchecked is needed
            // because 0xFF000000 does not fit in an int.
            Surface s = new Surface(width, height, 32, 0xFF, 0xFF00, 0xFF0000, unchecked((int)0xFF000000));
            s.Fill(colour);
            return s;
        }

        /// <summary>
        /// Registers a one-colour texture with the TextureLoader and returns its crc.
        /// </summary>
        public static long AddTexture(string name, Color colour)
        {
            TextureHandle handle = new TextureHandle();
            handle.filename = name;
            // The crc of the name is the key the Batcher draws by, so two tests passing the same
            // name give the same key.
            handle.crc = CRC.GetCrc32(name);
            TextureLoader.Instance.Add(handle, NewSurface(4, 4, colour));
            return handle.crc;
        }
    }

    /// <summary>
    /// Binds the collection name "GL" to the GLWindow fixture shared by every class marked
    /// [Collection("GL")].
    /// </summary>
    [CollectionDefinition("GL")]
    public class GLCollection : ICollectionFixture<GLWindow>
    {
    }

    [Collection("GL")]
    public class EngineDrawingTests
    {
        /// <summary>
        /// Corners run top-left, top-right, bottom-right, bottom-left at z 0, pairing with
        /// WholeTexture's corners in the same order.
        /// </summary>
        static Vector3f[] Quad(float left, float top, float right, float bottom)
        {
            return new Vector3f[] { new Vector3f(left, top, 0), new Vector3f(right, top, 0), new Vector3f(right, bottom, 0), new Vector3f(left, bottom, 0) };
        }

        /// <summary>
        /// Spans the full 4 by 4 of the surfaces that AddTexture makes.
        /// </summary>
        static readonly Vector2f[] WholeTexture = { new Vector2f(0, 0), new Vector2f(4, 0), new Vector2f(4, 4), new Vector2f(0, 4) };

        static ColorF[] Colours(float alpha)
        {
            ColorF c = new ColorF(1, 1, 1, alpha);
            return new ColorF[] { c, c, c, c };
        }

        [Fact]
        public void GLSurfaceUploadsToPowerOfTwoTextureAndDrawsTheSourceRect()
        {
            Surface s = GLWindow.NewSurface(3, 1, Color.Black);
            s.Draw(new Point(0, 0), Color.Red);
            s.Draw(new Point(1, 0), Color.Lime);
            s.Draw(new Point(2, 0), Color.Blue);
            GLSprite sprite = new GLSprite(s);

            // A width of 3 rounds up to the power of two 4 while a height of 1 stays, so the image
            // fills 3 / 4 = 0.75 of the texture's width.
            Assert.Equal(4, sprite.TextureWidth);
            Assert.Equal(1, sprite.TextureHeight);
            Assert.Equal(0.75f, sprite.WidthRatio);

            GLWindow.Clear();
            // The 3 by 1 source is stretched to 60 by 20 at (10, 10): red covers x 10 to 30, lime
            // 30 to 50 and blue 50 to 70, so x 75 lies outside.
            sprite.Draw(new Rectangle(0, 0, 3, 1), new Rectangle(10, 10, 60, 20), Color.White);
            // Each texel covers 20 pixels; they are read at their centres.
            GLWindow.AssertColour(Color.Red, GLWindow.ReadPixel(20, 20));
            GLWindow.AssertColour(Color.Lime, GLWindow.ReadPixel(40, 20));
            GLWindow.AssertColour(Color.Blue, GLWindow.ReadPixel(60, 20));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(75, 20));

            // Drawing on the surface shows only after Refresh copies it up again.
            s.Draw(new Point(0, 0), Color.Yellow);
            sprite.Refresh();
            sprite.Draw(new Rectangle(0, 0, 3, 1), new Rectangle(10, 10, 60, 20), Color.White);
            GLWindow.AssertColour(Color.Yellow, GLWindow.ReadPixel(20, 20));
        }

        [Fact]
        public void BatcherDrawsQueuedQuadsOnFlushGroupedByTexture()
        {
            long red = GLWindow.AddTexture("batcher-red", Color.Red);
            long blue = GLWindow.AddTexture("batcher-blue", Color.Blue);

            GLWindow.Clear();
            Batcher.Instance.Draw(red, Quad(10, 10, 30, 30), WholeTexture, Colours(1));
            Batcher.Instance.Draw(blue, Quad(10, 10, 30, 30), WholeTexture, Colours(1));
            Batcher.Instance.Draw(red, Quad(10, 10, 30, 30), WholeTexture, Colours(1));
            // Still black: nothing queued has been drawn yet.
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(20, 20));

            // Both red quads go out in the red texture's batch, before the blue one.
            Batcher.Instance.Flush();
            GLWindow.AssertColour(Color.Blue, GLWindow.ReadPixel(20, 20));
        }

        [Fact]
        public void BatcherDrawsTranslucentQuadsAfterSolidOnes()
        {
            long red = GLWindow.AddTexture("batcher-red", Color.Red);
            long blue = GLWindow.AddTexture("batcher-blue", Color.Blue);

            GLWindow.Clear();
            // The half-alpha red is queued before the solid blue, yet the expected mix shows blue
            // drawn first and red blended over it: 0.5 × 255 ≈ 128 red and 127 blue.
            Batcher.Instance.Draw(red, Quad(10, 10, 30, 30), WholeTexture, Colours(0.5f));
            Batcher.Instance.Draw(blue, Quad(10, 10, 30, 30), WholeTexture, Colours(1));
            Batcher.Instance.Flush();

            GLWindow.AssertColour(Color.FromArgb(128, 0, 127), GLWindow.ReadPixel(20, 20));
        }

        [Fact]
        public void FontMeasuresWithKerningAndNormalScale()
        {
            BitmapFont font = new BitmapFont(GLWindow.DataFile("TestFont.fnt"));

            Assert.Equal(10, font.LineHeight);
            Assert.Equal(16, font.GetStringWidth("AB"));
            Assert.Equal(18, font.GetStringWidth("AW"));
            // For several lines the expected width is that of the widest line.
            Assert.Equal(28, font.GetStringWidth("AB\nABW"));

            // NormalScale applies once the font is not a pixel font.
            font.NormalScale = 0.5f;
            // Unchanged at 16: the font is still a pixel font.
            Assert.Equal(16, font.GetStringWidth("AB"));
            font.SetPixelFont(false);
            // 16 × 0.5 = 8; passing a scale of 2 below doubles it back to 16.
            Assert.Equal(8, font.GetStringWidth("AB"));
            Assert.Equal(16, font.GetStringWidth("AB", 2));
            // The line height is halved too, from 10 to 5, and a scale of 2 gives 10 again.
            Assert.Equal(5, font.LineHeight);
            Assert.Equal(10.0f, font.GetLineHeight(2));
        }

        [Fact]
        public void FontColourCodesAreLeftOutOfTheTextAsShown()
        {
            BitmapFont font = new BitmapFont(GLWindow.DataFile("TestFont.fnt"));

            // The six-hex-digit code is taken out, while "{c12}" stays in as ordinary text.
            Assert.Equal("AB{c12}", font.Deformat("{cff0000}AB{c12}"));
            Assert.Equal(16, font.GetStringWidthNoFormatting("{cff0000}AB", 1));
            // Plain GetStringWidth measures the nine characters of the code as well, giving 88
            // against 16.
            Assert.Equal(88, font.GetStringWidth("{cff0000}AB"));
        }

        [Fact]
        public void FontWrapsToTheRectangleWidth()
        {
            BitmapFont font = new BitmapFont(GLWindow.DataFile("TestFont.fnt"));

            // "AB AB" is 36 wide and fits 40; a third word goes to a second line.
            Assert.Equal(20.0f, font.GetStringHeight("AB AB AB", new RectangleF(0, 0, 40, 100), 1));
            // A word wider than the rectangle gets a line of its own, and '\n' always breaks.
            Assert.Equal(30.0f, font.GetStringHeight("WWWWW A\nA", new RectangleF(0, 0, 40, 100), 1));
        }

        [Fact]
        public void FontDrawsJustifiedInTheRectangleInTheColourOfItsCode()
        {
            BitmapFont font = new BitmapFont(GLWindow.DataFile("TestFont.fnt"));

            GLWindow.Clear();
            // One 8 wide line, centred in 100 and sitting on the bottom of 50: glyph 47..53, 41..49.
            font.Draw("{cff0000}A", new RectangleF(0, 0, 100, 50), BitmapFont.HorizontalJustification.Centre,
                BitmapFont.VerticalJustification.Bottom, 0, new ColorF(1, 1, 1, 1), 1, false);
            GLWindow.AssertColour(Color.Red, GLWindow.ReadPixel(50, 45));
            // x 44 lies left of the glyph and y 39 above it.
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(44, 45));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(50, 39));

            // Batched text shows only when the Batcher is flushed.
            Vector2i size = font.PrintString("A\nA", 2, 2, Color.White, false, 1, true);
            Assert.Equal(new Vector2i(8, 10), size);
            // Black until the Batcher is flushed.
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(6, 16));
            Batcher.Instance.Flush();
            GLWindow.AssertColour(Color.White, GLWindow.ReadPixel(6, 16));
        }
    }
}
