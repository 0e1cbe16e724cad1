/*
 * Builds a unit sphere as a grid of vertices laid out in stacks from pole to pole and slices
 * around the axis, then sends it to OpenGL in immediate mode. The constructor fills a flat array
 * row by row, with index = stack * NumSlices + slice, and PointOnShape supplies each position and
 * normal. GLDraw joins each pair of neighbouring stacks into a triangle strip.
 * GLDrawAlternateStrips draws every other band, and GLDrawOutline draws each stack as a closed
 * line. Colour can be set for all vertices at once or for one vertex.
 */
using System;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Drawing;

namespace Jalromex.Drawing.Primitives
{
    public class GLSphere
    {
        Vertex[] mVertices;

        /// <summary>
        /// The draw methods read these counts on every call, but the vertex array is sized once in
        /// the constructor from the initial 21 and 60, so the counts must match the array that
        /// Vertices holds.
        /// </summary>
        public int NumStacks { get { return mNumStacks; } set { mNumStacks = value; } }
        int mNumStacks = 21;

        public int NumSlices { get { return mNumSlices; } set { mNumSlices = value; } }
        int mNumSlices = 60;

        public Vertex[] Vertices { get { return mVertices; } set { mVertices = value; } }

        public GLSphere()
        {
            int numVerts = mNumStacks * mNumSlices;
            mVertices = new Vertex[numVerts];

            for (int i = 0; i < mNumStacks; i++)
            {
                // s runs from -1 at the first stack to 1 at the last; with 21 stacks, i = 10 gives
                // 0.5, then 0 after the shift, then 0 after the doubling.
                float s = (float)i / (float)(mNumStacks - 1);
                s -= 0.5f;
                s *= 2.0f;
                for (int j = 0; j < mNumSlices; j++)
                {
                    int index = i * mNumSlices + j;
                    // t steps around the circle but stops short of 2π: with 60 slices, j = 59
                    // gives 59/60 of a turn, so the draw methods close each ring by repeating
                    // slice 0.
                    float t = (float)j / (float)mNumSlices * (float)System.Math.PI * 2.0f;
                    mVertices[index] = new Vertex();
                    mVertices[index].VertexPos = PointOnShape(t, GetCoalitude(s), 1.0f, 1.0f);
                    // On a unit sphere centred at the origin, each position is also its own unit
                    // normal.
                    mVertices[index].Normal = PointOnShape(t, GetCoalitude(s), 1.0f, 1.0f);
                    mVertices[index].TexCoord[0] = PointOnShape(t, GetCoalitude(s), 1.0f, 1.0f).XY;
                    mVertices[index].Color = new ColorF(System.Drawing.Color.Black);
                }
            }
        }

        /// <summary>
        /// Puts z along the axis: colatitude 0 gives (0, 0, Height), π/2 lies on the equator and π
        /// gives (0, 0, -Height).
        /// </summary>
        protected Maths.Vector3f PointOnShape(float Longitude, float Coalitude, float Radius, float Height)
        {
            return new Maths.Vector3f(
                (float)(System.Math.Sin(Longitude) * System.Math.Sin(Coalitude)) * Radius,
                (float)(System.Math.Cos(Longitude) * System.Math.Sin(Coalitude)) * Radius,
                (float)System.Math.Cos(Coalitude) * Height);
        }

        protected float GetCoalitude(float t)
        {
            // Maps s in [-1, 1] to [0, π]: -1 gives 0 (the top pole), 0 gives π/2 and 1 gives π.
            return (t + 1.0f) * (float)System.Math.PI * 0.5f;
        }

        public ColorF Color
        {
            // Reads only vertex 0, which speaks for every vertex only after the setter has run.
            get { return mVertices[0].Color; }
            set { for (int i = 0; i < mVertices.Length; i++) { mVertices[i].Color = value; } }
        }
        public void SetColor(int index, ColorF col)
        {
            mVertices[index].Color = col;
        }

        // Draws the triangle sequence (for each strip)
        public void GLDraw()
        {
            // Stops one short of the last stack because each strip pairs stack i with stack i + 1,
            // so 21 stacks give 20 strips.
            for (int i = 0; i < mNumStacks - 1; i++)
            {
                Gl.glBegin(Gl.GL_TRIANGLE_STRIP);
                for (int j = 0; j < mNumSlices; j++)
                {
                    int index = i * mNumSlices + j;
                    mVertices[index].GLDraw();
                    mVertices[index + mNumSlices].GLDraw();
                }
                // Repeats slice 0 of both stacks so the strip wraps across the seam.
                mVertices[i * mNumSlices].GLDraw();
                mVertices[(i + 1) * mNumSlices].GLDraw();
                Gl.glEnd();
            }
        }
        public void GLDrawAlternateStrips()
        {
            // Steps by two, drawing bands 0-1, 2-3 and so on; with 21 stacks, i runs from 0 to 18,
            // giving 10 bands.
            for (int i = 0; i < mNumStacks - 2; i+=2)
            {
                Gl.glBegin(Gl.GL_TRIANGLE_STRIP);
                for (int j = 0; j < mNumSlices; j++)
                {
                    int index = i * mNumSlices + j;
                    mVertices[index].GLDraw();
                    mVertices[index + mNumSlices].GLDraw();
                }
                mVertices[i * mNumSlices].GLDraw();
                mVertices[(i + 1) * mNumSlices].GLDraw();
                Gl.glEnd();
            }
        }
        public void GLDrawOutline()
        {
            // Covers every stack, including the two pole rings, where sin(colatitude) is 0 and
            // every vertex falls on the axis.
            for (int i = 0; i < mNumStacks; i++)
            {
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int j = 0; j < mNumSlices; j++)
                {
                    int index = i * mNumSlices + j;
                    mVertices[index].GLDraw();
                }
                mVertices[i * mNumSlices].GLDraw();
                Gl.glEnd();
            }
        }
    }
}
