/*
 * Tracks the mouse as two snapshots, the previous frame and the current one, so callers can read
 * position, deltas and button edges. Update must run once per frame. It copies Current into
 * Previous, moves wheel notches gathered by the SDL button-down handler into Current, then polls
 * SDL for position and buttons. MouseStateSlice offers the same edge and delta reads on a value
 * copy, while the recorder's own WheelUp and WheelDown clear the flag as they report it. WarpMouse
 * and FlushButtonData edit both snapshots so the next reads show no jump, or no release edge.
 */
namespace Jalromex.Input
{
    using System;
    using Jalromex.Core;
    using Jalromex.Maths;

    /// <summary>
    /// A value type: a copy taken by GetState keeps its own Previous and Current, and edge tests
    /// compare the two.
    /// </summary>
    public struct MouseStateSlice
    {
        public MouseState Previous;
        public MouseState Current;

        public int X
        {
            get { return Current.X; }
            set { Current.X = value; }
        }

        public int Y
        {
            get { return Current.Y; }
            set { Current.Y = value; }
        }

        public int XPrev
        {
            get { return Previous.X; }
        }

        public int YPrev
        {
            get { return Previous.Y; }
        }

        /// <summary>
        /// Same value as XPrev; likewise PrevY matches YPrev, and DeltaX/DeltaY match
        /// XDelta/YDelta.
        /// </summary>
        public int PrevX
        {
            get { return Previous.X; }
        }

        public int PrevY
        {
            get { return Previous.Y; }
        }

        public int XDelta
        {
            get { return Current.X - Previous.X; }
        }

        public int YDelta
        {
            get { return Current.Y - Previous.Y; }
        }

        public int DeltaX
        {
            get { return Current.X - Previous.X; }
        }

        public int DeltaY
        {
            get { return Current.Y - Previous.Y; }
        }

        public bool LButtonHeld
        {
            get { return Current.LButtonDown; }
        }

        public bool MButtonHeld
        {
            get { return Current.MButtonDown; }
        }

        public bool RButtonHeld
        {
            get { return Current.RButtonDown; }
        }

        /// <summary>
        /// True only on the frame the button goes down: Previous false and Current true.
        /// </summary>
        public bool LButtonJustPressed
        {
            get { return Current.LButtonDown && !Previous.LButtonDown; }
        }

        public bool MButtonJustPressed
        {
            get { return Current.MButtonDown && !Previous.MButtonDown; }
        }

        public bool RButtonJustPressed
        {
            get { return Current.RButtonDown && !Previous.RButtonDown; }
        }

        /// <summary>
        /// True only on the frame the button comes up: Previous true and Current false.
        /// </summary>
        public bool LButtonJustReleased
        {
            get { return Previous.LButtonDown && !Current.LButtonDown; }
        }

        public bool MButtonJustReleased
        {
            get { return Previous.MButtonDown && !Current.MButtonDown; }
        }

        public bool RButtonJustReleased
        {
            get { return Previous.RButtonDown && !Current.RButtonDown; }
        }

        /// <summary>
        /// Reading this on a copy does not clear the flag, unlike the recorder's WheelUp.
        /// </summary>
        public bool WheelUp
        {
            get { return Current.WheelUp; }
        }

        public bool WheelDown
        {
            get { return Current.WheelDown; }
        }
    }

    /// <summary>
    /// Stores mouse position data for the frame just prior and the current state.
    /// </summary>
    public class MouseStateRecorder
    {
        /// <summary>
        /// Kept as a field so its nested Current and Previous can be changed in place; through a
        /// property each change would hit a copy.
        /// </summary>
        private MouseStateSlice mState;
        /// <summary>
        /// Wheel notches seen since the last Update.
        /// </summary>
        private bool mWheelDown, mWheelUp;

        public MouseStateSlice GetState()
        {
            // Returns a copy; changes made to it do not reach the recorder.
            return this.mState;
        }
        
        public MouseStateRecorder()
        {
            // Polls once and copies into Previous, so the first frame reports zero movement and no
            // press edge, even if a button is already held.
            this.UpdateCurrentState();
            mState.Current.WheelDown = false;
            mState.Current.WheelUp = false;
            mState.Previous = mState.Current;

            // SDL reports wheel notches as button presses, so only the down event is needed to
            // catch them.
            SdlDotNet.Core.Events.MouseButtonDown += new EventHandler<SdlDotNet.Input.MouseButtonEventArgs>(this.MouseButtonDown);
            SdlDotNet.Core.Events.MouseButtonUp += new EventHandler<SdlDotNet.Input.MouseButtonEventArgs>(this.MouseButtonUp);
        }

        private void UpdateCurrentState()
        {
            this.mState.Current.X = SdlDotNet.Input.Mouse.MousePosition.X;
            this.mState.Current.Y = SdlDotNet.Input.Mouse.MousePosition.Y;
            this.mState.Current.LButtonDown = SdlDotNet.Input.Mouse.IsButtonPressed(SdlDotNet.Input.MouseButton.PrimaryButton);
            this.mState.Current.MButtonDown = SdlDotNet.Input.Mouse.IsButtonPressed(SdlDotNet.Input.MouseButton.MiddleButton);
            this.mState.Current.RButtonDown = SdlDotNet.Input.Mouse.IsButtonPressed(SdlDotNet.Input.MouseButton.SecondaryButton);
        }

        private void MouseButtonDown(object sender, SdlDotNet.Input.MouseButtonEventArgs args)
        {
            if (args.ButtonPressed)
            {
                // The flags only latch to true here; Update clears them after moving them into
                // Current, so several notches between updates count as one.
                if (args.Button == SdlDotNet.Input.MouseButton.WheelDown)
                {
                    this.mWheelDown = true;
                }
                else if (args.Button == SdlDotNet.Input.MouseButton.WheelUp)
                {
                    this.mWheelUp = true;
                }
            }
        }

        private void MouseButtonUp(object sender, SdlDotNet.Input.MouseButtonEventArgs args)
        {
        }

        public void Update()
        {
            // Previous must be copied before polling; a wheel notch counts for one frame.
            this.mState.Previous = this.mState.Current;
            // Example: a notch during frame N sets mWheelUp; the next Update moves it into
            // Current, where it stays until the Update after that.
            this.mState.Current.WheelDown = this.mWheelDown;
            this.mState.Current.WheelUp = this.mWheelUp;
            this.mWheelDown = this.mWheelUp = false;
            this.UpdateCurrentState();
        }

        public int X
        {
            get { return this.mState.Current.X; }
            // Changes only the recorded position, not the pointer; WarpMouse moves the pointer
            // itself.
            set { this.mState.Current.X = value; }
        }

        public int Y
        {
            get { return this.mState.Current.Y; }
            set { this.mState.Current.Y = value; }
        }

        public int XPrev
        {
            get { return this.mState.Previous.X; }
        }

        public int YPrev
        {
            get { return this.mState.Previous.Y; }
        }

        public int PrevX
        {
            get { return this.mState.Previous.X; }
        }

        public int PrevY
        {
            get { return this.mState.Previous.Y; }
        }

        public bool LButtonHeld
        {
            get { return this.mState.Current.LButtonDown; }
        }

        public bool MButtonHeld
        {
            get { return this.mState.Current.MButtonDown; }
        }

        public bool RButtonHeld
        {
            get { return mState.Current.RButtonDown; }
        }

        public bool LButtonJustPressed
        {
            get { return this.mState.Current.LButtonDown && !this.mState.Previous.LButtonDown; }
        }

        public bool MButtonJustPressed
        {
            get { return this.mState.Current.MButtonDown && !this.mState.Previous.MButtonDown; }
        }

        public bool RButtonJustPressed
        {
            get { return this.mState.Current.RButtonDown && !this.mState.Previous.RButtonDown; }
        }

        public bool LButtonJustReleased
        {
            get { return this.mState.Previous.LButtonDown && !this.mState.Current.LButtonDown; }
        }

        public bool MButtonJustReleased
        {
            get { return this.mState.Previous.MButtonDown && !this.mState.Current.MButtonDown; }
        }

        public bool RButtonJustReleased
        {
            get { return this.mState.Previous.RButtonDown && !this.mState.Current.RButtonDown; }
        }
        
        public bool WheelUp
        {
            get
            {
                // Reading consumes the notch: the first read returns true and clears it, so a
                // second reader in the same frame sees false.
                if (this.mState.Current.WheelUp)
                {
                    this.mState.Current.WheelUp = false;
                    return true;
                }
                else return false;
            }
        }

        public bool WheelDown
        {
            get
            {
                if (this.mState.Current.WheelDown)
                {
                    this.mState.Current.WheelDown = false;
                    return true;
                }
                else return false;
            }
        }

        public Vector2i Position
        {
            get { return new Vector2i(this.X, this.Y); }
            set
            {
                this.X = value.X;
                this.Y = value.Y;
            }
        }

        public Vector2i Movement
        {
            // Example: X 120 and XPrev 100 give a movement of 20 on X.
            get { return new Vector2i(this.X - this.XPrev, this.Y - this.YPrev); }
        }

        /// <summary>
        /// Clear all button data in the map.
        /// </summary>
        public void FlushButtonData()
        {
            // A button still held after a flush shows up again as just pressed: the next Update
            // copies false into Previous and polls true into Current.
            this.mState.Previous.LButtonDown = false;
            this.mState.Previous.MButtonDown = false;
            this.mState.Previous.RButtonDown = false;
            this.mState.Previous.WheelDown = false;
            this.mState.Previous.WheelUp = false;

            this.mState.Current.LButtonDown = false;
            this.mState.Current.MButtonDown = false;
            this.mState.Current.RButtonDown = false;
            this.mState.Current.WheelDown = false;
            this.mState.Current.WheelUp = false;
        }

        /// <summary>
        /// Actually move the physical position of the mouse
        /// </summary>
        public void WarpMouse(int x, int y)
        {
            // Previous is set to the new point as well, so Movement reads (0, 0) until the next
            // Update instead of the whole warp distance.
            SdlDotNet.Input.Mouse.MousePosition = new System.Drawing.Point(x, y);
            this.Position = new Vector2i(x, y);

            // prevent a best approximation jump
            this.mState.Previous.X = this.X = x;
            this.mState.Previous.Y = this.Y = y;
        }
    }
}
