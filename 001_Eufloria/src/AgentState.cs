/*
 * Defines the base state for an agent's finite-state machine, keyed by Agent.State, plus an idle
 * state that never leaves by itself. Each state holds the colony game and its agent, and derived
 * states return the next state's name from Update. TryTravel is the shared helper that turns the
 * agent's TargetAsteroid into a route and a switch to Travel. It clears the target when the agent
 * is already there, when that asteroid cannot take the owner's seedling, or when paths keep
 * failing.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;

namespace Eufloria
{
    //! Agent state base class
    class AgentState : FiniteState<Agent.State>
    {
        //! Reference to game.
        protected ColonyGame mGame;
        //! Reference to agent
        protected Agent mAgent;
        //! Number of tries before giving up.
        int mTravelTries = 0;

        public AgentState(Agent a, Agent.State name) : base(name)
        {
            mGame = Game.Instance.ColonyGame;
            mAgent = a;
        }


        public override Agent.State Update(float TimeInterval)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        //! Try to find a path to the agent's target asteroid. 
        /*!
         * Sets name to travelling if can find a path. Otherwise sets target asteroid to null and return name unchanged.
         */
        protected Agent.State TryTravel()
        {
            // Defaults to staying in the current state; only a found path with the target still
            // set changes it.
            Agent.State newState = Name;

            if (mAgent.TargetAsteroid != null)
            {
                // Already at the target, so there is nothing to travel to and the target is
                // dropped.
                if (mAgent.TargetAsteroid == mAgent.CurrentAsteroid)
                {
                    mAgent.TargetAsteroid = null;
                    mTravelTries = 0;
                }
                else if (mAgent.TargetAsteroid.CanAddSeedling(mAgent.Owner))
                {
                    // Counted before searching so the give-up check below includes this attempt. A
                    // target is abandoned on the 11th consecutive failed search, when the count
                    // first exceeds 10.
                    mTravelTries++;

                    List<Asteroid> path = mGame.Network.GetPath(mAgent.CurrentAsteroid, mAgent.TargetAsteroid, true, true, mAgent.Owner);

                    if (path != null)
                    {
                        mAgent.Route = path;
                        // After the route is assigned, an agent whose current asteroid is missing
                        // or inactive is moved onto the nearest asteroid and added to it.
                        if (mAgent.CurrentAsteroid == null || !mAgent.CurrentAsteroid.Active)
                        {
                            mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                            mAgent.CurrentAsteroid.Add(mAgent);
                        }

                        // The target is checked again before switching to Travel, and the counter
                        // resets only on that switch.
                        if (mAgent.TargetAsteroid != null)
                        {
                            mTravelTries = 0;
                            newState = Agent.State.Travel;
                        }
                    }
                    else if (mTravelTries > 10)
                    { 
                        mAgent.TargetAsteroid = null;
                        mTravelTries = 0;
                    }
                }
                else
                {
                    mAgent.TargetAsteroid = null;
                    mTravelTries = 0;
                }
            }
            else
            {
                mTravelTries = 0;
            }
            return newState;
        }
    }


    //! Agent idle state.
    class AgentStateIdle : AgentState
    {
        public AgentStateIdle(Agent a) : base(a, Agent.State.Idle)
        {

        }
        public override void onEnter()
        {
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Idle returns its own name, so the machine stays in this state until something else
        /// changes it.
        /// </summary>
        public override Agent.State Update(float TimeInterval)
        {
            return this.Name;
        }
    }
}
