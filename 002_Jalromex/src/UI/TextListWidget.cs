/*
 * Extends TextWidget into a clickable list. HandleInput hit-tests the visible lines against the
 * mouse: the line under the pointer becomes highlighted and a clicked line becomes selected.
 * ProcessDrawItem, which TextWidget.Draw calls for each visible line, paints a translucent bar
 * behind those lines. Both indices are -1 when no line applies.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.UI
{
    public class TextListWidget : TextWidget
    {
        /// <summary>
        /// mHighlight is reset on every HandleInput call. mSelected persists until another click or
        /// Deselect.
        /// </summary>
        int mHighlight = -1;
        int mSelected = -1;
        bool mInteractive = true;

        public TextListWidget(UI ui, Widget parent, System.Drawing.Rectangle localRect)
            : base(ui, parent, localRect)
        {
        }

        public int SelectedItem { get { return mSelected; } }

        public bool Interactive { get { return mInteractive; } set { mInteractive = value; } }

        public void Deselect()
        {
            mSelected = -1;
        }

        public string Result 
        {
            get
            {
                // Also returns null when the selection lies past the end of the list, for example
                // after Clear.
                if (mSelected == -1 || mSelected >= mText.Count)
                    return null;
                else
                    return mText[mSelected];
            }
        }

        public int ResultY
        {
            get
            {
                if (mSelected == -1)
                    return 0;
                else
                    return mSelected * (LineSpacing + Manager.Font.LineHeight);
            }
        }

        public string GetItem(int index)
        {
            return mText[index];
        }

        public void SetItem(int index, string s)
        {
            mText[index] = s;
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            // Returns false without calling the base handler, so child widgets such as the scroll
            // bar get no input through this path.
            if (!Interactive)
                return false;

            mHighlight = -1;
            int y = 0;
            int x = this.WorldPosition.X + Offset.X;

            int tempY;
            float lineHeight = Manager.Font.LineHeight * TextScale;
            System.Drawing.Rectangle r = new System.Drawing.Rectangle();
            r.X = x;
            r.Height = (int)lineHeight;

            // Hit testing walks the lines as Draw lays them out: scaled, and from the first line
            // that the scroll bar shows.
            for (int i = ScrollBarY == null ? 0 : (int)Math.Ceiling(ScrollBarY.StartY / lineHeight); i < mText.Count; i++)
            {
                string tstr = mText[i];
                if (tstr != null)
                {
                        tempY = y + Offset.Y;
                        // Only lines whose top, after Offset.Y, leaves a full line height inside
                        // the widget are hit-tested.
                        if (tempY >= 0 && tempY <= LocalRect.Height - r.Height)
                        {
                            r.Y = tempY + this.WorldPosition.Y;
                            // The hit width is the scaled string width, so a click to the right of
                            // the text on the same row misses.
                            r.Width = Manager.Font.GetStringWidth(tstr, TextScale);
                            if (r.Contains(mouse.Position))
                            {
                                mHighlight = i;
                                if (mouse.LButtonJustPressed)
                                {
                                    mSelected = i;
                                }
                            }
                        }
                }

                // Null entries still advance y, so the lines after them keep their positions.
                y += (int)(lineHeight + LineSpacing);
            }

            return base.HandleInput(keys, mouse);
        }

        protected override void ProcessDrawItem(int item, int y)
        {
            if (item == mHighlight || item == mSelected)
            {
                ColorF col = TextColour;

                System.Drawing.Rectangle r = new System.Drawing.Rectangle();
                r.X = this.WorldPosition.X + Offset.X;
                r.Height = (int)(Manager.Font.LineHeight * TextScale);

                // A highlighted line gets 0.2 of the text alpha and a selected line gets 0.4. A
                // line that is both uses 0.4.
                ColorF vis = new ColorF(col.R, col.G, col.B, col.A * 0.2f);
                if (item == mSelected)
                    vis = new ColorF(col.R, col.G, col.B, col.A * 0.4f);

                // The y passed in from Draw does not include the offset, so Offset.Y is added
                // here.
                r.Y = y + this.WorldPosition.Y + Offset.Y;
                r.Width = Manager.Font.GetStringWidth(mText[item], TextScale);
                Manager.BaseButtonImage.Draw(r, vis);
            }
        }
    }
}
