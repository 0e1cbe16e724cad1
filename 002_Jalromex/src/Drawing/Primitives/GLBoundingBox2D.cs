/*
 * Turns a 2D bounding box into four OpenGL vertices and draws them as a filled quad or a closed
 * outline. Positions come from the box corners, while normals, texture coordinates and a default
 * black colour are fixed at construction.
 */
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
    public class GLBoundingBox2D
    {
        private Vertex[] mVertices = new Vertex[4];

        public GLBoundingBox2D()
        {
            BoundingBox2D boxCopy = new BoundingBox2D(-1.0f, -1.0f, 1.0f, 1.0f);
            ConstructFromBoundingBox(boxCopy);
        }

        public GLBoundingBox2D(BoundingBox2D BoundingBox)
        {
            ConstructFromBoundingBox(BoundingBox);
        }

        private void ConstructFromBoundingBox(BoundingBox2D Box)
        {
            for (int i = 0; i < 4; i++)
            {
                mVertices[i] = new Vertex();
                mVertices[i].VertexPos = new Vector3f(Box.GetVertex(i));
                // Overwritten below by fixed unit-square texture coordinates.
                mVertices[i].TexCoord[0] = Box.GetVertex(i);
            }

            this.Color = new ColorF(System.Drawing.Color.Black);

            // Normals point diagonally outward in the XY plane. Texture coordinates run from
            // corner 0 at (0,0) to corner 3 at (0,1) around the square.
            mVertices[0].Normal = new Vector3f(-1.0f, -1.0f, 0.0f);
            mVertices[0].TexCoord[0] = new Vector2f(0.0f, 0.0f);
            mVertices[1].Normal = new Vector3f(1.0f, -1.0f, 0.0f);
            mVertices[1].TexCoord[0] = new Vector2f(1.0f, 0.0f);
            mVertices[2].Normal = new Vector3f(1.0f, 1.0f, 0.0f);
            mVertices[2].TexCoord[0] = new Vector2f(1.0f, 1.0f);
            mVertices[3].Normal = new Vector3f(-1.0f, 1.0f, 0.0f);
            mVertices[3].TexCoord[0] = new Vector2f(0.0f, 1.0f);
        }

        public ColorF Color
        {
            get
            {
                // Reads the first vertex only; the setter keeps all four the same.
                return mVertices[0].Color;
            }
            set
            {
                for (int i = 0; i < mVertices.Length; i++)
                {
                    mVertices[i].Color = value;
                }
            }
        }

        public void GLDraw()
        {
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < 4; i++)
            {
                mVertices[i].GLDraw();
            }
            Gl.glEnd();
        }

        public void GLDrawOutline()
        {
            Gl.glBegin(Gl.GL_LINE_STRIP);

            for (int i = 0; i < 4; i++)
            {
                mVertices[i].GLDraw();
            }
            // Repeats the first corner so the line strip closes the loop.
            mVertices[0].GLDraw();

            Gl.glEnd();
        }
    }
}
