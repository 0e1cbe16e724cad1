/*
 * Wraps one XInput pad slot and keeps two snapshots: the state from the latest Update and the one
 * before it. Held queries and stick values read the latest state, while the just-pressed and
 * just-released queries compare the two snapshots. Update must therefore run once per frame before
 * any query; a second call in the same frame would erase an edge. Sticks can also act as digital
 * directions by crossing the dead zone on one axis, and Available is false whenever the latest
 * poll returned null.
 */
using System;
using XInputDotNET;

namespace Jalromex.Input
{
    public class Controller360
    {
        /// <summary>
        /// When passed to ButtonHeld or the edge tests, this mask matches any of the bits it sets.
        /// </summary>
        public const int BTN_ANY = 0xF3FF;

        /// <summary>
        /// Both dead-zone fields are in raw stick units, not 0..1. The squared form lets the stick
        /// tests compare squared length without taking a square root.
        /// </summary>
        private float mDeadZone = 0.0f;
        private float mDeadZoneSq = 0.0f;
        
        private int mIndex = 0;

        private GamePad mPad = new GamePad();
        private GamePad mPadPrev = new GamePad();


        public float DeadZone
        {
            get
            {
                return mDeadZone;
            }
            // Takes a 0..1 fraction of full deflection: 0.5 stores 16383.5 and its square, about
            // 2.68e8. The getter returns the scaled value, so reading back after setting 0.5 gives
            // 16383.5.
            set
            {
               mDeadZone = value * (float)Int16.MaxValue;
               mDeadZoneSq = value*value * (float)Int16.MaxValue * (float)Int16.MaxValue;
            }
        }

        public int PlayerIndex
        {
            get
            {
                return mIndex;
            }
            // Values are clamped to slots 0..3: 7 becomes 3 and -1 becomes 0.
            set
            {
                mIndex = value;
                if (mIndex > 3) mIndex = 3;
                if (mIndex < 0) mIndex = 0;
            }
        }


        public Controller360(int playerIndex)
        {
            // Update is called twice so that both snapshots hold a real poll. A button already
            // down at creation is then seen as held but not as just pressed.
            DeadZone = 0.5f;
            PlayerIndex = playerIndex;
            Update();
            Update();
        }



        public bool Available
        {
            get 
            {
                return mPad != null;
            }
        }

        public void Update()
        {
            // The old current state becomes the previous one. A null current state is replaced
            // with a default GamePad so that reads of the previous state never hit null.
            mPadPrev = (mPad != null) ? mPad : new GamePad();
            mPad = XInput.GetPadState(PlayerIndex);
        }




        public bool LeftStickInDeadZone
        {
            get
            {
                if (!Available) return true;
                // Circular dead zone. Example with dead zone 0.5: a stick at (12000, 12000) has a
                // squared length of 2.88e8, above 2.68e8, so it counts as outside even though each
                // axis alone is under 16383.5.
                return ( ((mPad.sThumbLX * mPad.sThumbLX) + (mPad.sThumbLY*mPad.sThumbLY)) < mDeadZoneSq);
            }
        }



        public bool RightStickInDeadZone
        {
            get
            {
                if (!Available) return true;
                return (((mPad.sThumbRX * mPad.sThumbRX) + (mPad.sThumbRY * mPad.sThumbRY)) < mDeadZoneSq);
            }
        }






        public float LeftStickX
        {
            get
            {
                if (!Available) return 0;
                // Scaled by Int16.MaxValue to roughly -1..1. No dead zone is applied here; callers
                // filter with the InDeadZone properties.
                float value = ((float)mPad.sThumbLX / (float)Int16.MaxValue);
                return value;
            }
        }

        public float LeftStickY
        {
            get
            {
                if (!Available) return 0;
                float value = ((float)mPad.sThumbLY / (float)Int16.MaxValue);
                return value;
            }
        }

        public float RightStickX
        {
            get
            {
                if (!Available) return 0;
                float value = ((float)mPad.sThumbRX / (float)Int16.MaxValue);
                return value;
            }
        }

        public float RightStickY
        {
            get
            {
                if (!Available) return 0;
                float value = ((float)mPad.sThumbRY / (float)Int16.MaxValue);
                return value;
            }
        }








        public bool ButtonHeld(int button)
        {
            if (!Available) return false;
            // True if any bit in the mask is set, so a multi-bit mask such as BTN_ANY reports any
            // of its buttons.
            return ((mPad.wButtons & button) != 0);
        }

        public bool ButtonJustPressed(int button)
        {
            if (!Available) return false;
            bool cur = ((mPad.wButtons & button) != 0);
            bool prev = ((mPadPrev.wButtons & button) != 0);
            // True only for the one Update in which the mask went from no bits set to some bit
            // set.
            return (cur == true && prev == false);
        }

        public bool ButtonJustReleased(int button)
        {
            if (!Available) return false;
            bool cur = ((mPad.wButtons & button) != 0);
            bool prev = ((mPadPrev.wButtons & button) != 0);
            // Mirror of ButtonJustPressed: some bit was set in the previous state and none is set
            // now.
            return (cur == false && prev == true);
        }


        public bool ButtonAJustPressed
        {
            // Each of these properties passes one wButtons bit to ButtonJustPressed. The Released
            // and Held groups below use the same bit for each button.
            get { return ButtonJustPressed(0x1000); }
        }

        public bool ButtonBJustPressed
        {
            get { return ButtonJustPressed(0x2000); }
        }

        public bool ButtonXJustPressed
        {
            get { return ButtonJustPressed(0x4000); }
        }

        public bool ButtonYJustPressed
        {
            get { return ButtonJustPressed(0x8000); }
        }

        public bool ButtonStartJustPressed
        {
            get { return ButtonJustPressed(0x0010); }
        }

        public bool ButtonBackJustPressed
        {
            get { return ButtonJustPressed(0x0020); }
        }

        public bool ButtonLeftShoulderJustPressed
        {
            get { return ButtonJustPressed(0x0100); }
        }

        public bool ButtonRightShoulderJustPressed
        {
            get { return ButtonJustPressed(0x0200); }
        }

        public bool ButtonLeftStickJustPressed
        {
            get { return ButtonJustPressed(0x0040); }
        }

        public bool ButtonRightStickJustPressed
        {
            get { return ButtonJustPressed(0x0080); }
        }

        public bool DPadUpJustPressed
        {
            get { return ButtonJustPressed(0x0001); }
        }

        public bool DPadDownJustPressed
        {
            get { return ButtonJustPressed(0x0002); }
        }

        public bool DPadLeftJustPressed
        {
            get { return ButtonJustPressed(0x0004); }
        }

        public bool DPadRightJustPressed
        {
            get { return ButtonJustPressed(0x0008); }
        }


        public bool LeftStickUpJustPressed
        {
            get
            {
                if (!Available) return false;

                // Uses the per-axis threshold rather than the circular dead zone. Example with
                // dead zone 0.5: a previous Y of 10000 and a current Y of 20000 cross 16383.5, so
                // this is true for that frame and false the next frame if the stick stays up.
                return (mPadPrev.sThumbLY <= mDeadZone && mPad.sThumbLY > mDeadZone);
            }
        }

        public bool LeftStickDownJustPressed
        {
            get
            {
                if (!Available) return false;

                // The same test mirrored on the negative side: the axis must go from at or above
                // minus the threshold to below it.
                return (mPadPrev.sThumbLY >= -mDeadZone && mPad.sThumbLY < -mDeadZone);
            }
        }

        public bool LeftStickRightJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbLX <= mDeadZone && mPad.sThumbLX > mDeadZone);
            }
        }

        public bool LeftStickLeftJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbLX >= -mDeadZone && mPad.sThumbLX < -mDeadZone);
            }
        }

        public bool RightStickUpJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRY <= mDeadZone && mPad.sThumbRY > mDeadZone);
            }
        }

        public bool RightStickDownJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRY >= -mDeadZone && mPad.sThumbRY < -mDeadZone);
            }
        }

        public bool RightStickRightJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRX <= mDeadZone && mPad.sThumbRX > mDeadZone);
            }
        }

        public bool RightStickLeftJustPressed
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRX >= -mDeadZone && mPad.sThumbRX < -mDeadZone);
            }
        }




        public bool ButtonAJustReleased
        {
            get { return ButtonJustReleased(0x1000); }
        }

        public bool ButtonBJustReleased
        {
            get { return ButtonJustReleased(0x2000); }
        }

        public bool ButtonXJustReleased
        {
            get { return ButtonJustReleased(0x4000); }
        }

        public bool ButtonYJustReleased
        {
            get { return ButtonJustReleased(0x8000); }
        }

        public bool ButtonStartJustReleased
        {
            get { return ButtonJustReleased(0x0010); }
        }

        public bool ButtonBackJustReleased
        {
            get { return ButtonJustReleased(0x0020); }
        }

        public bool ButtonLeftShoulderJustReleased
        {
            get { return ButtonJustReleased(0x0100); }
        }

        public bool ButtonRightShoulderJustReleased
        {
            get { return ButtonJustReleased(0x0200); }
        }

        public bool ButtonLeftStickJustReleased
        {
            get { return ButtonJustReleased(0x0040); }
        }

        public bool ButtonRightStickJustReleased
        {
            get { return ButtonJustReleased(0x0080); }
        }

        public bool DPadUpJustReleased
        {
            get { return ButtonJustReleased(0x0001); }
        }

        public bool DPadDownJustReleased
        {
            get { return ButtonJustReleased(0x0002); }
        }

        public bool DPadLeftJustReleased
        {
            get { return ButtonJustReleased(0x0004); }
        }

        public bool DPadRightJustReleased
        {
            get { return ButtonJustReleased(0x0008); }
        }

        public bool LeftStickUpJustReleased
        {
            get
            {
                if (!Available) return false;

                // Release is the reverse crossing: the axis was beyond the threshold and is now at
                // or inside it. A press and its release can therefore never be reported in the
                // same frame.
                return (mPadPrev.sThumbLY > mDeadZone && mPad.sThumbLY <= mDeadZone);
            }
        }

        public bool LeftStickDownJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbLY < -mDeadZone && mPad.sThumbLY >= -mDeadZone);
            }
        }

        public bool LeftStickRightJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbLX > mDeadZone && mPad.sThumbLX <= mDeadZone);
            }
        }

        public bool LeftStickLeftJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbLX < -mDeadZone && mPad.sThumbLX >= -mDeadZone);
            }
        }

        public bool RightStickUpJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRY > mDeadZone && mPad.sThumbRY <= mDeadZone);
            }
        }

        public bool RightStickDownJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRY < -mDeadZone && mPad.sThumbRY >= -mDeadZone);
            }
        }

        public bool RightStickRightJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRX > mDeadZone && mPad.sThumbRX <= mDeadZone);
            }
        }

        public bool RightStickLeftJustReleased
        {
            get
            {
                if (!Available) return false;

                return (mPadPrev.sThumbRX < -mDeadZone && mPad.sThumbRX >= -mDeadZone);
            }
        }


        public bool ButtonAHeld
        {
            // Held properties stay true for every frame the button remains down in the latest
            // poll, not just the first.
            get { return ButtonHeld(0x1000); }
        }

        public bool ButtonBHeld
        {
            get { return ButtonHeld(0x2000); }
        }

        public bool ButtonXHeld
        {
            get { return ButtonHeld(0x4000); }
        }

        public bool ButtonYHeld
        {
            get { return ButtonHeld(0x8000); }
        }

        public bool ButtonStartHeld
        {
            get { return ButtonHeld(0x0010); }
        }

        public bool ButtonBackHeld
        {
            get { return ButtonHeld(0x0020); }
        }

        public bool ButtonLeftShoulderHeld
        {
            get { return ButtonHeld(0x0100); }
        }

        public bool ButtonRightShoulderHeld
        {
            get { return ButtonHeld(0x0200); }
        }

        public bool ButtonLeftStickHeld
        {
            get { return ButtonHeld(0x0040); }
        }

        public bool ButtonRightStickHeld
        {
            get { return ButtonHeld(0x0080); }
        }

        /// <summary>
        /// Like the Held group, these D-pad properties report held state.
        /// </summary>
        public bool DPadUp
        {
            get { return ButtonHeld(0x0001); }
        }

        public bool DPadDown
        {
            get { return ButtonHeld(0x0002); }
        }

        public bool DPadLeft
        {
            get { return ButtonHeld(0x0004); }
        }

        public bool DPadRight
        {
            get { return ButtonHeld(0x0008); }
        }


        public float LeftTrigger
        {
            get
            {
                if (!Available) return 0;
                // Trigger bytes 0..255 become 0..1, so a half-pulled value of 128 gives about
                // 0.50.
                return ((float)mPad.bLeftTrigger / 255.0f);
            }
        }

        public float RightTrigger
        {
            get
            {
                if (!Available) return 0;
                return ((float)mPad.bRightTrigger / 255.0f);
            }
        }

    }
}
