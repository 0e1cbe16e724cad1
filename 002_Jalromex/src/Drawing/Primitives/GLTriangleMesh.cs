/*
 * Turns an indexed RawMesh into a flat array of GLTriangle, giving each corner its own white
 * Vertex built from the shared vertex array. It loads the texture named by the mesh's material
 * into a GLSprite. GLDraw binds that texture with nearest-neighbour filtering and sends every
 * triangle in one GL_TRIANGLES batch, so each mesh carries exactly one texture.
 */
using System.Collections.Generic;

using Tao.OpenGl;

using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.Drawing.Primitives
{
  /// <summary>
  /// A mesh drawn using raw gl commands. This is a novel interpretation of this
  /// class - it is intended as an intermediate class for sorting out across multiple
  /// texture layers (i.e. a mesh for now will usually be of one texture - could be a bad idea).
  /// </summary>
  public class GLTriangleMesh
  {
    public GLTriangle[] mFaces = null;
    public GLSprite mSprite = null;

    public GLTriangleMesh(ModelMaterialData materialData, RawMesh rawMesh, Vertex[] mVertices)
    {
      List<GLTriangle> faces = new List<GLTriangle>();
      // Each RawTriangle holds three indices into mVertices, and an index outside that array
      // throws.
      foreach (RawTriangle tri in rawMesh.mTrianglesByIndex)
      {
        GLTriangle newTri = new GLTriangle();

        //construct vertices.
        Vertex tmpVert;

        tmpVert = new Vertex();
        tmpVert.VertexPos  = mVertices[tri.mVerts[0]].VertexPos;
        // TexCoord is an array, so the new vertex shares the source vertex's coordinate array
        // instead of owning a copy.
        tmpVert.TexCoord   = mVertices[tri.mVerts[0]].TexCoord;
        tmpVert.Normal     = mVertices[tri.mVerts[0]].Normal;
        // Colours from the source vertices are not carried over; every corner gets white.
        tmpVert.Color      = new ColorF(System.Drawing.Color.White);
        newTri.mVertices[0] = tmpVert;

        tmpVert = new Vertex();
        tmpVert.VertexPos   = mVertices[tri.mVerts[1]].VertexPos;
        tmpVert.TexCoord    = mVertices[tri.mVerts[1]].TexCoord;
        tmpVert.Normal      = mVertices[tri.mVerts[1]].Normal;
        tmpVert.Color       = new ColorF(System.Drawing.Color.White);
        newTri.mVertices[1] = tmpVert;

        tmpVert = new Vertex();
        tmpVert.VertexPos   = mVertices[tri.mVerts[2]].VertexPos;
        tmpVert.TexCoord    = mVertices[tri.mVerts[2]].TexCoord;
        tmpVert.Normal      = mVertices[tri.mVerts[2]].Normal;
        tmpVert.Color       = new ColorF(System.Drawing.Color.White);
        newTri.mVertices[2] = tmpVert; 

        faces.Add(newTri);      
      }
      mFaces = faces.ToArray();

      // The texture is found by the TextureCRC of the material named by the mesh and fetched from
      // the TextureLoader instance.
      SdlDotNet.Graphics.Surface surface = Filing.TextureLoader.Instance.GetTexture(materialData.Materials[rawMesh.mMaterialName].TextureCRC);
      mSprite = new GLSprite(surface);
    }

    public string mMaterialName;

    public void GLDraw()
    {
      Gl.glBindTexture(Gl.GL_TEXTURE_2D, mSprite.TextureId);
      // The filtering is set again on every draw, right after the bind, so it applies to this
      // texture object.
      Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
      Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);   

      //gl commands
      Gl.glBegin(Gl.GL_TRIANGLES);
      {
        int length = mFaces.Length;
        // Unlike GLTriangle.GLDraw, all faces are emitted inside a single begin/end pair.
        for (int f = 0; f < length; f++)
        {
          Vertex[] verts = mFaces[f].mVertices;
          for (int e = 0; e < verts.Length; e++)
          {
            verts[e].GLDraw();
          }
        }
      }
      Gl.glEnd();
    }
  }

  public class GLTriangle
  {
    public Vertex[] mVertices = new Vertex[ 3 ];

    public GLTriangle()
    {
    }

    /// <summary>
    /// Construct triangle from three point3fs
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    public GLTriangle( Vector3f a, Vector3f b, Vector3f c )
    {
      // Only positions are given here, so normal, colour and texture coordinate keep the defaults
      // of a new Vertex.
      mVertices[ 0 ] = new Vertex()
      {
        VertexPos = a
      };
      mVertices[ 1 ] = new Vertex()
      {
        VertexPos = b
      };
      mVertices[ 2 ] = new Vertex()
      {
        VertexPos = c
      };
    }

    /// <summary>
    /// Construct triangle from three generic Vertex specialisations.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    public GLTriangle( Vertex a, Vertex b, Vertex c )
    {
      // The references are stored, so a later Color set on this triangle also changes the caller's
      // Vertex objects.
      mVertices[ 0 ] = a;
      mVertices[ 1 ] = b;
      mVertices[ 2 ] = c;
    }

    public ColorF Color
    {
      get
      {
        return mVertices[ 0 ].Color;
      }
      set
      {
        for ( int v = 0; v < mVertices.Length; v++ )
        {
          mVertices[ v ].Color = value;
        }
      }
    }

    public void GLDraw()
    {
      Gl.glPushMatrix();

      Gl.glBegin( Gl.GL_TRIANGLES );
      {
        int length = mVertices.GetLength(0);
        for (int e = 0; e < length; e++)
        {
          mVertices[e].GLDraw();
        }
      }
      Gl.glEnd();

      Gl.glPopMatrix();
    }

    public void GLDrawOutline()
    {
      Gl.glPushMatrix();

      Gl.glBegin( Gl.GL_LINE_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int e = 0; e < length; e++)
        {
          mVertices[e].GLDraw();
        }
        // Re-emitting the first vertex closes the outline into a triangle.
        mVertices[ 0 ].GLDraw();
      }
      Gl.glEnd();

      Gl.glPopMatrix();
    }
  }
}
