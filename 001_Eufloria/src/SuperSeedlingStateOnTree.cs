/*
 * On-tree state for a super seedling: it takes the asteroid owner's side, stands still, and lets
 * UpdateOnTree choose the next state. Every 10 to 69 updates it climbs to the first child of its
 * branch that is itself a branch, and stays put when there is none.
 */
namespace Eufloria
{
    class SuperSeedlingStateOnTree : SuperSeedlingState
    {
        /// <summary>
        /// Starts at 0, so the first update already moves along the tree.
        /// </summary>
        private int mPeriodicUpdate;

        public SuperSeedlingStateOnTree(SuperSeedling a) :
            base(a, SuperSeedling.State.OnTree)
        {
        }

        public override void onEnter()
        {
            base.onEnter();
        }

        public override SuperSeedling.State Update(float TimeInterval)
        {
            // Reads CurrentAsteroid without a null check, so this state needs the seedling to be
            // on an asteroid.
            mAgent.Owner = mAgent.CurrentAsteroid.Owner;

            mAgent.Steering.MaxSpeed = 0;
            SuperSeedling.State s = mAgent.UpdateOnTree(TimeInterval);

            if (mPeriodicUpdate == 0)
            {
                // Next(60) gives 0 to 59, so the next move happens after 10 to 69 updates.
                mPeriodicUpdate = 10 + Game.GameRandom.Next(60);

                TreeElement next = mAgent.Branch;

                // Try to use just branches if possible.
                foreach (TreeElement toCheck in mAgent.Branch.Children)
                {
                    if (toCheck is TreeBranch)
                    {
                        next = toCheck;
                        break;
                    }
                }

                mAgent.Branch = next;
            }

            mPeriodicUpdate--;

            return s;
        }

        public override void onExit()
        {
            base.onExit();
        }
    }
}
