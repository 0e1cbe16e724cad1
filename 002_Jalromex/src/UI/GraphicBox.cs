/*
 * Draws a bordered box by cutting one texture into a three-by-three grid of corners, edges and
 * centre. The edge and centre pieces stretch to any size. The grid is worked out from the texture
 * width alone, so the source cells take the texture as square. Draw places the border outside a
 * given centre rectangle. DrawInside first shrinks an outer rectangle by the border, so the
 * finished box fills that rectangle. DrawTab draws only the top and middle rows, leaving the
 * bottom open.
 */
using System.Drawing;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Filing;
using Jalromex.Drawing;
using Tao.OpenGl;
using Jalromex.Debugging;

namespace Jalromex.UI
{
	public class GraphicBox
	{
		public int Border { get { return mBorderSize; } }

		#region Drawing
		GLSprite mDrawingSprite = null;

		/// <summary>
		/// Source cells in texture pixels: for a 64-pixel texture with border 8, the inner size is
		/// 48, so Top is (8, 0, 48, 8) and BottomRight is (56, 56, 8, 8).
		/// </summary>
		Rectangle TopLeft { get { return new Rectangle( 0, 0, mBorderSize, mBorderSize ); } }
		Rectangle Top { get { return new Rectangle( mBorderSize, 0, mInnerSize, mBorderSize ); } }
		Rectangle TopRight { get { return new Rectangle( mBorderSize+mInnerSize, 0, mBorderSize, mBorderSize ); } }

		Rectangle Left { get { return new Rectangle( 0, mBorderSize, mBorderSize, mInnerSize ); } }
		Rectangle Centre { get { return new Rectangle( mBorderSize, mBorderSize, mInnerSize, mInnerSize ); } }
		Rectangle Right { get { return new Rectangle( mBorderSize+mInnerSize, mBorderSize, mBorderSize, mInnerSize ); } }

		Rectangle BottomLeft { get { return new Rectangle( 0, mBorderSize+mInnerSize, mBorderSize, mBorderSize ); } }
		Rectangle Bottom { get { return new Rectangle( mBorderSize, mBorderSize+mInnerSize, mInnerSize, mBorderSize ); } }
		Rectangle BottomRight { get { return new Rectangle( mBorderSize+mInnerSize, mBorderSize+mInnerSize, mBorderSize, mBorderSize ); } }
		#endregion

		#region Fields
		int mBorderSize = 0;
		int mInnerSize = 0;
		int mTextureSize = 0;
		#endregion

		#region Ctors
		public GraphicBox( string textureFilename, int borderSize )
		{
			mDrawingSprite = new GLSprite(new SdlDotNet.Graphics.Surface(textureFilename));
			mBorderSize = borderSize;
			// The width is scaled by WidthRatio before the border is subtracted twice to give the
			// inner size.
			mTextureSize = (int)(mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio );
			mInnerSize = mTextureSize - ( 2 * mBorderSize );
		}
		public GraphicBox( SdlDotNet.Graphics.Surface s, int borderSize )
		{
			mDrawingSprite = new GLSprite(s);
			mBorderSize = borderSize;
			mTextureSize = (int)( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio );
			mInnerSize = mTextureSize - ( 2 * mBorderSize );
		}
		#endregion

		public void DrawInside( Rectangle Rect, ColorF color )
		{
			// Rect is a struct copy, so the caller's rectangle is unchanged; (0, 0, 100, 40) with
			// border 8 becomes (8, 8, 84, 24), and the drawn border grows it back to the original.
			Rect.X += Border;
			Rect.Y += Border;
			Rect.Width -= 2 * Border;
			Rect.Height -= 2 * Border;

			Draw( Rect, color );
		}
		public void Draw( Rectangle centreRect, ColorF color )
		{
			// Turns on texturing and standard alpha blending and tints every piece with color;
			// these states remain enabled after return.
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId);
			Gl.glColor4f(color.R, color.G, color.B, color.A);

			// All nine pieces go into one GL_QUADS batch, each as a DrawPrepare with its source
			// cell followed by a DrawQuad with its screen rectangle.
			Gl.glBegin( Gl.GL_QUADS );

			#region Draw Border
			Rectangle r = new Rectangle();
			// xr holds the centre's left edge and xl its right edge; corner and side pieces sit
			// one border width outside them.
			int xr = centreRect.Left;
			int xl = centreRect.Right;

			// Draw Top

			r.Y = centreRect.Y - mBorderSize;
			r.Height = mBorderSize;
			mDrawingSprite.DrawPrepare( TopLeft );
			r.X = xr - mBorderSize;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );

			mDrawingSprite.DrawPrepare( Top );
			r.X = xr;
			r.Width = centreRect.Width;
			mDrawingSprite.DrawQuad( r );

			mDrawingSprite.DrawPrepare( TopRight );
			r.X = xl;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );

			// Draw Centre

			r.Y = centreRect.Y;
			r.Height = centreRect.Height;
			mDrawingSprite.DrawPrepare( Left );
			r.X = xr - mBorderSize;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );

			mDrawingSprite.DrawPrepare( Centre );
			r.X = xr;
			r.Width = centreRect.Width;
			// The centre piece is drawn straight into centreRect.
			mDrawingSprite.DrawQuad( centreRect );


			mDrawingSprite.DrawPrepare( Right );

			r.X = xl;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );

			// Draw Bottom
			r.Y = centreRect.Bottom;
			r.Height = mBorderSize;

			mDrawingSprite.DrawPrepare( BottomLeft );
			r.X = xr - mBorderSize;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );

			mDrawingSprite.DrawPrepare( Bottom );
			r.X = xr;
			r.Width = centreRect.Width;
			mDrawingSprite.DrawQuad( r );

			mDrawingSprite.DrawPrepare( BottomRight );
			r.X = xl;
			r.Width = mBorderSize;
			mDrawingSprite.DrawQuad( r );
			#endregion

			Gl.glEnd();
		}

		#region Tab drawing
		public void DrawTabInside( Rectangle Rect, ColorF color )
		{
			Rect.X += Border;
			Rect.Y += Border;
			Rect.Width -= 2 * Border;
			Rect.Height -= 2 * Border;

			DrawTab( Rect, color );
		}
		/// <summary>
		/// Works like Draw but leaves out the bottom row, so the box is open at the bottom.
		/// </summary>
		public void DrawTab( Rectangle centreRect, ColorF color )
		{
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId);
			Gl.glColor4f(color.R, color.G, color.B, color.A);

			Gl.glBegin( Gl.GL_QUADS );

			#region Draw Border
			
			// Draw Top
			mDrawingSprite.DrawPrepare( TopLeft );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y - mBorderSize,
				mBorderSize, mBorderSize ) );

			mDrawingSprite.DrawPrepare( Top );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left, centreRect.Y - mBorderSize,
				centreRect.Width, mBorderSize ) );

			mDrawingSprite.DrawPrepare( TopRight );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y - mBorderSize,
				mBorderSize, mBorderSize ) );

			// Draw Centre
			mDrawingSprite.DrawPrepare( Left );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y,
				mBorderSize, centreRect.Height ) );

			mDrawingSprite.DrawPrepare( Centre );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left, centreRect.Y,
				centreRect.Width, centreRect.Height ) );

			mDrawingSprite.DrawPrepare( Right );
			mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y,
				mBorderSize, centreRect.Height ) );
			#endregion

			Gl.glEnd();
		}
		#endregion
	}
}
