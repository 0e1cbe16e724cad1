/*
 * Draws a bordered window with a title and lets the user move or resize it by dragging. The
 * constructor adds a Pane filling the inside below the title bar, plus close and hide buttons
 * anchored to the top-right, which send Close and Hide messages back to this window. A left press
 * that no child captures starts a drag; GetDragArea classifies the press point, and while the
 * button stays held each frame moves or resizes LocalRect and re-anchors the children. Closing
 * fades the window through Hidden, and Update removes it from the manager once Alpha falls below
 * 0.05.
 */
using System.Drawing;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
	public class Window : Widget
	{
		/// <summary>
		/// Length from each window corner, in pixels, within which a border press counts as a
		/// corner in GetDragArea.
		/// </summary>
		static int mCornerSize = 16;
		/// <summary>
		/// Static, so it is shared by all windows. Pane offsets and button sizes read it once in
		/// the constructor, while TitleBarRect reads it on every call.
		/// </summary>
		static int mTitleBarSize = 16;

		/// <summary>
		/// Lower bound applied only when resizing by dragging.
		/// </summary>
		Vector2i mMinSize = new Vector2i(64, 64);

		bool mCentreTitle = false;
		float mTitleTextSize = 1;

		string mTitle = null;
		bool mMoveable = true;
		bool mAlwaysOnTop = false;
		bool mResizeable = false;
		bool mHasCloseButton = true;
		bool mHasHideButton = false;


		bool mDragged = false;
		Area mDragArea = Area.Centre;
		/// <summary>
		/// Offset from the cursor to the grabbed edge at press time, so the edge keeps that
		/// distance from the cursor while dragging.
		/// </summary>
		Vector2i mMouseRef;
		Pane mPane;
		Button mCloseButton = null;
		Button mHideButton = null;

		/// <summary>
		/// Set by a Close message; from then on the window ignores input and fades until it is
		/// removed.
		/// </summary>
		bool mClosing = false;

		public static int TitleBarSize { get { return mTitleBarSize; } set { mTitleBarSize = value; } }
		public int MinimumWidth { get { return mMinSize.X; } set { mMinSize.X = value; } }
		public int MinimumHeight { get { return mMinSize.Y; } set { mMinSize.Y = value; } }
		public string Title { get{return mTitle; } set{ mTitle=value;}}
		public bool CentreTitle { get { return mCentreTitle; } set { mCentreTitle = value; } }
		public float TitleTextSize { get { return mTitleTextSize; } set { mTitleTextSize = value; } }
		public bool Moveable { get { return mMoveable; } set { mMoveable = value; } }
		public bool AlwaysOnTop { get { return mAlwaysOnTop; } set { mAlwaysOnTop = value; } }
		public bool Resizeable { get { return mResizeable; } set { mResizeable = value; } }
		public bool HasCloseButton { get { return mHasCloseButton; } set { mHasCloseButton = value; RefreshCloseButton(); } }
		public bool HasHideButton { get { return mHasHideButton; } set { mHasHideButton = value; RefreshHideButton(); } }

		public Pane Pane { get { return mPane; } }

		private Rectangle TitleBarRect
		{
			get
			{
				int border = Manager.BaseWindowImage.Border ;
				int borderX2 = Manager.BaseWindowImage.Border * 2;
				// World-space strip inside the border, spanning the width minus both borders, with
				// the title bar's height.
				return new Rectangle(WorldPosition.X + border, WorldPosition.Y + border, Width - borderX2, mTitleBarSize);
			}
		}

		private enum Area
		{
			TopLeft,
			Top,
			TopRight,
			Left,
			Centre,
			Bar,
			Right,
			BottomLeft,
			Bottom,
			BottomRight,
			Outside
		}

		public Window(UI manager, Widget parent, Rectangle rect)
			: base(manager, parent, rect)
		{
			int border = manager.BaseWindowImage.Border;

			// The anchors size the pane on resize. Example: border 4 and title bar 16 place it at
			// (4, 20) with size Width - 8 by Height - 24.
			Rectangle paneRect = new Rectangle(0, 0, Width, Height);

			mPane = new Pane(manager, this, paneRect);
			mPane.AnchorH = AnchorH.Fill;
			mPane.AnchorV = AnchorV.Fill;
			mPane.AnchorOffsetLeft = (uint)border;
			mPane.AnchorOffsetRight = (uint)border;
			mPane.AnchorOffsetBottom = (uint)border;
			mPane.AnchorOffsetTop = (uint)(border + mTitleBarSize);

			AddWidget(mPane);

			//add close button
			mCloseButton = new Button(manager, this, new Rectangle(0, 0, mTitleBarSize, mTitleBarSize));
			mCloseButton.Name = "Close";
			mCloseButton.Tooltip = "Close";
			mCloseButton.Text = "X";
			mCloseButton.AnchorV = AnchorV.Top;
			mCloseButton.AnchorH = AnchorH.Right;
			mCloseButton.AnchorOffsetTop = (uint)border;
			mCloseButton.AnchorOffsetRight = (uint)border;
			mCloseButton.OnReleasedMessage = new CloseEventArgs().WithDestinationWidget(this);
			AddWidget(mCloseButton);
			RefreshCloseButton();

			//add hide button
			mHideButton = new Button(manager, this, new Rectangle(0, 0, mTitleBarSize, mTitleBarSize));
			mHideButton.Name = "Hide";
			mHideButton.Tooltip = "Hide";
			mHideButton.Text = "-";
			mHideButton.AnchorV = AnchorV.Top;
			mHideButton.AnchorH = AnchorH.Right;
			mHideButton.AnchorOffsetTop = (uint)border;
			// The extra title-bar width in the right offset places the hide button just left of
			// the close button.
			mHideButton.AnchorOffsetRight = (uint)(border + mTitleBarSize);
			mHideButton.OnReleasedMessage = new HideEventArgs().WithDestinationWidget(this);
			AddWidget(mHideButton);
			RefreshHideButton();

			UiEventArgs resizeMessage = new OnResizeEventArgs();
			// Sends an explicit resize so both buttons are positioned from their anchors against
			// the window's size.
			mCloseButton.ReceiveMessage(this, resizeMessage);

			mHideButton.ReceiveMessage(this, resizeMessage);
		}

		private void RefreshCloseButton()
		{
			if (!HasCloseButton)
			{
				// Goes through Hide and Show, so before the first Update the button's alpha snaps
				// instead of fading.
				mCloseButton.Hide();
			}
			else
			{
				mCloseButton.Show();
			}
		}

		private void RefreshHideButton()
		{
			if (!HasHideButton)
			{
				mHideButton.Hide();
			}
			else
			{
				mHideButton.Show();
			}
		}

		public override void Update()
		{
			base.Update();

			if (mClosing)
			{
				// Reasserted every frame while closing; once the fade drops Alpha under 0.05, the
				// manager removes the window.
				Hidden = true;
				if (Alpha < 0.05f)
					Manager.RemoveWindow(this);
			}
		}

		public override void Draw()
		{
			StartMask();

			Core.ColorF col = Manager.WindowColour;
			// Scaling by DrawAlpha makes the frame and title fade along with the window.
			col.A *= DrawAlpha;

			GraphicBox image = Manager.BaseResizeableWindowImage;
			// A null image skips the frame, and the title is still drawn.
			if(!Resizeable)
				image = Manager.BaseWindowImage;

			if (image != null)
			{
				image.DrawInside(WorldRect, col);
			}

			col = Manager.TitleTextColour;
			col.A *= DrawAlpha;

			string title = Title;
			if (title != null)
			{
				Rectangle titleRect = TitleBarRect;
				// The title is shrunk to fit the title-bar width before drawing.
				title = Manager.ShrinkTitle(title, titleRect.Width);
				BitmapFont.HorizontalJustification hj = BitmapFont.HorizontalJustification.Left;
				if(CentreTitle)
					hj = BitmapFont.HorizontalJustification.Centre;
				
				Manager.Font.Draw(title, titleRect, hj, BitmapFont.VerticalJustification.Top, 0, col, mTitleTextSize, false);
			}

			// The mask ends before the children draw, so this window's clip does not apply to
			// them.
			EndMask();
			base.Draw();
		}

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			if (mClosing)
				return false;

			// A drag continues only while the left button stays held. Resizeable windows act on
			// the press area, moving only from Centre or Bar when Moveable. Non-resizeable windows
			// just move by the frame's mouse movement, whatever the area.
			if(mDragged)
			{
				if(mouse.LButtonHeld)
				{
					if(Resizeable)
					{
						//use switch on drag area
						Rectangle newRect;
						switch(mDragArea)
						{
							case Area.TopLeft:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeLeft(mouse, newRect);
									newRect = ResizeTop(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.Top:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeTop(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.TopRight:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeRight(mouse, newRect);
									newRect = ResizeTop(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.Left:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeLeft(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.Centre:
							case Area.Bar:
								if(Moveable)
								{
									LocalPosition = LocalRect.Location + new Size(mouse.Movement);
								}
								break;
							case Area.Right:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeRight(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.BottomLeft:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeLeft(mouse, newRect);
									newRect = ResizeBottom(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.Bottom:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeBottom(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.BottomRight:
								if(Resizeable)
								{
									newRect = LocalRect;
									newRect = ResizeBottom(mouse, newRect);
									newRect = ResizeRight(mouse, newRect);
									LocalRect = newRect;
								}
								break;
							case Area.Outside:
								break;
						}
					}
					else if (Moveable)
					{
						//translate only
						LocalPosition = LocalRect.Location + new Size(mouse.Movement);
					}

					// Children re-anchor after each drag frame so they follow the new size and
					// position.
					foreach (Widget widget in mWidgets)
					{
						widget.ReceiveMessage(this, new OnResizeEventArgs());
					}

					return true;
				}
				else
				{
					// Releasing ends the drag and notifies via the manager, with the Parent as
					// destination; normal input handling then runs in the same frame.
					mDragged = false;
					Manager.SendMessage(this, new WindowDragEndEventArgs().WithDestinationWidget(Parent));
				}
			}
			
			//handle children
			bool wasContained = base.HandleInput(keys, mouse);;
			//else..
			if(!wasContained)
			{
				//test if window contains point
				if (Contains(mouse.Position))
				{
					//test if left button was clicked
					if(!mDragged)
					{
						// A drag starts only when no child captured the press, so presses on the
						// buttons never start one.
						if (mouse.LButtonJustPressed && !mDragged)
						{
							//set state
							mDragged = true;
							// The area must be known before SetMouseRef, which records the offset
							// only for the edges that area moves.
							mDragArea = GetDragArea(mouse.Position);
							SetMouseRef(mouse);
							Manager.SendMessage(this, new WindowDragStartEventArgs().WithDestinationWidget(Parent));
							
							wasContained = true;
						}
					}
				}
			}

			return wasContained;
		}

		private void SetMouseRef(MouseStateRecorder mouse)
		{
			switch (mDragArea)
			{
				case Area.TopLeft:
					// Example: top edge at 100 with the cursor at 103 stores -3, so ResizeTop
					// later puts the top at the cursor's Y - 3. Centre, Bar and Outside leave the
					// offset unchanged.
					mMouseRef.Y = LocalRect.Top - mouse.Y;
					mMouseRef.X = LocalRect.Left - mouse.X;
					break;
				case Area.Top:
					mMouseRef.Y = LocalRect.Top - mouse.Y;
					break;
				case Area.TopRight:
					mMouseRef.Y = LocalRect.Top - mouse.Y;
					mMouseRef.X = LocalRect.Right - mouse.X;
					break;
				case Area.Left:
					mMouseRef.X = LocalRect.Left- mouse.X;
					break;
				case Area.Right:
					mMouseRef.X = LocalRect.Right - mouse.X;
					break;
				case Area.BottomLeft:
					mMouseRef.Y = LocalRect.Bottom - mouse.Y;
					mMouseRef.X = LocalRect.Left - mouse.X;
					break;
				case Area.Bottom:
					mMouseRef.Y = LocalRect.Bottom - mouse.Y;
					break;
				case Area.BottomRight:
					mMouseRef.X = LocalRect.Right - mouse.X;
					mMouseRef.Y = LocalRect.Bottom - mouse.Y;
					break;
			}
		}

		private Rectangle ResizeBottom(MouseStateRecorder mouse, Rectangle newRect)
		{
			//bottom
			newRect.Y = LocalRect.Top;
			// The top stays fixed. Example: top 100, cursor 250 and offset 2 give height 152,
			// raised to MinimumHeight if smaller.
			newRect.Height = mouse.Y - LocalRect.Top + mMouseRef.Y;
			if (newRect.Height < MinimumHeight)
			{
				newRect.Height = MinimumHeight;
			}

			return newRect;
		}

		private Rectangle ResizeRight(MouseStateRecorder mouse, Rectangle newRect)
		{
			//right
			newRect.X = LocalRect.Left;
			// The left edge stays fixed, and the width follows the cursor plus the stored offset,
			// raised to MinimumWidth if smaller.
			newRect.Width = mouse.X - LocalRect.Left + mMouseRef.X;
			if (newRect.Width < MinimumWidth)
			{
				newRect.Width = MinimumWidth;
			}

			return newRect;
		}

		private Rectangle ResizeTop(MouseStateRecorder mouse, Rectangle newRect)
		{
			//top
			newRect.Y = mouse.Y + mMouseRef.Y;
			// The bottom stays fixed. When the height would fall below the minimum, the top is
			// pinned at bottom minus MinimumHeight so the bottom does not move.
			newRect.Height = LocalRect.Bottom - mouse.Y - mMouseRef.Y;
			if (newRect.Height < MinimumHeight)
			{
				newRect.Height = MinimumHeight;
				newRect.Y = LocalRect.Bottom - MinimumHeight;
			}

			return newRect;
		}

		private Rectangle ResizeLeft(MouseStateRecorder mouse, Rectangle newRect)
		{
			//left
			newRect.X = mouse.X + mMouseRef.X;
			// The right edge stays fixed. When the width would fall below the minimum, X is pinned
			// at right minus MinimumWidth.
			newRect.Width = LocalRect.Right - mouse.X - mMouseRef.X;
			if (newRect.Width < MinimumWidth)
			{
				newRect.Width = MinimumWidth;
				newRect.X = LocalRect.Right - MinimumWidth;
			}

			return newRect;
		}

		private Area GetDragArea(Vector2i point)
		{
			//check if mouse is inside window graphic
			if (!Contains(point)) return Area.Outside;

			//test inside border area
			int border = Manager.BaseResizeableWindowImage.Border;
			// Points inside the border inset are title bar or centre; everything else lies on the
			// border band.
			Rectangle borderRect = new Rectangle(	WorldRect.X + border,
													WorldRect.Y + border,
													WorldRect.Width - 2 * border,
													WorldRect.Height - 2 * border);

			if (borderRect.Contains(point))
			{
				//test if in title bar area
				if (TitleBarRect.Contains(point))
					return Area.Bar;
				else
					return Area.Centre;
			}
			
			//test border
			Rectangle testRect = WorldRect;
			// The band is split into thirds by mCornerSize from each corner. For a window spanning
			// x 0 to 200, x 10 is the left column, x 100 the middle and x 190 the right; the
			// middle row returns Left for the left column and Right otherwise.
			if (point.Y < testRect.Top + mCornerSize)
			{
				//top
				if (point.X < testRect.Left + mCornerSize)
					return Area.TopLeft;
				else if (point.X < testRect.Right - mCornerSize)
					return Area.Top;
				else
					return Area.TopRight;
			}
			else if (point.Y < testRect.Bottom - mCornerSize)
			{
				//middle
				if (point.X < testRect.Left + mCornerSize)
					return Area.Left;
				else
					return Area.Right;
			}
			else
			{
				//bottom
				if (point.X < testRect.Left + mCornerSize)
					return Area.BottomLeft;
				else if (point.X < testRect.Right - mCornerSize)
					return Area.Bottom;
				else
					return Area.BottomRight;
			}
		}

		public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
		{
			if (message is CloseEventArgs)
			{
				// Closing only sets a flag; the fade and removal happen in Update.
				mClosing = true;
				return true;
			}
			else if (message is HideEventArgs)
			{
				Hide();
				return true;
			}

			// Resize handling and bubbling to the parent come from the base class.
			return base.ReceiveMessage(SourceWidget, message);
		}
	}
}
