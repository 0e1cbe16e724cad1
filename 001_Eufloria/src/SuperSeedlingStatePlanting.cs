/*
 * Planting state for a flower. It flies to its target tree while avoiding and colliding with the
 * asteroid, and turns its facing toward the asteroid's centre. Once within two radii of the tree,
 * it aims at the asteroid centre. When a collision is reported while facing within 0.1 radians, it
 * marks the tree as enhanced by this flower and returns Planted.
 */
using System;

namespace Eufloria
{
    class SuperSeedlingStatePlanting : SuperSeedlingState
    {
        /// <summary>
        /// The same instance passed to the base class, kept as a Flower so TargetTree can be
        /// reached.
        /// </summary>
        Flower mFlower;

        public SuperSeedlingStatePlanting(Flower a)
            : base(a, SuperSeedling.State.Planting)
        {
            mFlower = a;
        }

        public override void onEnter()
        {
            base.onEnter();
        }

        public override SuperSeedling.State Update(float time)
        {
            mAgent.Steering.MaxSpeed = mAgent.MinSpeed;
            mAgent.Steering.State = Steering.SteeringState.Target;
            mAgent.FacingAngularVelocity *= 0.98f;
            mAgent.FacingAngle += mAgent.FacingAngularVelocity;

            Jalromex.Maths.Vector3f delta = mAgent.CurrentAsteroid.Position - mAgent.Position;
            float newAngle = delta.Direction;
            float angularDifference = Jalromex.Core.Utils.AngularDifference(newAngle, mAgent.FacingAngle);
            // Turns a tenth of the remaining angle each update; a 0.5 radian gap closes by 0.05.
            mAgent.FacingAngle += angularDifference * 0.1f;

            if (mAgent.CurrentAsteroid != null)
            {
                // Arrival at the tree means being within twice the flower's radius, compared in
                // squared form.
                float locationThreshold = mAgent.Radius * 2.0f;
                if (mAgent.DistanceSquaredTo(mFlower.TargetTree) > locationThreshold * locationThreshold)
                {
                    mAgent.Steering.Target = mFlower.TargetTree.Position;
                    mAgent.Steering.NoticeCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius + SuperSeedling.cMinAltitude, 0.0f, time, false);
                    mAgent.Steering.CollideWith(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius);
                }
                else
                {
                    mAgent.Steering.Target = mFlower.CurrentAsteroid.Position;
                    // CollideWith runs on every call, and planting also needs the facing to be
                    // within 0.1 radians.
                    if (mAgent.Steering.CollideWith(mAgent.CurrentAsteroid.Position,
                                                    mAgent.CurrentAsteroid.Radius) && Math.Abs(angularDifference) < 0.1f)
                    {
                        mFlower.TargetTree.Enhanced = true;
                        mFlower.TargetTree.EnhancingFlower = mFlower;
                        return SuperSeedling.State.Planted;
                    }
                }
            }

            return base.Name;
        }

        public override void onExit()
        {
            base.onExit();
        }
    }
}
