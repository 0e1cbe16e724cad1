/*
 * Idle state for a super seedling: it random-walks slowly around its current asteroid, held near
 * the surface by two circle checks and a collision, while any facing spin dies away. It always
 * returns its own state, so leaving idle is decided elsewhere.
 */
namespace Eufloria
{
    class SuperSeedlingStateIdle : SuperSeedlingState
    {
        public SuperSeedlingStateIdle(SuperSeedling a) :
            base(a, SuperSeedling.State.Idle)
        {
        }

        public override void onEnter()
        {
            base.onEnter();
        }

        public override SuperSeedling.State Update(float time)
        {
            mAgent.Steering.MaxSpeed = mAgent.MinSpeed;
            mAgent.Steering.State = Steering.SteeringState.RandomWalk;

            if (mAgent.CurrentAsteroid != null)
            {
                // The first check works at the asteroid surface. The second uses a circle larger
                // by the maximum altitude, with doubled time and the last flag set to true.
                mAgent.Steering.NoticeCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, SuperSeedling.cMinAltitude, time, false);
                mAgent.Steering.NoticeCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius + SuperSeedling.cMaxAltitude, SuperSeedling.cMinAltitude, time * 2.0f, true);
                mAgent.Steering.CollideWith(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius);
            }

            // Damps facing spin by 2% per update, and this is not scaled by frame time.
            mAgent.FacingAngularVelocity *= 0.98f;
            mAgent.FacingAngle += mAgent.FacingAngularVelocity;

            return Name;
        }

        public override void onExit()
        {
            base.onExit();
        }
    }
}
