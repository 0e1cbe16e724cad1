/*
 * A horizontal scroll bar laid out in local pixels as a square left button, a track and a square
 * right button, the buttons each Height wide. mXPos is the thumb's offset inside the track, and
 * the thumb's width follows the ratio of visible width to DataWidth. Clicks and drags move mXPos,
 * CheckXPos keeps it in range, and StartX and AbsoluteX map it back to data coordinates.
 * Recalibrate must run after DataWidth or the width changes; the DataWidth setter and
 * ReceiveMessage both call it.
 */
using System;
using System.Linq;
using Tao.OpenGl;
using System.Drawing;
using Jalromex.Input;
using Jalromex.Core;

namespace Jalromex.UI
{
    public class ScrollBarX : Widget
    {
        /// <summary>
        /// Thumb width in pixels; never below 6 when DataWidth exceeds the visible width.
        /// </summary>
        private int mScrollButtonSize;
        /// <summary>
        /// CheckXPos keeps this in 0..ScrollBarRegionWidth minus the thumb width.
        /// </summary>
        private int mXPos;
        /// <summary>
        /// The offset from mouse X to the thumb position at grab time, so dragging keeps the
        /// grabbed point under the cursor.
        /// </summary>
        private int mXGrabRecord;
        private int mDataWidth = 0;

        /// <summary>
        /// Set by a press inside the bar and cleared only when the left button is up. While it is
        /// set, HandleInput claims the input, so a drag continues even when the pointer leaves the
        /// bar.
        /// </summary>
        private bool mDebounce = false;

        bool mLeftPressed = false;
        bool mRightPressed = false;
        bool mScrollerPressed = false;

        public ScrollBarX(UI manager, Widget parent, Rectangle localRect) : base(manager, parent, localRect)
        {
            // DataWidth starts equal to the track width, which is not more than the visible width,
            // so Recalibrate makes the thumb fill the track until DataWidth is set.
            Height = manager.GeneralElementSize;
            mDataWidth = Width - (Height * 2);
            Recalibrate();
            Name = "ScrollBarX";
        }

        // Width of data the scrollbar is controlling
        public int DataWidth
        {
           get
           {
              return mDataWidth;
           }
           set
           {
               mDataWidth = value;
               Recalibrate();
           }
        }


        // Actual 0 - Datawidth where 0 is left of scrollbar as possible if git is right most.
        public int StartX
        {
            get
            {
                // Example: width 200 and Height 20 give a 160-pixel track, and DataWidth 800 gives
                // a 40-pixel thumb. At mXPos 60, StartX is 60/160 of 820, which is 307.
                float percent =  (float)mXPos / (float)ScrollBarRegionWidth;
                float total = (float)DataWidth + Height;
                return (int)(total * percent);
            }
        }

        // Actual 0 - DataWidth where 0 is left most git and DataWidth right most git
        public int AbsoluteX
        {
            get
            {
                // Same example: the travel is 160 minus 40, or 120, so mXPos 60 gives 400 and the
                // end stop 120 gives 800. When the thumb fills the track the travel is 0, and 0 is
                // returned instead of dividing.
                int range = ScrollBarRegionWidth - mScrollButtonSize;
                if (range == 0) return 0;
                float percent = (float)mXPos / (float)range;
                float total = (float)DataWidth;
                return (int)(total * percent);
            }
        }


        private int ScrollBarRegionWidth
        {
            get
            {
                return VisibleWidth - (Height * 2);
            }
        }

        private int VisibleWidth
        {
            get
            {
                return LocalRect.Width;
            }
        }

        private Rectangle mLeftButtonRect
        {
            get
            {
                // The button and thumb rectangles are in local coordinates; callers add
                // WorldPosition before hit tests or drawing.
                return new Rectangle(0, 0, Height, Height);
            }
        }

        private Rectangle mRightButtonRect
        {
            get
            {
                return new Rectangle(LocalRect.Width - Height, 0, Height, Height);                
            }
        }
        
        private Rectangle mScrollerButtonRect
        {
            get
            {
                return new Rectangle(Height + mXPos, 0, mScrollButtonSize, Height);
            }
        }

        private Rectangle mScrollerRegion
        {
            get
            {
                // Widened by one pixel on each side so it overlaps the button edges.
                return new Rectangle(Height-1, 0, ScrollBarRegionWidth+2, Height);
            }
        }

        public void Scroll(float percent)
        {
            // percent 0..1 spans the thumb's travel. Values outside that range are clamped by
            // CheckXPos.
            // Rounded to the nearest pixel, so a value AbsoluteX read off the bar scrolls back to
            // the same pixel.
            mXPos = (int)Math.Round((ScrollBarRegionWidth - mScrollButtonSize) * percent);
            CheckXPos();
        }

        public void Scroll(int pixels)
        {
            // The pixels here are the thumb's offset in the track, not data units, and are clamped
            // the same way.
            mXPos = pixels;
            CheckXPos();
        }

        public void Recalibrate()
        {
            // Example: a visible width of 200 and a 160-pixel track with DataWidth 2000 give a
            // 16-pixel thumb; DataWidth 10000 would give 3, which is raised to 6. If the thumb
            // then overruns the track end, mXPos is pulled back.
            if (DataWidth > VisibleWidth)
            {
                mScrollButtonSize = (int)((float)VisibleWidth / ((float)DataWidth) * ScrollBarRegionWidth);
                if (mScrollButtonSize < 6) mScrollButtonSize = 6;
                if (mXPos + mScrollButtonSize > ScrollBarRegionWidth)
                {
                    mXPos = ScrollBarRegionWidth - mScrollButtonSize;
                }
            }
            else
            {
                // No scrolling is needed, so the thumb fills the track and sits at 0.
                mXPos = 0;
                mScrollButtonSize = ScrollBarRegionWidth;
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool value = base.HandleInput(keys, mouse);

            // Hidden is checked after base.HandleInput, so the base handling still runs for a
            // hidden bar.
            if (Hidden) return false;

            // When the base has consumed the input, the bar ignores it this frame.
            if (!value)
            {

                if (!mouse.LButtonHeld)
                {
                    mLeftPressed = false;
                    mRightPressed = false;
                    mScrollerPressed = false;
                    mDebounce = false;
                }

                if (mouse.LButtonJustPressed && Contains(mouse.Position))
                {
                    // Only the first press since the last release tests the buttons. Each arrow
                    // click therefore moves the thumb 10 pixels once, and holding the button does
                    // not repeat.
                    if (!mDebounce)
                    {
                        mDebounce = true;

                        // Check way back button clicked
                        Rectangle temp = mLeftButtonRect;
                        temp.X += WorldPosition.X;
                        temp.Y += WorldPosition.Y;
                        if (temp.Contains((Point)mouse.Position))
                        {
                            mLeftPressed = true;
                            mXPos -= 10;
                        }

                        // Check way forward button clicked
                        temp = mRightButtonRect;
                        temp.X += WorldPosition.X;
                        temp.Y += WorldPosition.Y;
                        if (temp.Contains((Point)mouse.Position))
                        {
                            mRightPressed = true;
                            mXPos += 10;
                        }

                        // Check if scroller button clicked
                        temp = mScrollerButtonRect;
                        temp.X += WorldPosition.X;
                        temp.Y += WorldPosition.Y;
                        if (temp.Contains((Point)mouse.Position))
                        {
                            mScrollerPressed = true;
                            // Example: mXPos 60 with the mouse at 300 records -240; moving the
                            // mouse to 330 then puts the thumb at 90.
                            mXGrabRecord = mXPos - mouse.X;
                        }
                    }

                    value = true;
                }

                if (mScrollerPressed)
                {
                    mXPos = mouse.X + mXGrabRecord;
                }

                if (mDebounce) value = true;
                // Clamps after every arrow step or drag, so overshooting either end stops at that
                // end.
                CheckXPos();
                
            }

            return value;
        }


        private void CheckXPos()
        {
            if (mXPos < 0)
            {
                mXPos = 0;
            }
            if (mXPos + mScrollButtonSize > ScrollBarRegionWidth)
            {
                mXPos = ScrollBarRegionWidth - mScrollButtonSize;
            }
        }

        public override void Update()
        {
            base.Update();
            // Also clamped every frame, which catches size changes that moved the end stop.
            CheckXPos();
        }

        public override void Draw()
        {
            base.Draw();
            if (Hidden) return;

            // With depth testing off, later pieces paint over earlier ones by draw order alone:
            // the buttons, then the track at a quarter of the window colour's brightness, then the
            // thumb on top. The pressed flags swap in the pressed image.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            ColorF myColour = Manager.WindowColour;
            myColour.A *= DrawAlpha;


            // Draw way back button
            Rectangle temp = mLeftButtonRect;
            temp.X += WorldPosition.X;
            temp.Y += WorldPosition.Y;
            if (!mLeftPressed) { Manager.BaseButtonImage.DrawInside(temp, myColour); }
            else { Manager.BaseButtonPressedImage.DrawInside(temp, myColour); }

            // Draw way forward button
            temp = mRightButtonRect;
            temp.X += WorldPosition.X;
            temp.Y += WorldPosition.Y;
            if (!mRightPressed) { Manager.BaseButtonImage.DrawInside(temp, myColour); }
            else { Manager.BaseButtonPressedImage.DrawInside(temp, myColour); }

            // Draw Scroller region.
            temp = mScrollerRegion;
            temp.X += WorldPosition.X;
            temp.Y += WorldPosition.Y;
            Manager.BaseButtonPressedImage.DrawInside(temp, new ColorF(myColour.R/4, myColour.G/4, myColour.B/4, myColour.A));

            // Draw Scroller Element
            temp = mScrollerButtonRect;
            temp.X += WorldPosition.X;
            temp.Y += WorldPosition.Y;
            if (!mScrollerPressed) { Manager.BaseButtonImage.DrawInside(temp, myColour); }
            else { Manager.BaseButtonPressedImage.DrawInside(temp, myColour); }


        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            bool b = base.ReceiveMessage(SourceWidget, message);
            // Recalibrates after every message, since the thumb size and end stop depend on the
            // current width.
            Recalibrate();
            return b;
        }

       
    }
}
