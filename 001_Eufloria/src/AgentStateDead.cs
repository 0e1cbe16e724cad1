/*
 * Terminal agent state. Entering it detaches and deactivates the agent, and Update returns its own
 * state name, so the agent stays here.
 */
using Jalromex;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Eufloria
{
    class AgentStateDead : AgentState
    {
        public AgentStateDead(Agent a)
            : base(a, Agent.State.Dead)
        {

        }


        public override void onEnter()
        {
            // Leaving must run before CurrentAsteroid is nulled.
            mAgent.CurrentAsteroid.Leaving(mAgent);
            mAgent.CurrentAsteroid = null;

            mAgent.Active = false;

            base.onEnter();
        }

        public override Agent.State Update(float TimeInterval)
        {
            return base.Name;
        }
    }
}
