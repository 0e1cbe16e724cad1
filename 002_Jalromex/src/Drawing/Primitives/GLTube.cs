/*
 * Builds a tube mesh as rings of vertices around points on a path and draws it with OpenGL
 * immediate mode. SetUpGeometry places one ring of numSlices vertices per path point, turning each
 * ring by the angle between successive path directions, and stores the vertices flat at index
 * stack * numSlices + slice. The Bezier overload first samples a three-point curve and its radii
 * into such a path. The draw methods then join neighbouring rings into triangle strips or trace
 * each ring as a closed line.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;
using Tao.OpenGl;

namespace Jalromex.Drawing.Primitives
{
    /// <summary>
    /// Defines a tube or cylinder consisting of triangle strips, suitable for rendering with OpenGL.
    /// </summary>
    public class GLTube
    {
        private int mNumStacks; // e.g. how long it is
        private int mNumSlices; // e.g. how fat it is
        private Vertex[] mVertices;

        public int NumStacks
        {
            get
            {
                return mNumStacks;
            }
            set
            {
                mNumStacks = value;
            }
        }

        public int NumSlices
        {
            get
            {
                return mNumSlices;
            }
            set
            {
                mNumSlices = value;
            }
        }

        public Vertex[] Vertices
        {
            get
            {
                return mVertices;
            }
            set
            {
                mVertices = value;
            }
        }

        public GLTube()
        {
            // Default shape: a curve from the origin through Forward * 6 to Up * 24, with radius 1
            // throughout, in 24 rings of 12 vertices.
            SetUpGeometry(Vector3f.Zero, Vector3f.Forward * 6.0f, Vector3f.Up * 24f, 1.0f, 1.0f, 1.0f, 24, 12);
        }

        public void SetUpGeometry(Vector3f[] listOfPoints, float[] listOfRadiuses, int numSlices)
        {
            // Figure aspects
            mNumSlices = numSlices;
            // At least two points are needed because the first direction reads listOfPoints[1],
            // and listOfRadiuses must be at least as long as listOfPoints.
            mNumStacks = listOfPoints.Length;

            int ClampedStacks = listOfPoints.Length;

            // Figure out number of vertices
            mVertices = new Vertex[ClampedStacks * numSlices];

            // Generate tangent and bitangent vectors for each bezier test point
            Matrix matrix = Matrix.Identity;

            Vector3f lastDirection = listOfPoints[1] - listOfPoints[0];
            lastDirection.Normalize();

            for (int i = 0; i < ClampedStacks; i++)
            {
                Vector3f vertexPosition = listOfPoints[i];
                float radius = listOfRadiuses[i];

                Vector3f previousDirection = lastDirection;
                // The last point has no successor, so it reuses the incoming segment's direction.
                if (i == ClampedStacks - 1)
                    lastDirection = listOfPoints[i] - listOfPoints[i - 1];
                else
                    lastDirection = listOfPoints[i + 1] - listOfPoints[i];
                lastDirection.Normalize();

                Vector3f axis = Vector3f.CrossProduct(previousDirection, lastDirection);
                if (axis.Length == 0.0f)
                    axis = Vector3f.Right; // no need to rotate if they're the same

                axis.Normalize();

                // Find the rotation matrix for the tangent at the bezier point
                float cosAngle = previousDirection.X * lastDirection.X + previousDirection.Y * lastDirection.Y + previousDirection.Z * lastDirection.Z;
                // Rounding can push the dot product of two unit vectors just past ±1, where
                // Math.Acos returns NaN.
                cosAngle = Math.Max(-1.0f, Math.Min(1.0f, cosAngle));
                // The matrix is created once before the loop, so each ring's rotation builds on
                // all earlier turns; at the first point both directions are equal, so the angle is
                // 0.
                matrix.ConcatRotation(axis, (float)Math.Acos(cosAngle));

                for (int j = 0; j < numSlices; j++)
                {
                    int index = i * numSlices + j;
                    mVertices[index] = new Vertex();

                    // j / numSlices stays below 1, so the angle never reaches 2π and no vertex
                    // repeats; with 12 slices the ring steps by 30 degrees.
                    float longitude = ((float)j / numSlices);
                    float angle = longitude * (float)Math.PI * 2.0f;

                    // A unit circle in the XY plane is rotated, scaled by the radius, then moved
                    // to the path point.
                    Vector3f pos = new Vector3f((float)Math.Sin(angle), (float)Math.Cos(angle), 0.0f);
                    pos = pos.Transform(matrix);
                    pos *= radius;
                    pos += vertexPosition;
                    mVertices[index].VertexPos = pos;
                }
            }

            // Resets every vertex to ColorF(0, 0, 0, 1), discarding colours set before a rebuild.
            Color = new ColorF(0, 0, 0, 1);
        }

        public void SetUpGeometry(Vector3f bezierStartPoint, Vector3f bezierMidPoint, Vector3f bezierEndPoint,
                                  float bezierStartRadius, float bezierMidRadius, float bezierEndRadius,
                                  int numStacks, int numSlices)
        {
            int ClampedStacks = numStacks;

            Vector3f[] bezierPositions = new Vector3f[ClampedStacks];
            float[] bezierRadiuses = new float[ClampedStacks];

            // numStacks must be at least 2, since t divides by numStacks - 1 and the other
            // overload reads a second point.
            for (int i = 0; i < ClampedStacks; i++)
            {
                // t = i / (numStacks - 1) runs from 0 to 1, so the end point and end radius are
                // sampled. With 24 stacks the last t is 23/23.
                float bezierT = ((float)i / (ClampedStacks - 1));
                bezierPositions[i] = Vector3f.BezierLerp(bezierStartPoint, bezierMidPoint, bezierEndPoint, bezierT);
                bezierRadiuses[i] = Utils.BezierLerp(bezierStartRadius, bezierMidRadius, bezierEndRadius, bezierT);
            }

            SetUpGeometry(bezierPositions, bezierRadiuses, numSlices);
        }

        public ColorF Color
        {
            set
            {
                for (int i = 0; i < mVertices.Length; i++)
                {
                    mVertices[i].Color = value;
                }
            }

            get
            {
                // Only vertex 0 is read, so the result can differ from other vertices after
                // SetColor.
                return mVertices[0].Color;
            }
        }

        public void SetColor(int index, ColorF col)
        {
            mVertices[index].Color = col;
        }

        public void GLDraw()
        {
            // Each strip alternates ring i and ring i + 1, then repeats the first pair to close
            // the seam; with 12 slices the first strip visits 0, 12, 1, 13, ..., 11, 23, 0, 12.
            for (int i = 0; i < mNumStacks - 1; i++)
            {
                Tao.OpenGl.Gl.glBegin(Gl.GL_TRIANGLE_STRIP);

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

        public void GLDrawAlternateStrips()
        {
            // Draws only the bands between rings 0-1, 2-3 and so on; with 24 stacks i runs from 0
            // to 20, giving 11 bands, and the band between rings 22 and 23 is not drawn.
            for (int i = 0; i < mNumStacks - 2; i += 2)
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
            for (int i = 0; i < mNumStacks; i++)
            {
                Gl.glBegin(Gl.GL_LINE_STRIP);

                for (int j = 0; j < mNumSlices; j++)
                {
                    int index = i * mNumSlices + j;
                    mVertices[index].GLDraw();
                }

                // Repeating the ring's first vertex closes each loop; rings are not joined along
                // the tube.
                mVertices[i * mNumSlices].GLDraw();

                Gl.glEnd();
            }
        }
    }
}
