/*
 * A pane drawn with a title tab above its top edge. The tab rectangle is kept relative to the
 * pane: it is shifted across by TabX and raised by one font line height. Drawing and hit testing
 * add the pane's world position to it. Draw fills the pane body only when the pane is selected,
 * then draws the tab and the children. HandleInput lets the children handle input first, then
 * claims a click on the tab, or a held press inside a selected pane.
 */
using System;
using System.Linq;
using System.Drawing;

using Jalromex.Core;
using Jalromex.Input;
using Jalromex.Maths;

namespace Jalromex.UI
{
	public class TabPane : Pane
	{
		private string mTitle = null;
		public string Title
		{
			get { return mTitle; }
			set { mTitle = value; }
		}

		private int mTabWidth = 64;
		public int TabWidth
		{
			get { return mTabWidth; }
			set { mTabWidth = value; }
		}

		private bool mSelected = false;
		public bool Selected
		{
			get { return mSelected; }
			set { mSelected = value; }
		}

		private int mTabX = 0;
		public int TabX
		{
			get { return mTabX; }
			set { mTabX = value; }
		}

		public Rectangle ViewPane
		{
			get
			{
				// The inner area is inset by the border plus one pixel on each side; for example,
				// border 4 on a pane 100 wide gives a view 90 wide that starts 5 pixels in.
				return new Rectangle(WorldPosition.X + Manager.BaseWindowImage.Border + 1, WorldPosition.Y + Manager.BaseWindowImage.Border + 1,
					Width - (Manager.BaseWindowImage.Border + 1) * 2, Height - (Manager.BaseWindowImage.Border + 1) * 2);
			}
		}

		//local to the widget's position.
		public Rectangle TabRectLocal
		{
			get
			{
                
				// The tab starts one line height above the pane and is LineHeight + 2 × border
				// tall, so its bottom overlaps the top of the pane by two borders.
				Rectangle rect = new Rectangle(mTabX, -Manager.Font.LineHeight, TabWidth, Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
				return rect;
			}
		}

		//in the world
		public Rectangle TabRectWorld
		{
			get
			{
				// Built from LocalRect, so it is in world coordinates only when the parent is at
				// the origin. DrawTab instead adds a location offset to TabRectLocal.
				Rectangle rect = new Rectangle(LocalRect.X + mTabX, LocalRect.Y - Manager.Font.LineHeight, TabWidth, Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
				return rect;
			}
		}

		public TabPane(UI manager, Widget parent, Rectangle rect) :
			base(manager, parent, rect)
		{
		}

		void DrawTab(Vector2i location, ColorF color, bool selected)
		{
			//background
			Rectangle rect;
			if (Manager.BaseWindowImage != null)
			{
				rect = TabRectLocal;
				rect.X += location.X;
				rect.Y += location.Y;
				// An unselected tab loses one border of height, so it overlaps the pane by only
				// one border and sits visibly behind a selected tab.
				if(!selected)
					rect.Height -= Manager.BaseWindowImage.Border;

                Manager.BaseWindowImage.DrawTabInside(rect, color);
            }

            String title = Title;
            // The title is shortened to fit the tab width before it is printed.
            title = Manager.ShrinkTitle(title, TabWidth);
			Manager.Font.PrintString(title, mTabX + location.X + Manager.BaseWindowImage.Border, location.Y - Manager.Font.LineHeight, Color.White, true); //draw text
        }

		public override void Draw()
		{
			ColorF colour = Manager.WindowColour;
			colour.A *= DrawAlpha;
            if (Selected)
            {
                Rectangle rect = WorldRect;
                if (Manager.BaseWindowImage != null)
                {
                    Manager.BaseWindowImage.DrawInside(rect, colour);
                }
            }
			DrawTab(WorldPosition, colour, Selected);
			base.Draw();
		}

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			bool didSomething = base.HandleInput(keys, mouse);

            if (!didSomething)
            {

                Rectangle rect = ViewPane;
                Rectangle tabRect = TabRectLocal;
                tabRect.X += WorldPosition.X;
                tabRect.Y += WorldPosition.Y;
                // The hit area is three pixels taller than the drawn tab, which makes clicks near
                // the joint with the pane count as tab clicks.
                tabRect.Height += 3;

                if (mouse.LButtonJustPressed)
                {
                    if (tabRect.Contains((Point)mouse.Position))
                    {
                        // A click on the tab is reported as handled; Selected is not changed here,
                        // so the caller decides which tab becomes selected.
                        return true;
                    }
                }
                else
                {
                }

                // A held left button inside a selected pane is swallowed, so widgets behind the
                // pane do not receive it.
                if (Selected && mouse.LButtonHeld && Contains(mouse.Position))
                    didSomething = true;
            }

			return didSomething;
		}

	}
}
