/*
 * Builds a band of a unit sphere between two coalitude fractions as a stacks-by-slices grid of
 * vertices stored stack by stack. It draws the band either as triangle strips between neighbouring
 * stacks or as one closed line loop per stack. Each position also serves as the vertex normal, and
 * its XY serves as the texture coordinate.
 */
using System;

using Tao.OpenGl;

using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
  /// <summary>
  /// Sphere drawn using GL_TRIANGLE_STRIP.
  /// </summary>
  public class GLSphereStrip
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
    private int mNumStacks = 20;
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
    private int mNumSlices = 60;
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

    public GLSphereStrip()
    {
      // Defaults: 60 slices by 20 stacks covering coalitude fractions 0.45 to 0.55, a thin black
      // band around the equator.
      SetUpGeometry( mNumSlices, mNumStacks, 0.45f, 0.55f, new ColorF( 0.0f, 0.0f, 0.0f, 1.0f) );
    }

    public GLSphereStrip( int NumSlices, int NumStacks, float StartCalitudeFraction, float EndCoalitudeFraction, ColorF col )
    {
      mNumSlices     = NumSlices;
      mNumStacks     = NumStacks;
      SetUpGeometry( mNumSlices, mNumStacks, StartCalitudeFraction, EndCoalitudeFraction, col );  
    }

    public void SetUpGeometry( int NumSlices, int NumStacks, float StartCalitudeFraction, float EndCoalitudeFraction, ColorF col )
    {
      // The grid size comes from the mNumStacks and mNumSlices fields, so they must be set first,
      // as the second constructor does. With 20 stacks and 60 slices this is 1200 vertices, at
      // index stackN*slices+sliceN.
      int NumVertices = mNumStacks * mNumSlices;

      mVertices = new Vertex[ NumVertices ];

      //for each stack...
      for ( int stackN = 0; stackN < mNumStacks; stackN++ )
      {
        //fraction through stacks.
        float f = ( float )stackN / ( float )( mNumStacks - 1 );

        //coalitude
        float coalitude = Utils.Lerp( StartCalitudeFraction, EndCoalitudeFraction, f );
        // These two steps map the fraction from [0,1] to [-1,1], and GetCoalitude maps that back
        // to [0,PI], so the net effect is fraction times PI. Example: 0.45 becomes -0.1, which
        // becomes 0.45*PI.
        coalitude -= 0.5f;
        coalitude *= 2.0f;

        //now for the slices.
        for ( int sliceN = 0; sliceN < mNumSlices; sliceN++ )
        {
          //restore index.
          int index = stackN * mNumSlices + sliceN;

          //longitude
          float longitude = ( float )sliceN / ( float )mNumSlices * Utils.PI * 2.0f; 

          mVertices[index] = new Vertex();
          mVertices[index].VertexPos = PointOnShape(longitude, GetCoalitude(coalitude), 1.0f, 1.0f);
          // On a unit sphere the position is already the outward unit normal.
          mVertices[index].Normal = PointOnShape(longitude, GetCoalitude(coalitude), 1.0f, 1.0f);
          mVertices[index].TexCoord[0] = (PointOnShape(longitude, GetCoalitude(coalitude), 1.0f, 1.0f)).XY;
          mVertices[index].Color = col;
        }
      }
    }

    protected Vector3f PointOnShape( float Longitude, float Coalitude, float Radius, float Height )
    {
      // As in GLArcSegment, longitude 0 faces +Y and x comes from sin; Height scales only z.
      return new Vector3f( (float)Math.Sin( Longitude ) * (float)Math.Sin( Coalitude ) * Radius, 
                           (float)Math.Cos( Longitude ) * (float)Math.Sin( Coalitude ) * Radius, 
                           (float)Math.Cos( Coalitude ) * Height );
    }

    /// <summary>
    /// Gets the Coalitude for a coordinate with a Z coordinate ranging from
    /// -1.0 (bottom of the sphere) to 1.0 (top of the sphere), query. Translates
    /// it to 0, PI
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static float GetCoalitude( float t )
    {
      return ( t + 1.0f ) * Utils.PI * 0.5f;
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

    public void SetColor( int index, ColorF col )
    {
      mVertices[ index ].Color = col;
    }

    public void GLDraw()
    {
      for ( int s = 0; s < mNumStacks - 1; s++ )
      {
        Gl.glBegin( Gl.GL_TRIANGLE_STRIP );

        //a single slice.
        for ( int v = 0; v < mNumSlices; v++ )
        {
          // Each strip alternates a vertex on stack s with the vertex at the same slice on stack
          // s+1.
          int index = s * mNumSlices + v;

          mVertices[ index ].GLDraw();
          mVertices[ index + mNumSlices ].GLDraw();
        }

        //back to start.
        mVertices[ s * mNumSlices ].GLDraw();
        // Re-emitting the first vertex of both stacks closes the seam between the last slice and
        // the first.
        mVertices[ (s + 1) * mNumSlices ].GLDraw();

        Gl.glEnd();
      }
    }

    public void GLDrawOutline()
    {
      // Every stack is drawn, including the last, as a latitude ring that is closed by re-emitting
      // its first vertex.
      for ( int s = 0; s < mNumStacks; s++ )
      {
        Gl.glBegin( Gl.GL_LINE_STRIP );

        //a single slice.
        for ( int v = 0; v < mNumSlices; v++ )
        {
          int index = s * mNumSlices + v;

          mVertices[ index ].GLDraw();
        }

        mVertices[ s * mNumSlices ].GLDraw();
        Gl.glEnd();
      }
    }
  }
}
