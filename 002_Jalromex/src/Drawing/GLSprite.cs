using System.Drawing;

using Tao.OpenGl;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// Stores a surface based on an openGL texture
    /// </summary>
    public class GLSprite : GLSurface
    {
        // an offset to use when calcuating pixel -> real ratios
        private float mPixelWidth;
        // an offset to use when calcuating pixel -> real ratios
        private float mPixelHeight;

        public float PixelWidth { get { return mPixelWidth; } }
        public float PixelHeight { get { return mPixelHeight; } }

		public float left;
		public float top;
		public float right;
		public float bottom;

        public Vector2f[] corners = new Vector2f[4];
        public Vector2f scratch = new Vector2f();

        public GLSprite(SdlDotNet.Graphics.Surface surface)
            : base(surface)
        {
            // Subscribes so that a video mode change marks the texture as gone. Dispose removes
            // the handler again.
            Jalromex.Core.Program.OnVideoResize +=new Program.OnVideoResizeEvent(OnVideoResize);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Jalromex.Core.Program.OnVideoResize -= new Program.OnVideoResizeEvent(OnVideoResize);
        }

        public void OnVideoResize()
        {
            // A new video mode drops the GL context's textures. -1 marks the id as invalid so
            // Check can recreate it.
            textureId = -1;
        }

        /// <summary>
        /// Reloads the surface, when modified.
        /// </summary>
        /// <param name="surface">The new surface to use.</param>
        /// <param name="flipSurface">Should the surface be flipped?</param>
        public override void Refresh(SdlDotNet.Graphics.Surface surface, bool flipSurface)
        {
            // Uses the stored isFlipped field, not the flipSurface parameter.
            base.Refresh(surface, isFlipped);
            // now to store the pixel size deltas.
            // this is used in the draw function, calculated here for efficiency
            mPixelWidth = 1.0f / (float)textureWidth;
            mPixelHeight = 1.0f / (float)textureHeight;
        }

        /// <summary>
        /// Draws the texture to the backbuffer.
        /// </summary>
        /// <param name="SourceRect">The rectangle of the source from which to use as the texture</param>
        /// <param name="DestRect">The rectangle of the destination to draw to</param>
        /// <param name="flipX">true if you want to flip the X image coords</param>
        /// <param name="flipY">true if you want to flip the Y image coords</param>
        public void Draw(Rectangle SourceRect, Rectangle DestRect, Color color, bool flipX, bool flipY, int rotate90)
        {
            Check();

            // Must run before DrawQuad, which reads the corner coordinates it fills in.
            DrawPrepare(SourceRect, flipX, flipY, rotate90);
            // draw the texture
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // start drawing a quad primitive
            Gl.glBegin(Gl.GL_QUADS);

            Gl.glColor4f((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);

            DrawQuad(DestRect);

            // stop drawing the quad
            Gl.glEnd();

        }

        public override void Draw()
        {
            Draw(new Vector2i(0, 0));
        }

        public override void Draw(float locationX, float locationY)
        {
            Draw(new Vector2i((int)locationX, (int)locationY));
        }

        public void Draw(Vector2i location, Color color)
        {
            // The source rect uses the surface size while the pixel ratios use the texture size,
            // so the two must agree for the full image to show.
            Rectangle src = new Rectangle(0, 0, surface.Width, surface.Height);
            Rectangle dst = new Rectangle(location, new System.Drawing.Size(surface.Width, surface.Height));
            Draw(src, dst, color, false, false, 0);
        }

        public override void Draw(Vector2i location)
        {
            Draw(location, Color.White);
        }

        public void DrawPrepare(Rectangle SourceRect)
        {
            DrawPrepare(SourceRect, false, false, 0);
        }

        /// <summary>
        /// Corners go clockwise from top-left: 0 top-left, 1 top-right, 2 bottom-right, 3
        /// bottom-left. The results are stored in shared fields, so one sprite cannot be prepared
        /// for two draws at once.
        /// </summary>
        public void DrawPrepare(Rectangle SourceRect, bool flipX, bool flipY, int rotate90)
        {
            left = mPixelWidth * SourceRect.Left;
            top = mPixelHeight * SourceRect.Top;
            right = mPixelWidth * SourceRect.Right;
            bottom = mPixelHeight * SourceRect.Bottom;
            corners[0].X = left;
            corners[0].Y = top;
            corners[1].X = right;
            corners[1].Y = top;
            corners[2].X = right;
            corners[2].Y = bottom;
            corners[3].X = left;
            corners[3].Y = bottom;

            // Swapping the left and right pairs mirrors the image horizontally.
            if (flipX)
            {
                scratch = corners[0];
                (corners[0]) = corners[1];
                (corners[1]) = scratch;
                scratch = corners[2];
                (corners[2]) = corners[3];
                (corners[3]) = scratch;
            }

            // Swapping the top and bottom pairs mirrors the image vertically.
            if (flipY)
            {
                scratch = corners[0];
                (corners[0]) = corners[3];
                (corners[3]) = scratch;
                scratch = corners[2];
                (corners[2]) = corners[1];
                (corners[1]) = scratch;
            }

            // Each step shifts the texture corners one position along the fixed vertex order,
            // turning the image by a quarter. Negative values turn it the other way, and 0 leaves
            // it alone.
            if (rotate90 > 0)
            {
                for (int i = 0; i < rotate90; ++i)
                {
                    scratch = corners[3];
                    (corners[3]) = corners[2];
                    (corners[2]) = corners[1];
                    (corners[1]) = corners[0];
                    ((corners[0])) = scratch;
                }
            }

            if (rotate90 < 0)
            {
                for (int i = 0; i < -rotate90; ++i)
                {
                    scratch = corners[0];
                    (corners[0]) = corners[1];
                    (corners[1]) = corners[2];
                    (corners[2]) = corners[3];
                    (corners[3]) = scratch;
                }
            }
        }


        /// <summary>
        /// Must be called between glBegin(GL_QUADS) and glEnd, after DrawPrepare. Vertex order
        /// matches the corner order.
        /// </summary>
        public void DrawQuad(Rectangle DestRect)
        {


            int locationZ = 0;
            Gl.glTexCoord2f(corners[0].X, corners[0].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Top, locationZ);

            // the upper right
            Gl.glTexCoord2f(corners[1].X, corners[1].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Top, locationZ);

            // the lower right
            Gl.glTexCoord2f(corners[2].X, corners[2].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Bottom, locationZ);

            // the lower left
            Gl.glTexCoord2f(corners[3].X, corners[3].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Bottom, locationZ);
        }

        /// <summary>
        /// Same quad as the other DrawQuad, but it sets the vertex colour first.
        /// </summary>
        public void DrawQuad(Rectangle DestRect, System.Drawing.Color col)
        {
            int locationZ = 0;

            float A = (float)col.A / 255.0f;
            float R = (float)col.R / 255.0f;
            float G = (float)col.G / 255.0f;
            float B = (float)col.B / 255.0f;

            Gl.glColor4f(R, G, B, A);

            // set the texture and vertex the upper left to the current matrix stack
            Gl.glTexCoord2f(corners[0].X, corners[0].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Top, locationZ);

            // the upper right
            Gl.glTexCoord2f(corners[1].X, corners[1].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Top, locationZ);

            // the lower right
            Gl.glTexCoord2f(corners[2].X, corners[2].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Bottom, locationZ);

            // the lower left
            Gl.glTexCoord2f(corners[3].X, corners[3].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Bottom, locationZ);
        }
    }

}
