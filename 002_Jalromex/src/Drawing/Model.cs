/*
 * Loads a Wavefront-style OBJ text file and draws it with immediate-mode OpenGL. The file's
 * vertices, normals and texture coordinates go into shared arrays, and each usemtl material gets
 * its own submesh. LoadObj reads the material data first and parses the lines in order. It then
 * rotates the vertices once and compiles DrawGL into a display list. Draw replays that list under
 * a per-call translation and Z rotation. Submeshes hold only index faces and a textured sprite, so
 * every submesh indexes into the model's arrays. A video-resize event rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Jalromex.Maths;
using Jalromex.Core;
using Tao.OpenGl;
using SdlDotNet.Graphics;
using Jalromex.Filing;

namespace Jalromex.Drawing
{
	/// <summary>
	/// Zero-based indices into the model's vertex, normal and texture-coordinate arrays for one
	/// triangle; the parser and DrawSubmeshGL use slots 0 to 2 only.
	/// </summary>
	public class Face
	{
		public int[] mVerts = new int[ 4 ];
		public int[] mNorms = new int[ 4 ];
		public int[] mUVs	= new int[ 4 ];
	}

	public class Submesh
	{
		public string mMaterialName;

		public Face[] mFaces = null;
		public GLSprite mSprite = null;

		/// <summary>
		/// Snapshots the face list with ToArray, which is why LoadObj can Clear the same list right
		/// afterwards, then looks up the texture for mMaterialName, which must already be set.
		/// </summary>
		internal void Finalise( ModelMaterialData materialData, List<Face> faces )
		{
			mFaces = faces.ToArray();

			Surface s =  TextureLoader.Instance.GetTexture( materialData.Materials[mMaterialName].TextureCRC );
			mSprite = new GLSprite( s );
		}
	}

	public class Model
	{
		#region Members

		private Vector3f[] mVertices = null;
		private Vector3f[] mNormals = null;
		private PointF[] mTextureCoords = null;

		/// <summary>
		/// When false, Draw calls DrawGL every frame instead of replaying the compiled list.
		/// </summary>
		bool mUsingDisplayLists = true;
		/// <summary>
		/// -1 means no list has been generated yet; BuildDisplayList and Draw both test for it.
		/// </summary>
		private int mList = -1;

		private bool mInitialised = false;

		private ModelMaterialData mMaterialData = new ModelMaterialData();

		private Submesh[] mSubmeshes = null;

		#endregion

		#region Constructors

		public Model()
		{
		}
		#endregion

		#region Methods

		public bool LoadObj( string file )
		{
			string path = ExtractPathFromFilename( file );

			// A missing file returns false and leaves the model untouched, so Draw stays a no-op.
			if ( System.IO.File.Exists( file ) )
			{
				mMaterialData.Load( path, file );

				List<Vector3f> vertices = new List<Vector3f>();
				List<Vector3f> normals = new List<Vector3f>();
				List<PointF> textureCoords = new List<PointF>();

				List<Face> faces = new List<Face>();

				Submesh sm = null;
				List<Submesh> sms = new List<Submesh>();

				string[] sBuf = System.IO.File.ReadAllLines( file );

				foreach ( string s in sBuf )
				{
					// Any line containing '#' is skipped whole, not just the text after it.
					if ( s.Contains( "#" ) )
					{
						// comment
						continue;
					}
					char[] delim = { ' ' };

					string[] splits = s.Split( delim, StringSplitOptions.RemoveEmptyEntries );

					if ( splits.Length == 0 ) continue;

					// new submesh? finalise
					if ( splits[0] == "usemtl" )
					{
						if ( sm != null )
						{
							sm.Finalise( mMaterialData, faces );
						}

						// create a new submesh
						sm = new Submesh();
						sm.mMaterialName = splits[1];
						sms.Add( sm );
						// Faces read before the first usemtl line are dropped here, since no
						// submesh owns them.
						faces.Clear();
						continue;
					}

					float[] vals = new float[3];
					int i = 0;

					// parse numbers
					if ( splits[0] == "v" )
					{
						for ( i = 1; i < 4; i++ )
						{
							float.TryParse( splits[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i - 1] );
						}

						// Negating Z mirrors the model along that axis; components that fail to
						// parse stay 0 because vals is fresh for each line.
						vertices.Add( new Vector3f( vals[0], vals[1], -vals[2] ) );
						continue;
					}

					if ( splits[0] == "vn" )
					{
						for ( i = 1; i < 4; i++ )
						{
							float.TryParse( splits[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i - 1] );
						}
						normals.Add( new Vector3f( vals[0], vals[1], -vals[2] ) );
						continue;
					}

					if ( splits[0] == "vt" )
					{
						// The third value is optional; texture coordinates usually have two.
						for ( i = 1; i < 4 && i < splits.Length; i++ )
						{
							float.TryParse( splits[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vals[i - 1] );
						}
						textureCoords.Add( new PointF( vals[0], vals[1] ) );
						continue;
					}

					// Only face lines with exactly three corners are kept; quads and larger
					// polygons are ignored.
					if ( splits[0] == "f" && splits.Length == 4 )
					{
						// Triangle face, 3 points, each point in 'v/v/v' format
						Face f = new Face();
						for ( i = 1; i < splits.Length; i++ )
						{
							string triplet = splits[i];

							char[] fbuf = { '/' };
							string[] tripleSplit = triplet.Split( fbuf );

							// A corner without two slashes is skipped, leaving that slot at index
							// 0.
							if ( tripleSplit.Length < 3 )
								continue;

							// OBJ indices are 1-based, so each parsed one is decremented: '5/2/7'
							// gives vertex 4, UV 1, normal 6. An empty field, as in '5//7', fails
							// TryParse and leaves 0.
							if ( int.TryParse( tripleSplit[0], out f.mVerts[i - 1] ) )
								f.mVerts[i - 1]-- ;
							if ( int.TryParse( tripleSplit[1], out f.mUVs[i - 1] ) )
								f.mUVs[i - 1]-- ;
							if ( int.TryParse( tripleSplit[2], out f.mNorms[i - 1] ) )
								f.mNorms[i - 1]-- ;
						}
						faces.Add( f );
					}
				}
				// The last submesh has no following usemtl line, so it is finalised here.
				if ( sm != null )
				{
					sm.Finalise( mMaterialData, faces );
				}

				// All done
				mVertices = vertices.ToArray();
				mNormals = normals.ToArray();
				mTextureCoords = textureCoords.ToArray();
				mSubmeshes = sms.ToArray();

				// Must run after mVertices is filled; only positions are rotated, normals keep
				// their parsed values.
				TransformVertexCoordinatesFromSketchup();

				Program.OnVideoResize += new Program.OnVideoResizeEvent( OnVideoResize );

				mInitialised = true;
				// mInitialised is set before compiling so that Draw accepts the model.
				BuildDisplayList();

				return true;
			}
			return false;
		}

		private void TransformVertexCoordinatesFromSketchup()
		{
			Vector4f.UnitTests();

			for ( int i = 0; i < mVertices.Length; i++ )
			{
				// matrix operations:
				// y-up to z-up...
				float pi = (float)( Math.PI / 2 );

				Matrix yzflip = new Matrix();
				yzflip.Rotate( Vector3f.UnitX, -pi );

				Matrix frontToBack = new Matrix();
				frontToBack.Rotate( Vector3f.UnitZ, pi );

				// Combines a negative quarter turn about X with a quarter turn about Z into one
				// matrix applied to each vertex.
				Matrix result = frontToBack * yzflip;

				mVertices[i] = mVertices[i].Transform( result );
			}
		}

		private static string ExtractPathFromFilename( string file )
		{
			// extract containing folder
			char[] delims = { '/', '\\' };
			// A name with no slash or backslash is taken to be in the current folder.
			int index = file.LastIndexOfAny( delims );
			// 'models/crate.obj' gives 'models/', and a bare 'crate.obj' gives './'.
			string path = index < 0 ? "." : file.Substring( 0, index );
			path += '/';
			return path;
		}

		public void OnVideoResize()
		{
			if ( mUsingDisplayLists )
			{
				BuildDisplayList();
			}
		}

		public void BuildDisplayList()
		{
			if ( mList != -1 )	// can rebuild display lists
				Gl.glDeleteLists( mList, 1 );

			// Needs a current GL context; between glNewList and glEndList, DrawGL's calls are
			// recorded into the list rather than drawn.
			mList = Gl.glGenLists( 1 );

			Gl.glNewList( mList, Gl.GL_COMPILE );

			DrawGL();

			Gl.glEndList();
		}

		private void ReleaseVBOs()
		{
		}

		public void Draw( float rotation, Vector3f position )
		{
			if ( mInitialised )
			{
				Gl.glPushMatrix();

				Gl.glTranslatef( position.X, position.Y, position.Z );
				// rotation is in radians and is converted to degrees about Z, so Math.PI / 2 turns
				// 90 degrees.
				Gl.glRotatef( rotation / (float)Math.PI * 180, 0, 0, 1 );

				if ( mUsingDisplayLists )
				{
					// use display lists
					if ( mList == -1 )
					{
						// first time we've drawn since last re-load
						BuildDisplayList();
					}
					Gl.glCallList( mList );
				}
				else
				{
					DrawGL();
				}
				// Popping restores the caller's matrix so translations and rotations don't pile up
				// across models.
				Gl.glPopMatrix();
			}
		}

		private void DrawGL()
		{
			for ( int i = 0; i < mSubmeshes.Length; i++ )
			{
				DrawSubmeshGL( mSubmeshes[i] );
			}
		}

		private void DrawSubmeshGL( Submesh submesh )
		{
			// The filter parameters apply to whichever texture is bound, here the submesh's sprite
			// texture.
			Gl.glBindTexture( Gl.GL_TEXTURE_2D, submesh.mSprite.TextureId );

			// force off bilinear filtering (causes model seaming)
			Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST );
			Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST );

			Gl.glBegin( Gl.GL_TRIANGLES );

			// tri wise
			int faceNum = submesh.mFaces.Length;
			for ( int face = 0; face < faceNum; face++ )
			{
				Face f = submesh.mFaces[face];

				for ( int vert = 0; vert < 3; vert++ )
				{
					// white vertex color
					Gl.glColor4f( 1, 1, 1, 1 );

					// texture
					float u = mTextureCoords[f.mUVs[vert]].X;
					float v = mTextureCoords[f.mUVs[vert]].Y;
					// V is flipped to 1 - v, so an OBJ v of 0.25 samples at 0.75.
					Gl.glTexCoord2f( u, 1 - v );

					// normal
					float nx = mNormals[f.mNorms[vert]].X;
					float ny = mNormals[f.mNorms[vert]].Y;
					float nz = mNormals[f.mNorms[vert]].Z;
					// Colour, texture coordinate and normal must be set before glVertex3f, which
					// emits the vertex with the current attributes.
					Gl.glNormal3f( nx, ny, nz );

					// vertex
					float x = mVertices[f.mVerts[vert]].X;
					float y = mVertices[f.mVerts[vert]].Y;
					float z = mVertices[f.mVerts[vert]].Z;
					Gl.glVertex3f( x, y, z );
				}
			}
			Gl.glEnd();
		}


		#endregion

		#region SubClasses
		#region vertexStuff
		private static Vector3f[] verts = new Vector3f[4];
		private static PointF[] texcoords = new PointF[4];
		private static ColorF[] colors = new ColorF[] { 
			new ColorF(1, 1, 1, 1), 
			new ColorF(1, 1, 1, 1), 
			new ColorF(1, 1, 1, 1), 
			new ColorF(1, 1, 1, 1) };
		#endregion
		#endregion
	}
}
