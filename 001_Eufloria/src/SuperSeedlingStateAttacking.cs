/*
 * Attacking state for a super seedling bound to a Mine: entering and exiting run only the base
 * behaviour, and Update returns this state's own name, so the state never asks for a transition.
 */
using Jalromex.Maths;

namespace Eufloria
{
    class SuperSeedlingStateAttacking : SuperSeedlingState
    {
        private Mine mMine;
        
        public SuperSeedlingStateAttacking(Mine a) : base(a, SuperSeedling.State.Attacking) 
        {
            mMine = a;
        }

        override public void onEnter()
        {
            base.onEnter();
        
        }

        override public SuperSeedling.State Update(float TimeInterval)
        {
            return Name;
        }

        override public void onExit()
        {
            base.onExit();


        }
    }
}
