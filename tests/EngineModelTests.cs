using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Drawing.Primitives;
using Jalromex.Filing;
using Jalromex.Maths;
using SdlDotNet.Graphics;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Textures loaded from PNG files, OBJ models and GL primitives, drawn in the shared GL window.
    /// </summary>
    [Collection("GL")]
    public class EngineModelTests : IDisposable
    {
        // No dots in the folder: the material loader cuts the .obj name at its first dot.
        string mFolder = Path.Combine(Path.GetTempPath(), "enginemodel-" + Guid.NewGuid().ToString("N"));

        public EngineModelTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        string WritePng(string name, params Color[] row)
        {
            string file = Path.Combine(mFolder, name);
            using (Bitmap bitmap = new Bitmap(row.Length, 1, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < row.Length; x++)
                    bitmap.SetPixel(x, 0, row[x]);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Writes name.obj with the given face lines over four vertices, and name.mtl whose one
        /// material is a lime texture.
        /// </summary>
        string WriteObj(string name, params string[] faces)
        {
            WritePng(name + ".png", Color.Lime, Color.Lime, Color.Lime, Color.Lime);
            // The material loader reads the texture from "mapKd" (not the usual "map_Kd").
            File.WriteAllLines(Path.Combine(mFolder, name + ".mtl"), new[] { "newmtl lime", "mapKd " + name + ".png" });
            // The loader turns (x, y, z) into (z, -x, y): y = 0 lies flat on the screen.
            string[] head = { "v 0 0 0", "v 0 0 40", "v -40 0 0", "v -60 0 60",
                "vt 0 0 0", "vt 1 0 0", "vt 0 1 0", "vn 0 1 0", "usemtl lime" };
            string file = Path.Combine(mFolder, name + ".obj");
            File.WriteAllLines(file, head);
            File.AppendAllLines(file, faces);
            return file;
        }

        [Fact]
        public void TextureLoadsOnceByLowerCaseCrcAndUploadsItsPixels()
        {
            string file = WritePng("Pair.PNG", Color.Red, Color.Blue);

            TextureHandle handle = TextureLoader.Instance.Load(file);
            Assert.Equal(CRC.GetCrc32(file.ToLower()), handle.crc);
            Assert.Equal(file, handle.filename);
            Surface surface = TextureLoader.Instance.GetTexture(handle.crc);
            Assert.Equal(2, surface.Width);
            // Loading the same name again takes the cached surface.
            Assert.Same(surface, TextureLoader.Instance.GetTexture(TextureLoader.Instance.Load(file)));

            GLWindow.Clear();
            new GLSprite(surface).Draw(new Rectangle(0, 0, 2, 1), new Rectangle(10, 10, 40, 20), Color.White);
            GLWindow.AssertColour(Color.Red, GLWindow.ReadPixel(20, 20));
            GLWindow.AssertColour(Color.Blue, GLWindow.ReadPixel(40, 20));

            // The sprite's own draw blends a translucent colour over what is there, whatever blend
            // state it finds.
            GLWindow.Clear();
            Gl.glDisable(Gl.GL_BLEND);
            new GLSprite(surface).Draw(new Rectangle(0, 0, 2, 1), new Rectangle(10, 10, 40, 20), Color.FromArgb(128, 255, 255, 255), false, false, 0);
            GLWindow.AssertColour(Color.FromArgb(128, 0, 0), GLWindow.ReadPixel(20, 20));
        }

        [Fact]
        public void MissingTextureFileThrowsAndCachesNothing()
        {
            string file = Path.Combine(mFolder, "missing.png");

            Assert.Throws<FileLoadException>(() => TextureLoader.Instance.Load(file));
            TextureHandle handle = new TextureHandle();
            Assert.False(TextureLoader.Instance.GetHandle(CRC.GetCrc32(file.ToLower()), ref handle));
        }

        [Fact]
        public void ObjModelLoadsOnceAndDrawsItsTexturedTriangle()
        {
            string file = WriteObj("tri", "f 1/1/1 2/2/1 3/3/1");

            Model model;
            long crc = ModelLoader.LoadModel(file, out model);
            Assert.Equal(CRC.GetCrc32(file.ToLower()), crc);
            Model again;
            ModelLoader.LoadModel(file.ToUpper(), out again);
            Assert.Same(model, again);

            GLWindow.Clear();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            model.Draw(0, new Vector3f(20, 20, 0));
            // Screen (20, 20), (60, 20), (20, 60): inside the triangle, then past its long edge.
            GLWindow.AssertColour(Color.Lime, GLWindow.ReadPixel(28, 28));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(52, 52));

            // The engine's other loader reads the same file, with fewer UVs and normals than
            // corners, and draws the same triangle.
            SketchupModel sketchup = new SketchupModel();
            Assert.True(sketchup.LoadObj(file));
            GLWindow.Clear();
            sketchup.Draw(0, new Vector3f(20, 20, 0));
            GLWindow.AssertColour(Color.Lime, GLWindow.ReadPixel(28, 28));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(52, 52));
        }

        [Fact]
        public void ObjQuadFacesAndLinesHoldingACommentAreLeftOut()
        {
            // A quad, then a triangle on the same corners as the one that draws in the test above.
            string file = WriteObj("quad", "f 1/1/1 2/2/1 4/3/1 3/1/1", "f 1/1/1 2/2/1 3/3/1 # comment");

            Model model;
            ModelLoader.LoadModel(file, out model);

            GLWindow.Clear();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            model.Draw(0, new Vector3f(20, 20, 0));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(28, 28));
        }

        [Fact]
        public void CircleOfFiveSidesDrawsADiamondAroundItsCentre()
        {
            // The last of the sides closes the fan on the first, so five give four corners.
            GLCircle2D circle = new GLCircle2D(new Vector2f(80, 60), 5, 40, new ColorF(1, 0, 0, 1));

            GLWindow.Clear();
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            circle.GLDraw();
            GLWindow.AssertColour(Color.Red, GLWindow.ReadPixel(80, 60));
            GLWindow.AssertColour(Color.Red, GLWindow.ReadPixel(80, 60 - 36));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(80 + 24, 60 + 24));
            GLWindow.AssertColour(Color.Black, GLWindow.ReadPixel(80, 60 + 44));
        }
    }
}
