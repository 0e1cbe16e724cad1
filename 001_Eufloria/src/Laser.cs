/*
 * Models a laser mounted on a parent entity that heats while firing at a target and then cools.
 * Setting Target switches to Firing. Update adds time to the heat timer while a target is held,
 * drops the target if it goes inactive or out of range, and damages it through AttackedBy. After
 * more than the firing time it switches to Cooldown, which counts the timer back to 0. Ready
 * reports when a new target may be set, and Render draws a red line to the target.
 */
using Jalromex.Maths;

namespace Eufloria
{
    class Laser
    {
        GameEntity mParent, mCurrentTarget;
        /// <summary>
        /// mRange is overwritten from Globals.Mines.LaserRange at every Update.
        /// </summary>
        float mRange = 100, mFiringTime = 2;

        float mRadialOffset, mAngleOffset;

        public void SetOffset(float radius, float angle) { mRadialOffset = radius; mAngleOffset = angle; }

        State mState = State.Cooldown;

        float mHeatTimer = 0;
        float mCooldownTime;

        /// <summary>
        /// Setting Target, even to null, puts the laser into Firing.
        /// </summary>
        public GameEntity Target { get { return mCurrentTarget; } set { mCurrentTarget = value; mState = State.Firing; } }
        public bool Firing { get { return mState == State.Firing && mCurrentTarget != null; } }
        /// <summary>
        /// Ready once fully cooled, or while firing with no target.
        /// </summary>
        public bool Ready { get { return (mState == State.Cooldown && mHeatTimer == 0)
                                      || (mState == State.Firing && mCurrentTarget == null); } }

        enum State {Firing, Cooldown}

        public Laser(GameEntity parent) { mParent = parent; }

        public void Update(float time)
        {
            mRange = Globals.Mines.LaserRange;
            switch (mState)
            {
                case State.Firing:
                    // With no target, heat drains even in the Firing state.
                    if (mCurrentTarget != null) mHeatTimer += time;
                    else CoolDown(time);

                    // More than mFiringTime (2) of accumulated firing ends the burst: the timer is
                    // set to mCooldownTime and the target is cleared.
                    if (mHeatTimer > mFiringTime)
                    {
                        mState = State.Cooldown;
                        mHeatTimer = mCooldownTime;
                        mCurrentTarget = null;
                        return;
                    }

                    if (mCurrentTarget != null)
                    {
                        if (!mCurrentTarget.Active) 
                        { 
                            mCurrentTarget = null;
                            break;
                        }
                        Vector3f diff = mParent.Position - mCurrentTarget.Position;
                        // Squared distances avoid a square root; a range of 100 compares against
                        // 10000.
                        if (diff.LengthSquared > mRange * mRange)
                        {
                            mCurrentTarget = null;
                            break;
                        }
                        mCurrentTarget.AttackedBy(mParent, time);
                    }


                    break;

                case State.Cooldown:
                    CoolDown(time);
                    break;
            }
        }

        void CoolDown(float time)
        {
            mHeatTimer -= time;

            if (mHeatTimer < 0) mHeatTimer = 0;

        }

        public void Render(float scale)
        {
            switch (mState)
            {
                case State.Firing:
                    if (mCurrentTarget != null)
                    {
                        // The muzzle offset rotates with the parent's facing angle.
                        Vector3f offset = new Vector3f(mParent.FacingAngle + mAngleOffset) * mRadialOffset;
                        Game.DrawLine(mParent.Position + offset, mCurrentTarget.Position, new Jalromex.Core.ColorF(1,0,0,1), 1.5f);
                    }
                    break;
            }
        }


    }
}
