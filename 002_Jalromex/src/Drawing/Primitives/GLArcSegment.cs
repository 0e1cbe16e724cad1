/*
 * Builds an annular sector of unit outer radius as alternating outer and inner vertices, and draws
 * it in immediate-mode OpenGL under a translate and scale taken from Pos and Scale. The static
 * helper turns a mid angle and spread into the start and end angles the constructor takes. The
 * vertex pairs feed GL_QUAD_STRIP directly for the filled shape. The outline methods pick even
 * indices for the outer arc and odd indices for the inner arc.
 */
using System;

using Tao.OpenGl;

using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
  public class GLArcSegment
  {
    private Vertex[] mVertices;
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

    private Vector2f mPos;
    public Vector2f Pos
    {
      get
      {
        return mPos;
      }
      set
      {
        mPos = value;
      }
    }

    private Vector2f mScale;
    public Vector2f Scale
    {
      get
      {
        return mScale;
      }
      set
      {
        mScale = value;
      }
    }

    /// <summary>
    /// Construct an arc segment drawn around the origin with mid angle of the arc
    /// specified rather than a start and end angle. (And spread).
    /// </summary>
    /// <param name="Center"></param>
    /// <param name="Scale"></param>
    /// <param name="MidAngle"></param>
    /// <param name="SpreadAngle"></param>
    /// <param name="InnerRadiusFraction"></param>
    /// <param name="NumSides"></param>
    /// <param name="color"></param>
    public static GLArcSegment GiveArcDrawnFromMidAngle( Vector2f Center, Vector2f Scale, 
                                                         float MidAngle, float SpreadAngle, 
                                                         float InnerRadiusFraction, int NumSides, 
                                                         ColorF color )
    {
      // Example: MidAngle 0 and SpreadAngle PI/2 give start -PI/4 and end PI/4, an arc centred on
      // +Y.
      float start = MidAngle - SpreadAngle * 0.5f;
      float end = MidAngle + SpreadAngle * 0.5f;

      return new GLArcSegment( Center, Scale, start, end, 
                               InnerRadiusFraction, NumSides, color );
    }

    /// <summary>
    /// Start and end angles are actuall expressed in clockwise mathematics, i.e. x = 0.0f, y = 1.0f
    /// would be 0.0f from this point of view.
    /// </summary>
    /// <param name="Center"></param>
    /// <param name="Scale"></param>
    /// <param name="StartAngle"></param>
    /// <param name="EndAngle"></param>
    /// <param name="InnerRadiusFraction"></param>
    /// <param name="NumSides"></param>
    /// <param name="color"></param>
    public GLArcSegment( Vector2f Center, Vector2f Scale, 
      float StartAngle, float EndAngle, 
      float InnerRadiusFraction, int NumSides, 
      ColorF color )
    {
      mPos   = Center;
      mScale = Scale;
      // NumSides quads need NumSides+1 outer/inner pairs, so NumSides 4 gives 10 vertices.
      mVertices = new Vertex[ ( NumSides + 1) * 2 ];

      int length = mVertices.GetLength( 0 );
      for ( int i = 0; i < length; i++ )
      {
        if ( i % 2 == 0 )
        {
          mVertices[i]   = new Vertex(2);
          // Even index i is outer vertex number i/2. With NumSides 4 the fractions are 0, 0.25,
          // 0.5, 0.75 and 1, so the first and last pairs sit exactly on StartAngle and EndAngle.
          float angle    = Utils.Lerp( StartAngle, EndAngle, ( float )( i / 2 ) / ( float )NumSides );
          // x comes from sin and y from cos, so angle 0 points to +Y and growing angles turn
          // toward +X.
          mVertices[i].VertexPos = new Vector3f( (float)Math.Sin( angle ), (float)Math.Cos( angle ) );
          mVertices[i].Normal = new Vector3f( (float)Math.Sin( angle ), (float)Math.Cos( angle ), 0.0f );
          // Texture coordinates map the unit circle from [-1,1] into [0,1] on each axis, and both
          // texture layers get the same value.
          mVertices[i].TexCoord[0] = mVertices[i].TexCoord[1] = ( new Vector2f( ( (float)Math.Sin( angle )+1.0f)*0.5f, ( (float)Math.Cos( angle )+1.0f)*0.5f ) );
          mVertices[i].Color = color;
        }
        else
        {
          mVertices[i] = new Vertex(2);
          // The inner vertex lies on the same ray as the outer vertex before it, scaled by
          // InnerRadiusFraction. Its normal has XY negated so it faces the centre, and it reuses
          // the outer texture coordinate.
          mVertices[i].VertexPos = mVertices[i - 1].VertexPos * InnerRadiusFraction;
          mVertices[i].Normal = new Vector3f( -mVertices[i - 1].Normal.XY, mVertices[i - 1].Normal.Z );
          mVertices[i].TexCoord[0] = mVertices[i].TexCoord[1] = mVertices[i-1].TexCoord[0];
          mVertices[i].Color = color;
        }
      }
    }

    /// <summary>
    /// Set all vertices to the same color.
    /// </summary>
    public ColorF Color
    {
      get
      {
        // The getter reports vertex 0 only, while the setter overwrites every vertex, so the two
        // agree only after a set.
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

      // The geometry sits at the origin with unit radius, and position and scale are applied here
      // as matrix operations. The push/pop pair restores the caller's matrix afterwards.
      Gl.glTranslatef( Pos.X, Pos.Y, 0.0f );
      Gl.glScalef( Scale.X, Scale.Y, 1.0f );

      Gl.glBegin( Gl.GL_QUAD_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int v = 0; v < length; v++)
        {
          mVertices[v].GLDraw();
        }
      }
      Gl.glEnd();

      Gl.glPopMatrix();
    }

    public void GLDrawOutline()
    {
      Gl.glPushMatrix();

      Gl.glTranslatef( mPos.X, mPos.Y, 0.0f );
      Gl.glScalef( mScale.X, mScale.Y, 1.0f );

      Gl.glBegin( Gl.GL_LINE_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int v = 0; v < length; v += 1)
        {
          if ( v % 2 == 0 )
          {
            // Even indices are the outer arc, and the second strip below draws the odd, inner arc.
            mVertices[ v ].GLDraw();
          }
        }
      }
      Gl.glEnd();

      Gl.glBegin( Gl.GL_LINE_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int v = 0; v < length; v += 1)
        {
          if ( v % 2 == 1 )
          {
            mVertices[ v ].GLDraw();
          }
        }
      }
      Gl.glEnd();

      Gl.glPopMatrix();
    }

    public void GLDrawOutlineIncludingEdges()
    {
      Gl.glPushMatrix();

      Gl.glTranslatef( mPos.X, mPos.Y, 0.0f );
      Gl.glScalef( mScale.X, mScale.Y, 1.0f );

      Gl.glBegin( Gl.GL_LINE_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int v = 0; v < length; v += 1)
        {
          if ( v % 2 == 0 )
          {
            mVertices[ v ].GLDraw();
          }
        }
      }
      Gl.glEnd();

      Gl.glBegin( Gl.GL_LINE_STRIP );
      {
        int length = mVertices.GetLength(0);
        for (int v = 0; v < length; v += 1)
        {
          if ( v % 2 == 1 )
          {
            mVertices[ v ].GLDraw();
          }
        }
      }
      Gl.glEnd();

      Gl.glBegin( Gl.GL_LINES );
      {
        // These two segments join the first outer/inner pair and the last pair, closing the
        // straight ends of the sector.
        mVertices[ 0 ].GLDraw();
        mVertices[ 1 ].GLDraw();
        mVertices[ mVertices.GetLength(0) - 2 ].GLDraw();
        mVertices[ mVertices.GetLength(0) - 1 ].GLDraw();
      }
      Gl.glEnd();

      Gl.glPopMatrix();
    }
  }
}
