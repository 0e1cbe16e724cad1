/*
 * Travelling state for a super seedling. It flies at full speed toward TargetAsteroid. For each
 * nearby asteroid it steers around it and collides with it, and it reveals any asteroid whose
 * surface it comes within the minimum altitude of. On reaching the target it makes that asteroid
 * current, clears the target and returns Idle. With no target it arrives at once. The nearby list
 * is refreshed every 10 to 69 updates.
 */
namespace Eufloria
{
    class SuperSeedlingStateTravelling : SuperSeedlingState
    {
        /// <summary>
        /// Starts at 0, so the nearby list is refreshed at the end of the first update; that update
        /// uses whatever list already exists.
        /// </summary>
        private int mPeriodicUpdate;

        public SuperSeedlingStateTravelling(SuperSeedling a) :
            base(a, SuperSeedling.State.Travelling)
        {
        }

        public override void onEnter()
        {
            base.onEnter();
        }

        public override SuperSeedling.State Update(float time)
        {
            mAgent.Steering.MaxSpeed = mAgent.MaxSpeed;
            mAgent.Steering.State = Steering.SteeringState.Target;

            if (mAgent.TargetAsteroid != null)
            {
                mAgent.Steering.Target = mAgent.TargetAsteroid.Position;

                // Arrival is only tested for the target while it appears in NearbyAsteroids.
                foreach (Asteroid a in mAgent.NearbyAsteroids)
                {
                    mAgent.Steering.NoticeCircle(a.Position, a.Radius, SuperSeedling.cMinAltitude, time, false);

                    float revealRadius = a.Radius + SuperSeedling.cMinAltitude;
                    if (mAgent.DistanceSquaredTo(a) < revealRadius * revealRadius)
                    {
                        // The discovery is recorded only for owner 1, and only if the asteroid was
                        // not yet visible to that owner. Checking before Reveal means each
                        // discovery is counted once.
                        if (mAgent.Owner == 1 && !a.IsVisible(mAgent.Owner))
                        {
                            Game.Instance.DataRecorder.RecordAsteroidDiscovered(true);
                        }

                        a.Reveal(mAgent.Owner);
                    }

                    mAgent.Steering.CollideWith(a.Position, a.Radius);

                    if (a == mAgent.TargetAsteroid)
                    {
                        Jalromex.Maths.Vector3f delta = mAgent.Position - a.Position;
                        float deltaThreshold = SuperSeedling.cArriveRadius + a.Radius;
                        // Squared compare: the seedling arrives within cArriveRadius of the
                        // target's surface.
                        if (delta.LengthSquared < deltaThreshold * deltaThreshold)
                        {
                            mAgent.CurrentAsteroid = mAgent.TargetAsteroid;
                            mAgent.TargetAsteroid = null;

                            // Covers reaching the target before this update had revealed it.
                            if (mAgent.Owner == 1 && !a.IsVisible(mAgent.Owner))
                            {
                                Game.Instance.DataRecorder.RecordAsteroidDiscovered(true);
                            }

                            mAgent.ArrivedAtAsteroid();
                            return SuperSeedling.State.Idle;
                        }
                    }
                }
            }
            else
            {
                mAgent.ArrivedAtAsteroid();
                return SuperSeedling.State.Idle;
            }

            mAgent.FacingAngularVelocity *= 0.98f;
            mAgent.FacingAngle += mAgent.FacingAngularVelocity;

            // Resets to 10 to 69 updates; the decrement below counts it down each call.
            if (mPeriodicUpdate <= 0)
            {
                mPeriodicUpdate = 10 + Game.GameRandom.Next(60);
                mAgent.FindNearbyAsteroids();
            }

            mPeriodicUpdate--;

            return base.Name;
        }

        public override void onExit()
        {
            base.onExit();
        }
    }
}
