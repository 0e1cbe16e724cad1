/*
 * Shows a list of strings as lines inside a widget, optionally masked, word-wrapped, scaled and
 * drawn bottom-up. Adding or clearing lines calls UpdateScrollBar. It adds a ScrollBarY child when
 * the scaled line heights exceed the widget height and removes it when they fit again. Draw turns
 * the scroll position into a first-line index, prints as many lines as fit, and calls the virtual
 * ProcessDrawItem before each line so subclasses can paint behind it.
 */
using System;
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.UI
{
    public class TextWidget : Widget
    {
        bool mWordWrap = false;
        public bool WordWrap { get { return mWordWrap; } set { mWordWrap = value; } }

        int mLineSpacing = 0;
        public int LineSpacing { get { return mLineSpacing; } set { mLineSpacing = value; } }

        /// <summary>
        /// Defaults to opaque black.
        /// </summary>
        ColorF mTextColour = new ColorF(0, 0, 0, 1);
        public ColorF TextColour { get { return mTextColour; } set { mTextColour = value; } }

        float mTextScale = 1.0f;
        public float TextScale { get { return mTextScale; } set { mTextScale = value; } }

        ScrollBarY mScrollBarY = null;
        public ScrollBarY ScrollBarY { get { return mScrollBarY; } }

        public bool Mask = true;

        /// <summary>
        /// Protected so that subclasses can index lines directly. Null entries are allowed and are
        /// skipped when drawing.
        /// </summary>
        protected List<string> mText = new List<string>();

        Vector2i mOffset = new Vector2i(0, 0);
        public Vector2i Offset { get { return mOffset; } set { mOffset = value; } }

        public int OffsetX { get { return mOffset.X; } set { mOffset.X = value; } }
        public int OffsetY { get { return mOffset.Y; } set { mOffset.Y = value; } }

        protected bool mBottomUp = false;
        public bool BottomUp { get { return mBottomUp; } set { mBottomUp = value; } }

        public TextWidget(UI ui, Widget parent, System.Drawing.Rectangle localRect)
            : base(ui, parent, localRect)
        {
        }

        /// <summary>
        /// The scroll bar is recalculated once, after all strings are added.
        /// </summary>
        public void AddStrings(IEnumerable<string> collection)
        {
            foreach (string item in collection)
            {
                mText.Add(item);
            }

            UpdateScrollBar();
        }

        public void AddString(string str)
        {
            mText.Add(str);
            UpdateScrollBar();
        }

        public void Clear()
        {
            mText.Clear();
            UpdateScrollBar();
        }

        /// <summary>
        /// Counts only '\n', so "\r\n" counts as one newline.
        /// </summary>
        protected int GetNumNewlines(string str)
        {
            int count = 0;

            foreach (char c in str)
            {
                if (c == '\n')
                    count++;
            }

            return count;
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            return base.HandleInput(keys, mouse);
        }

        public override void Update()
        {
            base.Update();
        }

        void UpdateScrollBar()
        {
            // LineSpacing is not included. For example, 20 lines at LineHeight 12 and scale 1 give
            // 240, so a bar appears only when the widget is less than 240 high.
            int height = (int)((float)Manager.Font.LineHeight * mTextScale * mText.Count);
          
            if (height > this.Height)
            {
                if (mScrollBarY == null)
                {
                    // The bar sits on the right edge, one GeneralElementSize wide and the full
                    // height of the widget.
                    mScrollBarY = new ScrollBarY(Manager, this, new System.Drawing.Rectangle(this.Width - Manager.GeneralElementSize, 0, Manager.GeneralElementSize, this.Height));
                    mScrollBarY.AnchorH = AnchorH.Right;
                    mScrollBarY.AnchorV = AnchorV.Fill;
                    // Bottom-up lists start scrolled to the end and others start at the top. The
                    // position is set only when the bar is first created.
                    if (mBottomUp)
                        mScrollBarY.Scroll(1.0f);
                    else
                        mScrollBarY.Scroll(0.0f);                    

                    AddWidget(mScrollBarY);
                }

                mScrollBarY.DataHeight = height;
            }
            else
            {
                if (mScrollBarY != null)
                {
                    RemoveWidget(mScrollBarY);
                    mScrollBarY = null;
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
            if (Mask)
                StartMask();

            ColorF colour = TextColour;
            // colour is a copy of the struct, so scaling its alpha leaves TextColour unchanged.
            colour.A *= DrawAlpha;

            Vector2i sizeOfText = new Vector2i(0, 0);
            int y = 0, inc = 1;
            // Without a scroll bar, a bottom-up list puts the last string on the bottom line and
            // steps upward (inc −1).
            if (mBottomUp && mScrollBarY == null)
            {     
                inc = -1;
                y = Height - (int)((float)Manager.Font.LineHeight * mTextScale);
            }

           
            int x = this.WorldPosition.X + mOffset.X;
            int tempY;
            
            System.Drawing.Rectangle newRect = this.WorldRect;

            int scrollbarOffset = 0;
            float LineHeight = ((float)Manager.Font.LineHeight * mTextScale);

            if (mScrollBarY != null)
            {
                // The first visible index is ceil(StartY / LineHeight). For example, StartY 30 and
                // LineHeight 12 give 3.
                scrollbarOffset = (int)Math.Ceiling((float)mScrollBarY.StartY / LineHeight);
            }

            int current = scrollbarOffset;
            // With a scroll bar, a bottom-up list still draws downward from the scrolled index.
            // Only without a bar does it start from the last string.
            if (mBottomUp)
                if (mScrollBarY != null)
                    current = scrollbarOffset;
                else
                    current = mText.Count - 1;
            // The number of lines that fit, truncated: Height 100 and LineHeight 12 give 8.
            int counter = (int)((float)Height / LineHeight);
            int XYZ = current;
            // The loop stops at counter, or when the index leaves the list in either direction.
            for (int i = 0; i < counter && XYZ < mText.Count && XYZ >= 0; i++)
            {
                string tstr = mText[XYZ];
                if (tstr != null)
                {
                        tempY = y + mOffset.Y;
                        sizeOfText.X = mOffset.X;
                        sizeOfText.Y = tempY;

                        if (tempY >= 0)
                        {
                            ProcessDrawItem(XYZ, y);
                            if (mWordWrap)
                            {
                                // Word-wrapped text is laid out within the whole WorldRect. The Y
                                // that PrintString returns is added to y on top of the normal line
                                // step.
                                sizeOfText = Manager.Font.PrintString(tstr, newRect, sizeOfText, colour.GetColor(), mTextScale);
                            }
                            else
                            {
                                sizeOfText = Manager.Font.PrintString(tstr, newRect.X + sizeOfText.X, newRect.Y + sizeOfText.Y, colour.GetColor(), mTextScale);
                            }

                            y += sizeOfText.Y * inc;
                        }
                        else
                        {
                            // A line skipped above the top edge does not count among those that fit.
                            counter++;
                        }
                }

                // Each line then moves y by the scaled line height plus LineSpacing, truncated to
                // int, in the direction given by inc. Null entries move it too.
                y += (int)((float)Manager.Font.LineHeight * mTextScale + LineSpacing) * inc;
                XYZ += inc;
            }

            if (Mask)
                EndMask();
        }

        /// <summary>
        /// Hook called just before each visible line is drawn. item is the index into mText, and y
        /// the line's position before the offset is added.
        /// </summary>
        protected virtual void ProcessDrawItem(int item, int y)
        {
        }
    }
}
