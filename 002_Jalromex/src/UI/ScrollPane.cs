/*
 * A widget whose content can be larger than its own bounds, scrolled with two child scroll bars.
 * PaneWidth and PaneHeight give the content size. The bars' StartX and StartY form ScrollOffset,
 * which is subtracted from the world position so that child widgets shift. Each Update shows a bar
 * only when the content exceeds the view, places the bars on the bottom and right edges and
 * shortens one bar so the two don't overlap in the corner.
 */
using Jalromex.Maths;
using System.Drawing;

namespace Jalromex.UI
{
	public class ScrollPane : Widget
	{
		private int mPaneWidth;
		private int mPaneHeight;
		private ScrollBarX mScrollBarX;
		private ScrollBarY mScrollBarY;

		public int PaneWidth
		{
			get { return mPaneWidth; }
			set
			{
                mPaneWidth = value;
                // The extra GeneralElementSize leaves room for the other bar; the setters read the
                // bars without a null check, so they rely on the constructor having created them.
                mScrollBarX.DataWidth = mPaneWidth + Manager.GeneralElementSize;
				ReceiveMessage(this, new OnResizeEventArgs());
			}
		}

		public int PaneHeight
		{
			get { return mPaneHeight; }
			set
			{
				mPaneHeight = value;
                mScrollBarY.DataHeight = mPaneHeight + Manager.GeneralElementSize;
				ReceiveMessage(this, new OnResizeEventArgs());
			}
		}

		protected ScrollBarX ScrollBarX
		{
			get
			{
				return mScrollBarX;
			}
		}

		public ScrollBarY ScrollBarY
		{
			get
			{
				return mScrollBarY;
			}
		}
		
		public Vector2i ScrollOffset
		{
			get
			{
				// Gives (0,0) until both bars exist.
				if (mScrollBarX != null && mScrollBarY != null)
					return new Vector2i(mScrollBarX.StartX, mScrollBarY.StartY);
				else
					return new Vector2i(0, 0);
			}
		}

		public ScrollPane(UI manager, Widget parent, Rectangle rect)
			: base(manager, parent, rect)
		{
            // The content starts at the widget's own size, so both bars stay hidden until the
            // content is made larger.
            mPaneWidth = Width;
            mPaneHeight = Height;
			mScrollBarX = new ScrollBarX(manager, this, new Rectangle(0, 0, Width -manager.GeneralElementSize, manager.GeneralElementSize));
			AddWidget(mScrollBarX);
            mScrollBarX.Hide();
			mScrollBarY = new ScrollBarY(manager, this, new Rectangle(0, 0, manager.GeneralElementSize, Height - manager.GeneralElementSize ));
			AddWidget(mScrollBarY);
            mScrollBarY.Hide();
		}

		public override void Update()
		{
			Vector2i scrollOffset = ScrollOffset;
            mScrollBarX.X = scrollOffset.X;
            // The offset is added back because UpdateWorldPosition subtracts it, which keeps the
            // bars on screen; for example, Height 200, a size of 16 and a scroll of 50 give a
            // local y of 234, which lands 184 below the pane's top.
            mScrollBarX.Y = Height - Manager.GeneralElementSize + scrollOffset.Y;
            mScrollBarY.X = Width - Manager.GeneralElementSize + scrollOffset.X;
            mScrollBarY.Y = scrollOffset.Y;
            if (PaneHeight > Height)
                mScrollBarY.Show();
            else
                mScrollBarY.Hide();
            if (PaneWidth > Width)
                mScrollBarX.Show();
            else
                mScrollBarX.Hide();

            // Each visible bar takes GeneralElementSize off the other bar's length.
            if (mScrollBarY.Hidden)
                mScrollBarX.Width = Width;
            else
                mScrollBarX.Width = Width - Manager.GeneralElementSize;

            if (mScrollBarX.Hidden)
                mScrollBarY.Height = Height;
            else
                mScrollBarY.Height = Height - Manager.GeneralElementSize;

				// Recalibration runs after visibility and sizes have been set.
				this.ScrollBarX.Recalibrate();
				this.ScrollBarY.Recalibrate();
			base.Update();
		}

        protected override void UpdateWorldPosition()
        {
            if (Parent != null)
            {
                // Subtracting the offset moves children up and to the left as scrolling increases.
                mWorldPosition = Parent.WorldPosition + LocalPosition - ScrollOffset;
            }
            else
            {
                mWorldPosition = LocalPosition - ScrollOffset;
            }
        }

        public override void Draw()
        {
            Rectangle rect = WorldRect;
            Vector2i scrollOffset = ScrollOffset;
            // Adding the offset back undoes the scroll shift, so the mask covers the pane's
            // visible area.
            rect.X += scrollOffset.X;
            rect.Y += scrollOffset.Y;
            StartMask(rect);
            base.Draw();
            EndMask();
        }
	}
}
