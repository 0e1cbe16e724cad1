using System;
using Jalromex.AI;

namespace Eufloria
{
    /// <summary>
    /// Base for super seedling states; subclasses must override Update, as this one throws.
    /// </summary>
    class SuperSeedlingState : FiniteState<SuperSeedling.State>
    {
        protected ColonyGame mGame;                 //!< Reference to the game.
        protected SuperSeedling mAgent;             //!< Reference to the super seedling that transitions between states. 

        /*! 
         * \param a Super seedling agent.
         * \param name Super seedling agent state.
         */
        public SuperSeedlingState(SuperSeedling a, SuperSeedling.State name)
            : base(name)
        {
            mGame = Game.Instance.ColonyGame;
            mAgent = a;
        }

        /// <summary>
        /// Defaults to false; states can override it to report themselves as locked.
        /// </summary>
        public virtual bool Locked
        {
            get
            {
                return false;
            }
        }

        public override SuperSeedling.State Update(float TimeInterval)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }


}
