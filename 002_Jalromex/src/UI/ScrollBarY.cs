/*
 * A vertical scroll bar widget with an up button, a down button and a draggable scroller. mYPos is
 * the scroller's pixel offset within the track, which is the widget height minus the two square
 * buttons. Scroll, ScrollUp, ScrollDown, dragging and Update all clamp that offset through
 * CheckYPos. Recalibrate sizes the scroller from the ratio of visible height to DataHeight. It
 * runs when DataHeight is set or when a message arrives. StartY turns the scroller position into a
 * content offset. Parts are laid out in local coordinates and shifted by WorldPosition for hit
 * tests and drawing.
 */
#region Using Statements
using System;
using System.Drawing;
using Tao.OpenGl;
using Jalromex;
using Jalromex.Core;
using Jalromex.Input;
using Jalromex.UI;
#endregion

namespace Jalromex.UI
{
    public class ScrollBarY : Widget
    {
        /// <summary>
        /// Total content height in pixels. The constructor starts it at the track height, so the
        /// content initially fits.
        /// </summary>
        private int mDataHeight = 0;
        /// <summary>
        /// Scroller length in pixels. When the content overflows it is at least 6, otherwise it
        /// fills the whole track.
        /// </summary>
        private int mScrollButtonSize;
        /// <summary>
        /// Scroller offset from the top of the track, kept within 0 to track minus scroller.
        /// </summary>
        private int mYPos;
        /// <summary>
        /// Set by the press that starts a click and cleared only when the left button is released.
        /// Holding the button keeps input consumed without triggering the buttons again.
        /// </summary>
        private bool mDebounce = false;
        private bool mUpPressed = false;
        private bool mDownPressed = false;
        private bool mScrollerPressed = false;
        /// <summary>
        /// Gap between the scroller offset and the mouse Y at the moment of grabbing. It keeps the
        /// scroller from jumping when a drag starts.
        /// </summary>
        private int mYGrabRecord;

        public ScrollBarY(UI manager, Widget parent, System.Drawing.Rectangle localRect)
            : base(manager, parent, localRect)
        {
            // Width must be set before the track height is derived from it. Example: height 200
            // and element size 16 give DataHeight 168.
            Width = manager.GeneralElementSize;
            mDataHeight = localRect.Height - Width * 2;
            Recalibrate();
            Name = "ScrollBarY";
        }

        public int DataHeight
        {
            get { return mDataHeight; }
            set { mDataHeight = value; Recalibrate(); }
        }

        public int StartY
        {
            get
            {
                // Maps scroller position to content offset. Example: track 200, mYPos 50,
                // DataHeight 390 gives 0.25 * 400 = 100. The extra 10 adds headroom past
                // DataHeight. A scroller enlarged to its minimum size maps its free travel onto
                // the content above the last VisibleHeight, so at the bottom it reaches the end.
                float fBarPercent = (float)mYPos/ScrollBarRegionHeight;
                float fDataHeight = DataHeight + 10;
                if (DataHeight > VisibleHeight && ScrollBarRegionHeight > mScrollButtonSize
                    && mScrollButtonSize > (float)VisibleHeight / DataHeight * ScrollBarRegionHeight)
                {
                    fBarPercent = (float)mYPos/(ScrollBarRegionHeight - mScrollButtonSize);
                    fDataHeight -= VisibleHeight;
                }
                return (int)(fDataHeight * fBarPercent);
            }
        }

        private int ScrollBarRegionHeight
        {
            get { return VisibleHeight - 2*Width; }
        }

        private int VisibleHeight
        {
            get { return LocalRect.Height; }
        }

        private System.Drawing.Rectangle mUpButtonRect
        {
            get
            {   return new System.Drawing.Rectangle(0, 0, Width, Width); }
        }

        private System.Drawing.Rectangle mDownButtonRect
        {
            get
            {   return new System.Drawing.Rectangle(0, LocalRect.Height - Width, Width, Width); }
        }

        private System.Drawing.Rectangle mScrollerButtonRect
        {
            get { return new System.Drawing.Rectangle(0, Width+mYPos, Width, mScrollButtonSize); }
        }

        private Rectangle mScrollerRegion
        {
            get {   return new Rectangle(0, Width-1, Width, ScrollBarRegionHeight+2); }
        }

        public void Scroll(float percent)
        {
            // Maps percent onto the scroller's free travel. Example: track 168, scroller 42 and
            // 0.5 give mYPos 63.
            mYPos = (int)((ScrollBarRegionHeight - mScrollButtonSize) * percent);
            CheckYPos();
        }
        public void Scroll(int pixels)
        {
            mYPos = pixels;
            CheckYPos();
        }

        //Makes sure the scroll-bar is the right size and position,
        //in case of huge content or externally changed values
        public void Recalibrate()
        {
            if (DataHeight > VisibleHeight)
            {
                // Example: visible 200, data 800 and track 168 give 0.25 * 168 = 42 pixels.
                mScrollButtonSize = (int)(((float)VisibleHeight / DataHeight) * ScrollBarRegionHeight);

                // The 6-pixel minimum keeps very long content from shrinking the scroller until it
                // can't be grabbed.
                if (mScrollButtonSize < 6)
                    mScrollButtonSize = 6;

                // A larger scroller may now run past the bottom of the track, so it is pulled back
                // up.
                if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
                {
                    mYPos = ScrollBarRegionHeight - mScrollButtonSize;
                }
            }
            else
            {
                // When the content fits, the scroller fills the track and cannot move.
                mYPos = 0;
                mScrollButtonSize = ScrollBarRegionHeight;
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // The base widget gets first chance at the input. The scroll bar acts only if that
            // input was not consumed.
            bool bConsumed = base.HandleInput(keys, mouse);

            if (!bConsumed)
            {
                // Releasing the button ends every press and drag at once.
                if (!mouse.LButtonHeld)
                {
                    mUpPressed = false;
                    mDownPressed = false;
                    mScrollerPressed = false;
                    mDebounce = false;
                }

                if (mouse.LButtonJustPressed && Contains(mouse.Position))
                {
                    if (!mDebounce)
                    {
                        mDebounce = true;
                        System.Drawing.Rectangle checkRect = mUpButtonRect;
                        // The button rectangles are local, so they are offset into world space
                        // before being compared with the mouse position.
                        checkRect.X += WorldPosition.X; checkRect.Y += WorldPosition.Y;
                        if (checkRect.Contains((System.Drawing.Point)mouse.Position))
                        {
                            mUpPressed = true;
                            ScrollUp();
                        }

                        checkRect = mDownButtonRect;
                        checkRect.X += WorldPosition.X; checkRect.Y += WorldPosition.Y;
                        if (checkRect.Contains((System.Drawing.Point)mouse.Position))
                        {
                            mDownPressed = true;
                            ScrollDown();
                        }

                        checkRect = mScrollerButtonRect;
                        checkRect.X += WorldPosition.X; checkRect.Y += WorldPosition.Y;
                        if (checkRect.Contains((System.Drawing.Point)mouse.Position))
                        {
                            mScrollerPressed = true;
                            mYGrabRecord = mYPos - mouse.Y;
                        }
                    }
                    // A press anywhere inside the widget is consumed, even one on the track
                    // outside the scroller.
                    bConsumed = true;
                }

                // Dragging follows mouse Y every frame while the button is held, even outside the
                // widget, because no Contains check applies here.
                if (mScrollerPressed)
                {
                    mYPos = mouse.Y + mYGrabRecord;
                    CheckYPos();
                }

                if (mDebounce)
                    bConsumed = true;
            }
            return bConsumed;
        }

        public void ScrollDown()
        {
            ScrollDown(10);
        }

        public void ScrollDown(int amount)
        {
            mYPos += amount;
            CheckYPos();
        }

        public void ScrollUp()
        {
            ScrollUp(10);
        }

        public void ScrollUp(int amount)
        {
            mYPos -= amount;
            CheckYPos();
        }

        private void CheckYPos()
        {
            if (mYPos < 0)
            {   mYPos = 0; }

            if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
            {   mYPos = ScrollBarRegionHeight - mScrollButtonSize; }
        }

        public override void Update()
        {
            base.Update();
            // Clamps each frame in case the size or DataHeight changed since the last move.
            CheckYPos();
        }

        public override void Draw()
        {
            base.Draw();
            // With depth testing off, later quads are drawn over earlier ones, so the scroller
            // appears above the track.
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            ColorF drawColor = Manager.WindowColour;
            // Scales the window colour's alpha by the widget's fade.
            drawColor.A *= DrawAlpha;

            //Up button
            Rectangle drawRect = mUpButtonRect;
            drawRect.X += WorldPosition.X; drawRect.Y += WorldPosition.Y;
            if (!mUpPressed)
            {   Manager.BaseButtonImage.DrawInside(drawRect, drawColor); }
            else
            {   Manager.BaseButtonPressedImage.DrawInside(drawRect, drawColor); }

            //Down button
            drawRect = mDownButtonRect;
            drawRect.X += WorldPosition.X; drawRect.Y += WorldPosition.Y;
            if (!mDownPressed)
            {   Manager.BaseButtonImage.DrawInside(drawRect, drawColor); }
            else
            {   Manager.BaseButtonPressedImage.DrawInside(drawRect, drawColor); }

            //Draw scroll-region
            drawRect = mScrollerRegion;
            drawRect.X += WorldPosition.X; drawRect.Y += WorldPosition.Y;
            // The track uses the pressed image at a quarter of the brightness, and it is drawn
            // before the scroller so that it sits underneath.
            Manager.BaseButtonPressedImage.DrawInside(drawRect, new ColorF(drawColor.R / 4, drawColor.G / 4, drawColor.B / 4, drawColor.A));


            //Draw scroller button
            drawRect = mScrollerButtonRect;
            drawRect.X += WorldPosition.X; drawRect.Y += WorldPosition.Y;
            if (!mScrollerPressed)
            {   Manager.BaseButtonImage.DrawInside(drawRect, drawColor); }
            else
            {   Manager.BaseButtonPressedImage.DrawInside(drawRect, drawColor); }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            bool retVal = base.ReceiveMessage(SourceWidget, message);

            // Recalibrates after every message, whatever the base returns.
            Recalibrate();

            return retVal;
        }

    }
}
