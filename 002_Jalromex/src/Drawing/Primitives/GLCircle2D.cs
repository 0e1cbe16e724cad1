/*
 * Builds the vertices of a unit circle for an OpenGL triangle fan: entry 0 is the centre, the next
 * entries lie on the rim, and the last entry repeats the first rim vertex so the fan closes. The
 * vertices stay in unit space; drawing pushes the matrix, translates by Pos and scales by Scale,
 * and pops it again, so the caller's matrix is unchanged. A filled circle or a line-strip outline
 * of the rim can be drawn from the same vertices.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;
using System.Drawing;
using Tao.OpenGl;

namespace Jalromex.Drawing.Primitives
{
    /// <summary>
    /// An OpenGL 2D Circle.
    /// </summary>
    public class GLCircle2D
    {
        #region Fields

        /// <summary>
        /// Length is the side count plus two: one centre entry, the rim entries, and one closing
        /// entry.
        /// </summary>
        private Vertex[] mVertices;
        /// <summary>
        /// Centre and radius applied through the modelview matrix at draw time instead of being
        /// baked into the vertex positions.
        /// </summary>
        private Vector2f Pos;
        private Vector2f Scale;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a default GLCircle2D.
        /// </summary>
        public GLCircle2D()
        {
            // Twelve rim points, spaced 30 degrees apart by the angle formula below.
            int NumSides = 12;

            mVertices = new Vertex[NumSides + 2];

            for (int i = 1; i < NumSides + 1; ++i)
            {
                mVertices[i] = new Vertex(2);

                // Angle for rim point i; for example i = 4 gives 3/12 * 2π = π/2, which places it
                // at (1, 0).
                float Theta = (float)(i - 1) / (float)(NumSides) * (float)Math.PI * 2.0f;

                // Sin gives x and cos gives y, so the first rim point is at (0, 1) and the points
                // advance toward +x.
                mVertices[i].VertexPos = new Vector3f(
                    (float)Math.Sin(Theta),
                    (float)Math.Cos(Theta), 0);

                mVertices[i].Normal = new Vector3f(
                    (float)Math.Sin(Theta),
                    (float)Math.Cos(Theta), 0);

                // Maps each coordinate from the range −1..1 to 0..1; angle 0 gives (0.5, 1).
                mVertices[i].TexCoord[0] =
                    mVertices[i].TexCoord[0] =
                    new Vector2f(
                    ((float)Math.Sin(Theta) + 1.0f) * 0.5f,
                    ((float)Math.Cos(Theta) + 1.0f) * 0.5f);

                mVertices[i].Color = new ColorF(System.Drawing.Color.White);
            }

            mVertices[0] = new Vertex();
            mVertices[0].VertexPos = Vector3f.Zero;
            mVertices[0].Normal = Vector3f.Zero;
            mVertices[0].TexCoord[0] =
                mVertices[0].TexCoord[1] =
                Vector2f.Unit * 0.5f;

            mVertices[0].Color = new ColorF(System.Drawing.Color.White);

            // Repeats the first rim vertex at the end so the last fan triangle meets the first.
            mVertices[NumSides + 1] = mVertices[1];
        }

        /// <summary>
        /// Constructs an OpenGL 2D Circle given the center, #
        /// of sides, Radius, and Color.
        /// </summary>
        /// <param name="Center">The center of the circle.</param>
        /// <param name="NumSides">The number of sides to use.</param>
        /// <param name="Radius">The radius of the circle.</param>
        /// <param name="color">The color of the circle.</param>
        public GLCircle2D(Vector2f Center, int NumSides, float Radius, ColorF color)
        {
            Pos = Center;
            Scale = Vector2f.Unit * Radius;

            mVertices = new Vertex[NumSides + 2];

            for (int i = 1; i < NumSides + 1; ++i)
            {
                mVertices[i] = new Vertex(2);

                // Dividing by NumSides − 1 makes the first and last rim points both land at angle
                // 0; for example NumSides = 5 gives 0°, 90°, 180°, 270° and 360°.
                float Theta = (float)(i - 1) / (float)(NumSides - 1) * (float)Math.PI * 2.0f;

                mVertices[i].VertexPos = new Vector3f(
                    (float)Math.Sin(Theta),
                    (float)Math.Cos(Theta), 0);

                mVertices[i].Normal = new Vector3f(
                    (float)Math.Sin(Theta),
                    (float)Math.Cos(Theta), 0);

                mVertices[i].TexCoord[0] =
                    new Vector2f(
                    ((float)Math.Sin(Theta) + 1.0f) * 0.5f,
                    ((float)Math.Cos(Theta) + 1.0f) * 0.5f);

                // Second texture coordinate: the first scaled by the radius and shifted by the
                // centre; with centre (10, 10) and radius 4, (0.5, 1) becomes (12, 14).
                mVertices[i].TexCoord[1] = new Vector2f(mVertices[i].TexCoord[0].X * Scale.X, mVertices[i].TexCoord[0].Y * Scale.Y) + Center;
                mVertices[i].Color = color;
            }

            mVertices[0] = new Vertex(2);
            mVertices[0].VertexPos = Vector3f.Zero;
            // The centre normal points along +Z, while the rim normals lie in the circle's plane.
            mVertices[0].Normal = Vector3f.UnitZ;
            mVertices[0].TexCoord[0] = Vector2f.Unit * 0.5f;
            mVertices[0].TexCoord[1] =
                new Vector2f(
                    mVertices[0].TexCoord[0].X * Scale.X,
                    mVertices[0].TexCoord[0].Y * Scale.Y) +
                    Center;
            mVertices[0].Color = color;

            mVertices[NumSides + 1] = mVertices[1];
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets or sets the color of this circle.
        /// </summary>
        public ColorF Color
        {
            // Returns the centre vertex's colour, which the setter keeps equal to every other
            // entry.
            get { return mVertices[0].Color; }
            set
            {
                for (int i = 0; i < mVertices.Length; i++)
                {
                    mVertices[i].Color = value;
                }
            }
        }

        /// <summary>
        /// "Paints" this circle with OpenGL.
        /// </summary>
        public void GLDraw()
        {
            // The matrix push lets translate and scale affect only this circle.
            Gl.glPushMatrix();
            Gl.glTranslatef(Pos.X, Pos.Y, 0.0f);
            Gl.glScalef(Scale.X, Scale.Y, 1.0f);

            // The fan starts at entry 0, the centre, so each following pair of entries forms one
            // wedge.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);

            for (int i = 0; i < mVertices.GetLength(0); i++)
                mVertices[i].GLDraw();

            Gl.glEnd();

            Gl.glPopMatrix();
        }

        /// <summary>
        /// "Paints" an outline of this circle with OpenGL.
        /// </summary>
        public void GLDrawOutline()
        {
            Gl.glPushMatrix();
            Gl.glTranslatef(Pos.X, Pos.Y, 0.0f);
            Gl.glScalef(Scale.X, Scale.Y, 1.0f);

            Gl.glBegin(Gl.GL_LINE_STRIP);

            // Starts at 1 to leave out the centre, so only rim points make up the line strip.
            for (int i = 1; i < mVertices.GetLength(0); i++)
                mVertices[i].GLDraw();

            // Ends on the first rim vertex so the outline is closed.
            mVertices[1].GLDraw();

            Gl.glEnd();

            Gl.glPopMatrix();
        }

        #endregion
    }
}
