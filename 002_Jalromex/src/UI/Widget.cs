/*
 * Base element of the UI tree. Each widget holds a rectangle relative to its parent, a world
 * position derived from the parent's, and an ordered list of children. Update anchors the widget
 * against its parent's size (or the manager's rect at the root), then recomputes its world
 * position and fade, then recurses into the children, so a parent has already moved when its
 * children read its position. Unhandled messages climb the parent chain. The static mask level and
 * rectangle stack are shared by every widget and build nested clipping regions in the stencil
 * buffer, so StartMask and EndMask must be called in pairs.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Input;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Core;
using Tao.OpenGl;

namespace Jalromex.UI
{
	public abstract class Widget
	{
		private string mName = null;
		private UI mManager;
		/// <summary>
		/// Stays false until the first Update; before that, Show and Hide snap Alpha straight to 1
		/// or 0 instead of fading.
		/// </summary>
		private bool mUpdated = false;

		/// <summary>
		/// List order is depth: index 0 is updated, offered input and drawn first.
		/// </summary>
		protected List<Widget> mWidgets = new List<Widget>();
		private Widget mParent;

		private string mTooltip = "";

		private bool mHidden = false;

		private AnchorH mAnchorH = AnchorH.Free;
		private AnchorV mAnchorV = AnchorV.Free;

		private uint mAnchorOffsetLeft = 0;
		private uint mAnchorOffsetRight = 0;
		private uint mAnchorOffsetTop = 0;
		private uint mAnchorOffsetBottom = 0;

		/// <summary>
		/// mAlpha eases toward 0 or 1 as Hidden dictates; mDrawAlpha is the value actually used for
		/// drawing, scaled by the parent's.
		/// </summary>
		private float mAlpha = 0;
		private float mDrawAlpha = 0;

		protected Rectangle mLocalRect;
		protected Vector2i mWorldPosition;

		/// <summary>
		/// Nesting depth of active masks, shared by all widgets and capped at 7; mLastMaskRects
		/// holds the rectangles pushed by StartMask, in order.
		/// </summary>
		static int mMaskLevel = 0;
		static List<Rectangle> mLastMaskRects = new List<Rectangle>();

		public UI Manager { get { return mManager; } }
		public Widget Parent { get { return mParent; } set { mParent = value; } }
		/// <summary>
		/// Builds a dot-joined path from every ancestor's name, e.g. parent "Main" and child
		/// "Close" give "Main.Close".
		/// </summary>
		public string Name { get { string name = ""; if (Parent != null) { name += Parent.Name + '.'; } name += mName; return name; } set { mName = value; } }
		public string Tooltip { get { return mTooltip; } set { mTooltip = value; } }

		/// <summary>
		/// The setter goes through the virtual Show and Hide, so overrides also run when Hidden is
		/// assigned.
		/// </summary>
		public bool Hidden { get { return mHidden; } set { if (value) Hide(); else Show(); } }

		public virtual void Show()
		{
			mHidden = false;
			if (!mUpdated) Alpha = 1;
		}

		public virtual void Hide()
		{
			mHidden = true;
			if (!mUpdated) Alpha = 0;
		}

		public AnchorH AnchorH { get { return mAnchorH; } set { mAnchorH = value; } }
		public AnchorV AnchorV { get { return mAnchorV; } set { mAnchorV = value; } }

		public uint AnchorOffsetLeft { get { return mAnchorOffsetLeft; } set { mAnchorOffsetLeft = value; } }
		public uint AnchorOffsetRight { get { return mAnchorOffsetRight; } set { mAnchorOffsetRight = value; } }
		public uint AnchorOffsetTop { get { return mAnchorOffsetTop; } set { mAnchorOffsetTop = value; } }
		public uint AnchorOffsetBottom { get { return mAnchorOffsetBottom; } set { mAnchorOffsetBottom = value; } }

		public float Alpha { get { return mAlpha; } set { mAlpha = value; } }
		public float DrawAlpha { get { return mDrawAlpha; } set { mDrawAlpha = value; } }

		public Rectangle LocalRect { get { return mLocalRect; } set { mLocalRect = value; } }
		public Vector2i LocalPosition { get { return mLocalRect.Location; } set { mLocalRect.Location = value; } }
		public int X { get { return mLocalRect.X; } set { mLocalRect.X = value; } }
		public int Y { get { return mLocalRect.Y; } set { mLocalRect.Y = value; } }
		public int Width { get { return LocalRect.Width; } set { mLocalRect.Width = value; } }
		public int Height { get { return LocalRect.Height; } set { mLocalRect.Height = value; } }

		public Vector2i WorldPosition { get { return mWorldPosition; } }
		public Rectangle WorldRect { get { return new Rectangle(mWorldPosition, mLocalRect.Size); } }

		/// <summary>
		/// Only stores the parent reference; the widget joins the parent's child list only through
		/// AddWidget.
		/// </summary>
		public Widget(UI manager, Widget parent, Rectangle localRect)
		{
			mManager = manager;
			mLocalRect = localRect;
			mParent = parent;
			UpdateWorldPosition();
		}

		public Widget(UI manager, Rectangle localRect)
		{
			mManager = manager;
			mLocalRect = localRect;
			mParent = null;
			UpdateWorldPosition();
		}

		/// <summary>
		/// Add widget to manager
		/// </summary>
		/// <param name="widget">Widget to add as a child</param>
		/// <param name="depth">Depth that IO stack will be placed at</param>
		public virtual void AddWidget(Widget widget, int depth)
		{
			// Negative depths clamp to 0, and depths past the end append. The widget is detached
			// from any current parent first, so it is never listed twice, even when re-added to
			// the same parent.
			if (depth < 0) depth = 0;
			if (widget.Parent != null)
				widget.Parent.RemoveWidget(widget);
			widget.Parent = this;
			if (depth >= mWidgets.Count)
			{
				mWidgets.Add(widget);
			}
			else
			{
				mWidgets.Insert(depth, widget);
			}
		}

		/// <summary>
		/// Add widget to manager
		/// </summary>
		/// <param name="widget">Widget to add as a child</param>
		public virtual void AddWidget(Widget widget)
		{
			AddWidget(widget, mWidgets.Count);

			// Every child, not just the new one, re-anchors against this widget's current size.
			UiEventArgs resizeMessage = new OnResizeEventArgs();

			foreach (Widget child in mWidgets)
			{
				child.ReceiveMessage(this, resizeMessage);
			}
		}

		public virtual void RemoveWidget(Widget widget)
		{
			if(mWidgets.Contains(widget))
			{
				mWidgets.Remove(widget);
			}
		}

		protected virtual void UpdateWorldPosition()
		{
			if (Parent != null)
			{
				// The parent's world position is fresh here because Update recomputes a parent's
				// position before its children's.
				mWorldPosition = Parent.WorldPosition + LocalPosition;
			}
			else
			{
				mWorldPosition = LocalPosition;
			}
		}

		public bool Contains(Vector2i point)
		{
			Rectangle localRect = new Rectangle(WorldPosition, LocalRect.Size);
			return localRect.Contains(point);
		}

		public virtual void Update()
		{
			UpdateAnchoredPosition();
			UpdateWorldPosition();
			UpdateDrawAlpha();
			UpdateChildren();

			mUpdated = true;
		}

		protected void UpdateDrawAlpha()
		{
			//use manager speed for fastest fade
			if (Hidden) mAlpha += (0 - mAlpha) * Manager.FadeSpeed;
			else		mAlpha += (1 - mAlpha) * Manager.FadeSpeed;

			// A child's draw alpha is its own alpha times its parent's, so fading a window fades
			// everything inside it; only the root eases its draw alpha separately.
			if (mParent != null) mDrawAlpha = mAlpha * mParent.DrawAlpha;
			else			mDrawAlpha += (mAlpha - mDrawAlpha) * Manager.FadeSpeed;
		}

		private void UpdateChildren()
		{
			foreach (Widget widget in mWidgets)
			{
				widget.Update();
			}
		}

		public virtual bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			// Focus moves to this widget on any click inside it, even when a child then captures
			// the click. This widget returns true only when a visible child does, checked in list
			// order.
			if (Contains(mouse.Position))
			{
				if (mouse.LButtonJustPressed)
				{
					Manager.FocusWidget = this;
				}
			}

			foreach (Widget widget in mWidgets)
			{
				if (!widget.Hidden && widget.HandleInput(keys, mouse))
				{
					return true;
				}
			}

			return false;
		}

		public virtual void Draw()
		{
			foreach (Widget widget in mWidgets)
			{
				// Hidden widgets keep drawing while their fade is still above 0.01, so hiding
				// fades out instead of vanishing.
				if (!widget.Hidden || widget.DrawAlpha > 0.01f)
				{
					widget.Draw();
				}
			}
		}

		/// <summary>
		/// Message recipitent for widget messages. 
		/// Recipitents will call return true if message is handled
		/// </summary>
		/// <param name="SourceWidget">Sender</param>
		/// <param name="message"></param>
		/// <returns></returns>
		public virtual bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
		{
			// A resize is handled here and not forwarded; other messages climb to the root,
			// returning false if no ancestor handles them.
			if (message is OnResizeEventArgs)
			{
				OnResize();
				return true;
			}
			else if(Parent != null)
			{
				return Parent.ReceiveMessage(SourceWidget, message);
			}

			return false;
		}

		/// <summary>
		/// Call to update to new resolution
		/// </summary>
		private void OnResize()
		{
			//update anchor positions
			UpdateAnchoredPosition();
			// The world position is recomputed right after anchoring so the children resized below
			// read this widget's new position.
			UpdateWorldPosition();
			foreach (Widget child in mWidgets)
			{
				child.OnResize();
			}
		}

		/// <summary>
		/// Sends message to parent window of destination widget
		/// </summary>
		/// <param name="eventArgs">Eventdata for event:</param>
		public void SendMessage(Widget SourceWidget, UiEventArgs eventArgs)
		{
			// Forwards to the manager with this widget as the sender.
			Manager.SendMessage(this, eventArgs);
		}

		/// <summary>
		/// Positions are local, so the anchor offsets are measured inside the parent. Fill example:
		/// parent width 200 with left and right offsets 4 gives X 4 and Width 192.
		/// </summary>
		private void UpdateAnchoredPosition()
		{
			//update anchored position
			int width, height;
			if (Parent != null)
			{
				width = Parent.Width;
				height = Parent.Height;
			}
			else
			{
				width = Manager.Rect.Width;
				height = Manager.Rect.Height;
			}

			//horizontal
			switch (mAnchorH)
			{
				case AnchorH.Free:
					break;
				case AnchorH.Fill:
					X = (int)mAnchorOffsetLeft;
					Width = width - (int)(mAnchorOffsetLeft + mAnchorOffsetRight);
					break;
				case AnchorH.Left:
					AnchorLeft();
					break;
				case AnchorH.Right:
					AnchorRight();
					break;
				case AnchorH.Centre:
					AnchorCentreX();
					break;
			}

			//vertical
			switch (mAnchorV)
			{
				case AnchorV.Free:
					break;
				case AnchorV.Fill:
					Y = (int)mAnchorOffsetTop;
					Height = height - (int)(mAnchorOffsetTop + mAnchorOffsetBottom);
					break;
				case AnchorV.Bottom:
					AnchorBottom();
					break;
				case AnchorV.Top:
					AnchorTop();
					break;
				case AnchorV.Centre:
					AnchorCentreY();
					break;
			}
		}

		private void AnchorTop()
		{
			Y = (int)mAnchorOffsetTop;
		}

		private void AnchorCentreY()
		{
			int height;
			if(Parent != null)
			{
				height = Parent.Height;
			}
			else
			{
				height = Manager.Rect.Height;
			}

			// Example: parent height 100, own height 20 and zero offsets give Y = 50 - 10 = 40;
			// the top offset moves it down and the bottom offset moves it up.
			Y = (int)mAnchorOffsetTop + height / 2 - Height / 2 - (int)mAnchorOffsetBottom;
		}

		private void AnchorRight()
		{
			int width;
			if (Parent != null)
			{
				width = Parent.Width;
			}
			else
			{
				width = Manager.Rect.Width;
			}
			// Example: parent width 200, width 16 and right offset 4 give X = 180.
			X = width - Width - (int)mAnchorOffsetRight;
		}

		private void AnchorLeft()
		{
			X = (int)mAnchorOffsetLeft;
		}

		private void AnchorCentreX()
		{
			int width;
			if (Parent != null)
			{
				width = Parent.Width;
			}
			else
			{
				width = Manager.Rect.Width;
			}
			X = (int)mAnchorOffsetLeft + width / 2 - Width / 2 - (int)mAnchorOffsetRight;
		}

		private void AnchorBottom()
		{
			int height;
			if (Parent != null)
			{
				height = Parent.Height;
			}
			else
			{
				height = Manager.Rect.Height;
			}
			Y = height - Height - (int)mAnchorOffsetBottom;
		}

		public virtual void StartMask()
		{
			StartMask(WorldRect);
		}

		public virtual void StartMask(Rectangle maskRect)
		{
			// curLevel has the low mMaskLevel bits set, and bitMask drops the highest of them:
			// level 3 gives 7 and 3. The quad is drawn with colour writes off, passes only where
			// the stencil already matches every enclosing level, and writes curLevel there.
			// Drawing afterwards is limited to pixels whose stencil holds all of curLevel's bits.
			// At level 1 the stencil is cleared first and bitMask is 0, so the quad marks its
			// whole area.
			mLastMaskRects.Add(maskRect);

			mMaskLevel++;

			if (mMaskLevel > 7)
				mMaskLevel = 7;

			int curLevel = 0;
			int bitMask = 0;

			for (int i = 0; i < mMaskLevel; ++i)
			{
				curLevel |= (1 << i);
			}

			bitMask = (curLevel & ~(1 << (mMaskLevel - 1)));

			Gl.glColorMask(0, 0, 0, 0);					// don't write to color buffer
			Gl.glDisable(Gl.GL_DEPTH_TEST);				// don't write to depth buffer
			Gl.glEnable(Gl.GL_STENCIL_TEST);				// enable the stencil buffer

			if (mMaskLevel == 1)
				Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);			// start unmasking

			Gl.glStencilFunc(Gl.GL_EQUAL, curLevel, bitMask);		// specify the stencil test function
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);	// make the level inclusive on the current whole level

			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glVertex3f(maskRect.Left, maskRect.Top, 0);
			Gl.glVertex3f(maskRect.Right, maskRect.Top, 0);
			Gl.glVertex3f(maskRect.Right, maskRect.Bottom, 0);
			Gl.glVertex3f(maskRect.Left, maskRect.Bottom, 0);
			Gl.glEnd();

			Gl.glStencilFunc(Gl.GL_EQUAL, curLevel, curLevel);		// specify the stencil test function
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);	// keep the stencil buffer unchanged while drawing
			Gl.glColorMask(1, 1, 1, 1);					// ready to write to color buffer
		}

		public virtual void EndMask()
		{
			if (mMaskLevel > 0)
			{
				// Pops the newest rectangle and redraws it, writing bitMask back wherever the
				// outer levels match. This removes only this level's bit. Example: at level 2,
				// curLevel 3 becomes 1 inside the rectangle.
				Rectangle maskRect = mLastMaskRects[mLastMaskRects.Count - 1];
				mLastMaskRects.RemoveAt(mLastMaskRects.Count - 1);

				int curLevel = 0;
				int bitMask = 0;

				for (int i = 0; i < mMaskLevel; ++i)
				{
					curLevel |= (1 << i);
				}

				bitMask = (curLevel & ~(1 << (mMaskLevel - 1)));

				Gl.glColorMask(0, 0, 0, 0);					// don't write to color buffer
				Gl.glDisable(Gl.GL_DEPTH_TEST);				// don't write to depth buffer
				Gl.glEnable(Gl.GL_STENCIL_TEST);				// enable the stencil buffer
				Gl.glStencilFunc(Gl.GL_EQUAL, bitMask, bitMask);		// specify the stencil test function
				Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);	// make the level exclusive on the current whole level

				Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glVertex3f(maskRect.Left, maskRect.Top, 0);
				Gl.glVertex3f(maskRect.Right, maskRect.Top, 0);
				Gl.glVertex3f(maskRect.Right, maskRect.Bottom, 0);
				Gl.glVertex3f(maskRect.Left, maskRect.Bottom, 0);
				Gl.glEnd();

				// After the level drops, drawing is restricted to the outer levels' bits; when the
				// last level ends, bitMask is 0 and the test passes everywhere.
				mMaskLevel--;
				Gl.glStencilFunc(Gl.GL_EQUAL, bitMask, bitMask);		// specify the stencil test function
				Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);	// keep the stencil buffer unchanged while drawing

				Gl.glColorMask(1, 1, 1, 1);
			}
			else
			{
				// With no mask active, this only turns stencil testing off.
				Gl.glDisable(Gl.GL_STENCIL_TEST);
			}
		}

		/// <summary>
		/// Children are searched even when the point lies outside this widget. A later child's hit
		/// replaces an earlier one and deeper hits replace their parents, so the last and deepest
		/// match wins; the result is null when nothing contains the point.
		/// </summary>
		public virtual Widget GetTopMostWidgetUnder(Vector2i point, bool ignoreHidden)
		{
			Widget current = null;
			
			if((!ignoreHidden || !Hidden) && Contains(point))
				current = this;

			foreach (Widget widget in mWidgets)
			{
				if (!ignoreHidden || !widget.Hidden)
				{
					Widget subWidget = widget.GetTopMostWidgetUnder(point, ignoreHidden);
					if (subWidget != null)
						current = subWidget;
				}
			}

			return current;
		}
	}
}
