using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    /// <summary>
    /// Planted super seedling: stays stopped on its asteroid and dies when its tree becomes
    /// inactive.
    /// </summary>
    class SuperSeedlingStatePlanted: SuperSeedlingState
    {
        Flower mFlower;

        public SuperSeedlingStatePlanted(Flower a) : base(a, SuperSeedling.State.Planted) { mFlower = a; }

        public override void onEnter()
        {
            mAgent.Steering.State = Steering.SteeringState.Stopped;
            base.onEnter();
        }
        
        public override SuperSeedling.State Update(float TimeInterval)
        {
            // NOTE: The superseedling is taken over by whoever owns the asteroid it is on.
            // (The `owner' of a superseedling relates to who it will spawn agents for, not allegiance.)
            mAgent.Owner = mAgent.CurrentAsteroid.Owner;

            if (!mFlower.TargetTree.Active)
            {
                mFlower.Die();
            }

            return Name;
        }

        public override void onExit()
        {
            base.onExit();
        }
    }
}
