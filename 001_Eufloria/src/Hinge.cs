/*
 * Simulates a one-axis joint that advances an angle owned by the caller. Update adds applied
 * torque to the angular velocity. A sprung hinge also pulls toward baseAngle + desiredAngle, with
 * the pull capped by AngleLimit. Velocity is then damped by friction scaled to the frame time, and
 * the angle moves and is wrapped into the range 0 to 2π. The two-argument constructor makes an
 * unsprung hinge that moves only under torque.
 */
using System;

namespace Eufloria
{
    class Hinge
    {
        /// <summary>
        /// Set to false only by the two-argument constructor.
        /// </summary>
        bool mSprung = true;

        float mAngleLimit = 0.5f;
        float mStiffness = 3.0f;
        float mJointFriction = 0.95f;
        float mAngularVelocity = 0.0f;

        public float AngleLimit
        {
            get { return mAngleLimit; }
            set { mAngleLimit = value; }
        }

        public float Stiffness
        {
            get { return mStiffness; }
            set { mStiffness = value; }
        }

        public float AngularVelocity
        {
            get { return mAngularVelocity; }
            set { mAngularVelocity = value; }
        }

        public float JointFriction
        {
            get { return mJointFriction; }
            // Negative values are clamped to 0 here, but the constructors store friction without a
            // clamp.
            set 
            { 
                mJointFriction = value;
                if (mJointFriction < 0.0f)
                {
                    mJointFriction = 0.0f;
                }
            }
        }

        public void SetToRest()
        {
            mAngularVelocity = 0;
        }


        public Hinge(float friction, float angleLimit)
        {
            mAngleLimit = angleLimit;
            mJointFriction = friction;
            mSprung = false;
        }

        public Hinge(float friction, float angleLimit, float stiffness)
        {
            mSprung = true;
            mAngleLimit = angleLimit;
            mStiffness = stiffness;
            mJointFriction = friction;
        }


        public void Update(float time, float baseAngle, float desiredAngle, ref float mCurrentAngle, Jalromex.Maths.Vector3f basePosition, float torque)
        {
            mAngularVelocity += torque * time;

            // Expresses elapsed time in 60 Hz frames so friction decays at the same rate at any
            // frame rate. With friction 0.95 and time 1/30, the factor is 0.95² = 0.9025.
            float internalTime = time * 60.0f;

            if (mSprung)
            {
                float targetAngle = baseAngle + desiredAngle;
                float angularDiff = Jalromex.Core.Utils.AngularDifference(targetAngle, mCurrentAngle);

                // Differences of 0.001 or less are treated as already at the target.
                if (Math.Abs(angularDiff) > 0.001f)
                {
                    // Caps the spring pull. A difference of 1.2 with limit 0.5 and stiffness 3
                    // adds 1.5 to the velocity.
                    if (angularDiff > mAngleLimit) angularDiff = mAngleLimit;
                    if (angularDiff < -mAngleLimit) angularDiff = -mAngleLimit;

                    mAngularVelocity += angularDiff * mStiffness;
                }
            }

            // Below this speed neither friction nor movement is applied, so a resting hinge stays
            // exactly still.
            if (Math.Abs(mAngularVelocity) > 0.001f)
            {
                mAngularVelocity *= (float)Math.Pow(mJointFriction, internalTime);

                mCurrentAngle = mCurrentAngle + mAngularVelocity * time;

                // Wraps into the range 0 to 2π; a value exactly equal to 2π is kept.
                while (mCurrentAngle > Math.PI * 2.0)
                    mCurrentAngle -= (float)(Math.PI * 2.0);

                while (mCurrentAngle < 0)
                    mCurrentAngle += (float)(Math.PI * 2.0);
            }
        }
    }
}
