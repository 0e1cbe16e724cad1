/*
 * Moves a parent entity on each update by turning its facing angle and easing its speed. The
 * behaviour depends on the steering state: stopping, wandering, homing on a target, charging or
 * cruising. Update first nudges a target speed clamped between the state's minimum and maximum. It
 * then moves the current speed toward that target by at most 60 units per second and advances the
 * parent's position along the facing angle. NoticeCircle and CollideWith are called separately to
 * bend the heading around circular regions and to push the parent out of them; both act on the
 * same facing angle and speed.
 */
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.UI;
using Drawing = System.Drawing;
using Eufloria.Levels;

namespace Eufloria {
    class Steering {
        public enum SteeringState { Stopped, RandomWalk, Target, Charge, Cruise }
        private GameEntity mParent;

        private SteeringState mState;
        /// <summary>
        /// Setting the state also sets the speed floor and the turn rate. Charge turns 1.5 times
        /// faster with a floor of 60, while Cruise leaves both unchanged.
        /// </summary>
        public SteeringState State { get { return mState; } set { mState = value; switch ( mState ) { case SteeringState.Stopped: mMinSpeed = 0; break; case SteeringState.RandomWalk: case SteeringState.Target: mMinSpeed = 30; mCurrentTurnRate = mTurnRate; break; case SteeringState.Charge: mMinSpeed = 60; mCurrentTurnRate = mTurnRate * 1.5f; break; } } }



        private float mTurnRate = 2.0f;
        /// <summary>
        /// Turn rate in effect for Target and Charge steering, refreshed from mTurnRate whenever
        /// the state is set to RandomWalk, Target or Charge.
        /// </summary>
        private float mCurrentTurnRate = 2.0f;

        private float mCurrentSpeed;
        /// <summary>
        /// The speed the current speed eases toward; only ChangeSpeed and MatchSpeed alter it.
        /// </summary>
        private float mTargetSpeed;
        private float mFacingAngle;
        private float mMaxSpeed;
        private float mMinSpeed;

        private Vector3f mTarget;
        private Vector3f mVelocity = new Vector3f();

        public float CurrentSpeed { get { return mCurrentSpeed; } set { mCurrentSpeed = value; } }
        public float FacingAngle { get { return mFacingAngle; } set { mFacingAngle = value; } }
        public float MaxSpeed { set { mMaxSpeed = value; } }
        public float MinSpeed { get { return mMinSpeed; } set { mMinSpeed = value; } }
        public float TurnRate { get { return mTurnRate; } set { mTurnRate = value; } }

        public Vector3f Target { get { return mTarget; } set { mTarget = value; } }
        public Vector3f Velocity { get { return mVelocity; } }

        public Steering( GameEntity parent ) { mParent = parent; Reset(); }
        /// <summary>
        /// Assigns mState directly and bypasses the setter, so the speed floor stays at 50 and the
        /// turn rate comes from Globals.
        /// </summary>
        public void Reset() { mMinSpeed = 50; mMaxSpeed = Globals.Agents.MinSpeed; mTurnRate = Globals.Agents.TurnRate; mState = SteeringState.Target; mCurrentSpeed = 1; mTargetSpeed = 1; mFacingAngle = 0; mTarget = mParent.Position + new Vector3f( mFacingAngle ); mVelocity = new Vector3f( 0 ); }

        public void Update( float time ) {
            switch ( mState ) {
                case SteeringState.Stopped:
                    // Stopped returns early, so neither the speed easing nor the movement below
                    // runs.
                    ChangeSpeed( -100, time );
                    return;
                case SteeringState.Cruise:
                    ChangeSpeed( 20, time );
                    break;
                case SteeringState.Target:
                    Vector3f distVector = mTarget - mParent.Position;
                    float distToTargetSquared = distVector.LengthSquared;

                    // This branch is skipped when the parent is almost exactly at the target,
                    // where the direction to it carries no meaning.
                    if ( distToTargetSquared > 0.001f ) {
                        float angle = distVector.Direction;
                        float angleDeltaNeg = System.Math.Abs( this.SteerTowardsAngle( angle, time * mCurrentTurnRate ) );

                        float minDistanceToSlowDownSquared = Globals.Agents.MaxAltitude * Globals.Agents.MaxAltitude;

                        // Inside the slow-down radius, a turn above 2.8 rad raises the target
                        // speed and a turn above 0.9 rad lowers it. A straight approach matches a
                        // speed between the floor and mMaxSpeed, scaled by squared distance, so
                        // half the squared radius gives the midpoint.
                        if ( distToTargetSquared < minDistanceToSlowDownSquared ) {
                            if ( angleDeltaNeg > 2.8f ) { ChangeSpeed( 80, time ); } else if ( angleDeltaNeg > 0.9f ) { ChangeSpeed( -60, time ); } else { MatchSpeed( mMinSpeed + ( distVector.LengthSquared / minDistanceToSlowDownSquared ) * ( mMaxSpeed - mMinSpeed ), time ); }
                        } else {
                            // Far from the target, the change falls linearly with the turn still
                            // needed: 0.7 rad gives about 200 - 89 = 111, and a full π gives -200.
                            // It is used only when the turn exceeds 0.7 rad.
                            float speedChangeTargetSteering = 200.0f - 400.0f * ( angleDeltaNeg / (float)System.Math.PI );

                            if ( angleDeltaNeg > 0.7f ) { ChangeSpeed( speedChangeTargetSteering, time ); }
                            else { ChangeSpeed( 60, time ); }
                        }
                    }
                    break;
                case SteeringState.Charge:
                    Vector3f distVector2 = mTarget - mParent.Position;
                    float distToTargetSquared2 = distVector2.LengthSquared;

                    if ( distToTargetSquared2 > 0.001f ) {
                        float angle = distVector2.Direction;
                        float angleDeltaNeg = System.Math.Abs( this.SteerTowardsAngle( angle, time * mCurrentTurnRate ) );

                        float minDistanceToSlowDownSquared = Globals.Agents.MaxAltitude * Globals.Agents.MaxAltitude;

                        if ( distToTargetSquared2 < minDistanceToSlowDownSquared ) {
                            // Close to the target, a charge brakes only when badly aimed and
                            // otherwise keeps accelerating.
                            if ( angleDeltaNeg > 0.7f ) { ChangeSpeed( -20, time ); } else { ChangeSpeed( 80, time ); }
                        } else {
                            // The steep slope makes this negative for any turn above about 0.157
                            // rad, so a charge that must turn more than 0.7 rad always brakes; 0.7
                            // rad gives 60 - 267 = -207.
                            float speedChangeTargetSteering = 60.0f - 1200.0f * ( angleDeltaNeg / (float)System.Math.PI );

                            if ( angleDeltaNeg > 0.7f ) { ChangeSpeed( speedChangeTargetSteering, time ); }
                            else { ChangeSpeed( 60, time ); }
                        }
                    }

                    break;
                case SteeringState.RandomWalk:
                    const float randomAngleChange = 0.05f;

                    // The jitter is uniform between -0.05 and 0.05 rad per update and is not
                    // scaled by time.
                    mFacingAngle += (float)( Game.GameRandom.NextDouble() ) * randomAngleChange * 2 - randomAngleChange;

                    ChangeSpeed( 60, time );

                    break;
            }

            // Example: time 0.1 allows a step of 6. With target 72 and current 70 the gap of 2 is
            // smaller than the step, so the speed lands exactly on 72.
            float speedChange = time * 60;
            if ( mTargetSpeed < mCurrentSpeed ) { speedChange = -speedChange; }
            if ( System.Math.Abs( mTargetSpeed - mCurrentSpeed ) < System.Math.Abs( speedChange ) ) { speedChange = mTargetSpeed - mCurrentSpeed; }
            Accelerate( speedChange, 1 );

            // Wrapping keeps the angle between 0 and 2π before it is turned into a travel
            // direction.
            while ( mFacingAngle < 0 ) { mFacingAngle += 2 * (float)System.Math.PI; }
            while ( mFacingAngle > 2 * System.Math.PI ) { mFacingAngle -= 2 * (float)System.Math.PI; }
            Vector3f travelVector = new Vector3f( mFacingAngle );
            travelVector *= mCurrentSpeed;
            mVelocity = travelVector;
            mParent.Position += travelVector * time;
        }

        /// <summary>
        /// Both methods return the signed angular difference measured before the turn and move the
        /// facing angle a fixed step of strength in that sign's direction; a zero difference leaves
        /// the angle unchanged.
        /// </summary>
        public float SteerTowardsAngle( float angle, float strength ) { float result = Utils.AngularDifference( angle, mFacingAngle ); mFacingAngle += System.Math.Sign( result ) * strength; return result; }
        public float SteerAwayFromAngle( float angle, float strength ) { float result = Utils.AngularDifference( angle, mFacingAngle ); mFacingAngle -= System.Math.Sign( result ) * strength; return result; }

        /// <summary>
        /// With inside true, the circle is a region to stay in and the method acts near its rim;
        /// with inside false, it is an obstacle and the method acts when the parent comes close.
        /// Example: radius 100, parent radius 5 and detectRadius 10 give a threshold of 85 for
        /// inside and 115 for outside, compared as squared distances.
        /// </summary>
        public void NoticeCircle( Vector3f centre, float radius, float detectRadius, float strength, bool inside ) {
            bool shouldAct = false;
            bool inRadius = false;

            Vector2f direction = new Vector2f( mFacingAngle );

            Vector2f normal = new Vector2f( centre.X, centre.Y ) - new Vector2f( mParent.Position.X, mParent.Position.Y );
            float lsq = normal.LengthSquared;
            if ( inside ) {
                if ( ( lsq > radius * radius ) || ( direction.DotProduct( normal ) < 0.7f ) ) { float rr = radius - ( mParent.Radius + detectRadius ); inRadius = ( lsq > ( rr * rr ) ); }
            } else { if ( ( lsq < radius * radius ) || ( direction.DotProduct( normal ) > -0.7f ) ) { float rr = radius + ( mParent.Radius + detectRadius ); inRadius = ( lsq < ( rr * rr ) ); } }

            if ( inRadius || shouldAct ) {
                switch ( mState ) {
                    case SteeringState.RandomWalk:
                        // Wandering agents turn toward the centre to stay inside, or away from it
                        // to avoid it, and a signed difference above 2.8 rad also reduces their
                        // speed.
                        Vector3f distVector = inside ? centre - mParent.Position : mParent.Position - centre;
                        if ( distVector.LengthSquared > 0.000001f ) {
                            float angle = distVector.Direction;
                            float deltaAngle = SteerTowardsAngle( angle, strength );
                            if ( deltaAngle > 2.8f ) { Accelerate( -60, strength ); }
                        }
                        break;
                    case SteeringState.Target:
                    case SteeringState.Charge:
                    case SteeringState.Cruise:
                        Vector3f distVectorMovingTarget = mTarget - mParent.Position;

                        // Agents with a destination follow the circle's tangent instead. The unit
                        // vector to the centre is rotated by 90 degrees and flipped to the side
                        // that points toward the target, so the agent skirts the circle.
                        Vector3f tanVector = centre - mParent.Position;
                        if ( tanVector.LengthSquared > 0.000001f ) {
                            tanVector.Normalize();
                            tanVector = new Vector3f( tanVector.Y, -tanVector.X, 0 );
                            if ( tanVector.DotProduct( distVectorMovingTarget ) < 0 ) { tanVector *= -1; }
                            float angle = tanVector.Direction;
                            SteerTowardsAngle( angle, strength );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Changes the current speed directly, bypassing the target speed and its clamp.
        /// </summary>
        private void Accelerate( float amount, float time ) { mCurrentSpeed += amount * time; }
        private void ChangeSpeed( float amount, float time ) { mTargetSpeed += amount * time; Utils.Clamp( ref mTargetSpeed, mMinSpeed, mMaxSpeed ); }
        /// <summary>
        /// Sets the target speed outright, without clamping.
        /// </summary>
        private void MatchSpeed( float speed, float amount ) { mTargetSpeed = speed; }

        /// <summary>
        /// Returns the signed distance from the circle's edge, which is negative inside, and the
        /// unit vector from the centre toward the parent.
        /// </summary>
        public float IsInside( Vector3f centre, float radius, out Vector3f outwards ) {
            Vector3f diff = mParent.Position - centre;
            float ret = diff.Length;
            outwards = diff / ret;
            return ret - radius;
        }

        public bool CollideWith( Vector3f centre, float radius ) {
            Vector3f outwards = new Vector3f( 0, 0, 0 );
            float dist = 1.0f;

            // Subtracting the parent's radius turns dist into the overlap; -3 means the parent's
            // edge is 3 units inside the circle.
            dist = IsInside( centre, radius, out outwards ) - mParent.Radius;
            if ( dist < 0 ) {
                // dist is negative here, so this moves the parent outward by exactly the overlap.
                mParent.Position -= outwards * dist;

                Vector3f newvel = Velocity;
                float proj = newvel.DotProduct( outwards );
                // Reflects the velocity off the surface as v - 2(v·n)n. Only the facing angle
                // takes the new direction, so the speed is unchanged.
                newvel -= outwards * proj * 2;

                if ( newvel.LengthSquared > 0.000001f ) {
                    FacingAngle = newvel.Direction;
                }
                return true;
            }

            return false;
        }
    }
}
