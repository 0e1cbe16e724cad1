/*
 * Draws debug lines with OpenGL, either at once in immediate mode or batched. DrawLine and
 * DrawRect append coloured vertices to fixed static arrays that every caller shares. Render sends
 * the whole batch as vertex and colour arrays and empties it. Batched lines reach the screen only
 * when Render runs, either when the caller invokes it or when DrawLine finds the buffer full.
 */
using Tao.OpenGl;
using System.Drawing;
using Jalromex.Maths;

namespace Jalromex.Debugging
{
	public class VectorRenderer
	{
		/// <summary>
		/// Four tightly packed floats per vertex, matching the glColorPointer call in Render (4
		/// components, GL_FLOAT, stride 0).
		/// </summary>
		private struct colour
		{
			public float r;
			public float g;
			public float b;
			public float a;
		};

		/// <summary>
		/// Each line adds two vertices to a count that starts at 0, so the count stays even and
		/// reaches 512 exactly; that is why DrawLine's equality check is enough.
		/// </summary>
		private static readonly int mMaxVerts = 512;
		private static Vector2f[] mVerts = new Vector2f[mMaxVerts];
		private static colour[] mColours = new colour[mMaxVerts];
		private static int mNumVerts = 0;

		public static void DrawLine(float x1, float y1, float x2, float y2, Color color)
		{
			DrawLine(new Vector2f(x1, y1), new Vector2f(x2, y2), color);
		}

		public static void DrawLine(Vector2f start, Vector2f end, Color color)
		{
			// A full buffer is flushed to GL before more vertices are written, so a batch never
			// holds more than 256 lines.
			if (mNumVerts == mMaxVerts)
				Render();

			mVerts[mNumVerts] = start;
			// Colour channels are scaled from 0–255 to 0–1; for example, a channel of 128 becomes
			// about 0.502.
			mColours[mNumVerts].r = color.R / 255.0f;
			mColours[mNumVerts].g = color.G / 255.0f;
			mColours[mNumVerts].b = color.B / 255.0f;
			mColours[mNumVerts].a = color.A / 255.0f;
			mNumVerts++;

			mVerts[mNumVerts] = end;
			mColours[mNumVerts].r = color.R / 255.0f;
			mColours[mNumVerts].g = color.G / 255.0f;
			mColours[mNumVerts].b = color.B / 255.0f;
			mColours[mNumVerts].a = color.A / 255.0f;
			mNumVerts++;
		}

		/// <summary>
		/// Queues four lines: top, right side, bottom and left side, adding eight vertices.
		/// </summary>
		public static void DrawRect(Rectangle rect, Color color)
		{
			Vector2f start = new Vector2f();
			Vector2f end = new Vector2f();

			start.X = rect.Left;
			start.Y = rect.Top;
			end.X = rect.Right;
			end.Y = rect.Top;
			DrawLine(start, end, color);

			start = end;
			end.X = rect.Right;
			end.Y = rect.Bottom;
			DrawLine(start, end, color);

			start = end;
			end.X = rect.Left;
			end.Y = rect.Bottom;
			DrawLine(start, end, color);

			start = end;
			end.X = rect.Left;
			end.Y = rect.Top;
			DrawLine(start, end, color);
		}

		public static void DrawRectNow(Rectangle rect, Color color)
		{
			// Binds texture 0 so the lines are drawn untextured.
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glBegin(Gl.GL_LINES);
			Gl.glColor4f (color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
			Vector2f start = new Vector2f();
			Vector2f end = new Vector2f();

			start.X = rect.Left;
			start.Y = rect.Top;
			end.X = rect.Right;
			end.Y = rect.Top;
			Gl.glVertex2f(start.X, start.Y);
			Gl.glVertex2f(end.X, end.Y);

			start = end;
			end.X = rect.Right;
			end.Y = rect.Bottom;
			Gl.glVertex2f(start.X, start.Y);
			Gl.glVertex2f(end.X, end.Y);	

			start = end;
			end.X = rect.Left;
			end.Y = rect.Bottom;
			Gl.glVertex2f(start.X, start.Y);
			Gl.glVertex2f(end.X, end.Y);	

			start = end;
			end.X = rect.Left;
			end.Y = rect.Top;
			Gl.glVertex2f(start.X, start.Y);
			Gl.glVertex2f(end.X, end.Y);
			Gl.glEnd();
		}

		public static void DrawLineNow(Vector2f start, Vector2f end, Color color)
		{
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glBegin( Gl.GL_LINES ); 
			Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
			Gl.glVertex2f( start.X, start.Y ); 
			Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
			Gl.glVertex2f( end.X, end.Y ); 
			Gl.glEnd();
		}

		public static void DrawLineNow(Vector3f start, Vector3f end, Color color)
		{
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glBegin( Gl.GL_LINES ); 
			Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
			Gl.glVertex3f( start.X, start.Y, start.Z ); 
			Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
			Gl.glVertex3f( end.X, end.Y, end.Z ); 
			Gl.glEnd();
		}

		public static void Render()
		{
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
			Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

			// The pointers reference the static managed arrays, and only the first mNumVerts
			// entries are drawn.
			Gl.glVertexPointer(2, Gl.GL_FLOAT, 0, mVerts);
			Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);
			Gl.glDrawArrays(Gl.GL_LINES, 0, mNumVerts);

			Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
			Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);

			// Resetting the count empties the batch; queued lines are not drawn again.
			mNumVerts = 0;
		}
	}
}
