/*
 * Holds the attributes of one vertex and submits them in OpenGL immediate mode. Texture
 * coordinates, normal and colour are sent first and the position last, because glVertex3f emits
 * the vertex with whatever attribute state is current at that moment.
 */
using Jalromex.Core;
using Jalromex.Maths;
using Tao.OpenGl;

namespace Jalromex.Drawing
{
  public class Vertex
  {
    Vector3f mVertexPos = new Vector3f();
    public Vector3f VertexPos
    {
      get {return mVertexPos;}
      set {mVertexPos = value;}
    }

    Vector3f mNormal = new Vector3f();
    public Vector3f Normal
    {
      get {return mNormal;}
      set {mNormal = value;}
    }

    ColorF mColor = new ColorF();
    public ColorF Color
    {
      get {return mColor;}
      set {mColor = value;}
    }

    private int mNumTextureLayers;
    public int NumTextureLayers
    {
      get
      {
        return mNumTextureLayers;
      }
      set
      {
        mNumTextureLayers = value;
      }
    }

    /// <summary>
    /// The array length is fixed from the layer count at construction. Changing NumTextureLayers
    /// later does not resize it, even though GLDraw indexes it by NumTextureLayers.
    /// </summary>
    private Vector2f[] mTexCoord;
    public Vector2f[] TexCoord
    {
      get
      {
        return mTexCoord;
      }
      set
      {
        mTexCoord = value;
      }
    }

    public Vertex()
    {       
      mNumTextureLayers = 1;
      mTexCoord         = new Vector2f[mNumTextureLayers];
    }

    public Vertex( int numTextureLayers )
    {       
      mNumTextureLayers = numTextureLayers;
      mTexCoord         = new Vector2f[mNumTextureLayers];
    }

    public void GLDraw()
    {
      //cycle the texture coords.
      if ( mNumTextureLayers > 1 )
      {
        // With more than one layer, each layer goes to texture unit GL_TEXTURE0_ARB + i through
        // glMultiTexCoord2f. A single layer uses plain glTexCoord2f from entry 0.
        for ( int i = 0; i < mNumTextureLayers; i++ )
        {
          GLDrawTextureCoord( i );
        }
      }
      else
      {
        GLDrawTextureCoord();
      }  

      GLDrawNormal();   
      GLDrawColor();         
      GLDrawVertex();
    }

    public void GLDrawVertex()
    {
      Gl.glVertex3f( mVertexPos.X, mVertexPos.Y, mVertexPos.Z );
    }

    public void GLDrawNormal()
    {
      Gl.glNormal3f( mNormal.X, mNormal.Y, mNormal.Z );
    }

    public void GLDrawColor()
    {
      Gl.glColor4f( mColor.R, mColor.G, mColor.B, mColor.A );
    }

    public void GLDrawTextureCoord()
    {
      Gl.glTexCoord2f( mTexCoord[ 0 ].X, mTexCoord[ 0 ].Y );
    }

    /// <summary>
    /// Specify texture coordinates with a layer number.
    /// </summary>
    /// <param name="layerNumber"></param>
    public void GLDrawTextureCoord( int layerNumber )
    {
      Gl.glMultiTexCoord2f( Gl.GL_TEXTURE0_ARB + layerNumber, 
                            mTexCoord[ layerNumber ].X, mTexCoord[ layerNumber ].Y );
    }


  }

}
