/*
 * Builds eight OpenGL vertices from the corners of a BoundingBox3D and draws the box as six quads
 * or as a wireframe. The vertex order follows BoundingBox3D.GetVertex. Indices 0 to 3 are the
 * min-Z face and 4 to 7 the max-Z face. Each face goes min X/min Y, max X/min Y, max X/max Y, then
 * min X/max Y. Both draw methods index into this order, so changing it would scramble every face.
 */
using System;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
    public class GLBoundingBox3D
    {
        private Vertex[] mVertices = new Vertex[8];

        public GLBoundingBox3D()
        {
            BoundingBox3D boxCopy = new BoundingBox3D(-1.0f, -1.0f, -1.0f, 1.0f, 1.0f, 1.0f);
            ConstructFromBoundingBox(boxCopy);
        }

        public GLBoundingBox3D(BoundingBox3D BoundingBox)
        {
            ConstructFromBoundingBox(BoundingBox);
        }

        private void ConstructFromBoundingBox(BoundingBox3D Box)
        {
            for (int i = 0; i < 8; i++)
            {
                mVertices[i] = new Vertex();
                mVertices[i].VertexPos = new Vector3f(Box.GetVertex(i));
            }

            // Each normal points from the centre toward its own corner along the diagonal. Each
            // face gets texture coordinates (0,1), (1,1), (1,0), (0,0) around its corners.
            mVertices[0].Normal = new Vector3f(-1.0f, -1.0f, -1.0f);
            mVertices[0].Normal.Normalize();
            mVertices[0].TexCoord[0] = new Vector2f(0.0f, 1.0f);
            mVertices[1].Normal = new Vector3f(1.0f, -1.0f, -1.0f);
            mVertices[1].Normal.Normalize();
            mVertices[1].TexCoord[0] = new Vector2f(1.0f, 1.0f);
            mVertices[2].Normal = new Vector3f(1.0f, 1.0f, -1.0f);
            mVertices[2].Normal.Normalize();
            mVertices[2].TexCoord[0] = new Vector2f(1.0f, 0.0f);
            mVertices[3].Normal = new Vector3f(-1.0f, 1.0f, -1.0f);
            mVertices[3].Normal.Normalize();
            mVertices[3].TexCoord[0] = new Vector2f(0.0f, 0.0f);
            mVertices[4].Normal = new Vector3f(-1.0f, -1.0f, 1.0f);
            mVertices[4].Normal.Normalize();
            mVertices[4].TexCoord[0] = new Vector2f(0.0f, 1.0f);
            mVertices[5].Normal = new Vector3f(1.0f, -1.0f, 1.0f);
            mVertices[5].Normal.Normalize();
            mVertices[5].TexCoord[0] = new Vector2f(1.0f, 1.0f);
            mVertices[6].Normal = new Vector3f(1.0f, 1.0f, 1.0f);
            mVertices[6].Normal.Normalize();
            mVertices[6].TexCoord[0] = new Vector2f(1.0f, 0.0f);
            mVertices[7].Normal = new Vector3f(-1.0f, 1.0f, 1.0f);
            mVertices[7].Normal.Normalize();
            mVertices[7].TexCoord[0] = new Vector2f(0.0f, 0.0f);
            // Must come after the loop above, because the Color setter writes to all eight
            // vertices.
            this.Color = new ColorF(System.Drawing.Color.Black);
        }

        public ColorF Color
        {
            get
            {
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
            // Min-Z face, corners 0 to 3.
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < 4; i++)
            {
                mVertices[i].GLDraw();
            }
            Gl.glEnd();


            Gl.glBegin(Gl.GL_QUADS);
            // Max-Z face, walked in reverse as 7, 6, 5, 4.
            for (int i = 7; i > 3; i--)
            {
                mVertices[i].GLDraw();
            }
            Gl.glEnd();

            Gl.glBegin(Gl.GL_QUADS);

            // Min-X face.
            mVertices[0].GLDraw();
            mVertices[3].GLDraw();
            mVertices[7].GLDraw();
            mVertices[4].GLDraw();

            Gl.glEnd();

            Gl.glBegin(Gl.GL_QUADS);

            // Max-X face.
            mVertices[1].GLDraw();
            mVertices[5].GLDraw();
            mVertices[6].GLDraw();
            mVertices[2].GLDraw();

            Gl.glEnd();

            Gl.glBegin(Gl.GL_QUADS);

            // Min-Y face.
            mVertices[0].GLDraw();
            mVertices[4].GLDraw();
            mVertices[5].GLDraw();
            mVertices[1].GLDraw();

            Gl.glEnd();

            // Bottom face (max Y): corners 3, 2, 6, 7.
            Gl.glBegin(Gl.GL_QUADS);

            mVertices[3].GLDraw();
            mVertices[2].GLDraw();
            mVertices[6].GLDraw();
            mVertices[7].GLDraw();

            Gl.glEnd();
        }

        public void GLDrawOutline()
        {
            // Loop around the min-Z face; corner 0 is drawn again to close it.
            Gl.glBegin(Gl.GL_LINE_STRIP);

            for (int i = 0; i < 4; i++)
            {
                mVertices[i].GLDraw();
            }
            mVertices[0].GLDraw();

            Gl.glEnd();

            Gl.glBegin(Gl.GL_LINE_STRIP);

            // Same closed loop for the max-Z face.
            for (int i = 4; i < 8; i++)
            {
                mVertices[i].GLDraw();
            }
            mVertices[4].GLDraw();

            Gl.glEnd();

            // GL_LINES pairs each min-Z corner i with max-Z corner i + 4, giving the four edges
            // that join the two faces.
            Gl.glBegin(Gl.GL_LINES);

            for (int i = 0; i < 4; i++)
            {
                mVertices[i].GLDraw();
                mVertices[i + 4].GLDraw();
            }

            Gl.glEnd();
        }
    }
}
