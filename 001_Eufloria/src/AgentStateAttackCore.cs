/*
 * Steers an attacking agent toward a target node captured on entry, until it can burrow in. Each
 * update checks, in order, for a live current asteroid, that a surface target is still on that
 * asteroid, and that the asteroid is not already owned by the agent's owner. Any failed check
 * returns another state. Otherwise it picks charge or target steering by distance, keeps low over
 * the asteroid surface, and returns Burrowing once close and admitted by the node.
 */
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex;
using Jalromex.UI;

namespace Eufloria
{
    class AgentStateAttackCore : AgentState
    {
        public AgentStateAttackCore(Agent a) : base(a, Agent.State.AttackCore) { }

        /// <summary>
        /// Captured once in onEnter, so a later change to the agent's target node does not redirect
        /// this attack until the state is entered again.
        /// </summary>
        RootNode mCurrentTargetNode = null;
        
        public override void onEnter()
        {
            mCurrentTargetNode = mAgent.CurrentTargetNode;
            mAgent.SetSteeringMode(Steering.SteeringState.Target);
            mAgent.SetSpeed(Agent.Speed.Max);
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

        public override Agent.State Update(float time)
        {
            if (mAgent.CurrentAsteroid == null || !mAgent.CurrentAsteroid.Active)
            {
                // With no usable asteroid, the agent is added to the nearest one before leaving
                // the state, so it has a current asteroid again.
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                mAgent.CurrentAsteroid.Add(mAgent);
                return Agent.State.Wander; // Bit random...
            }
            else if (mCurrentTargetNode.IsSurfaceNode && !mAgent.CurrentAsteroid.ContainsSurfaceNode(mCurrentTargetNode))
            {
                // We were targetting a surface node, but it's no longer in ownership, so they can't
                // execute the node.
                return Agent.State.Wander;
            }
            else if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                // The asteroid already belongs to the agent's owner, so the attack targets are
                // cleared before returning to wandering.
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return Agent.State.Wander;
            }
            else
            {
                Vector3f vecToCore = mCurrentTargetNode.Position - mAgent.Position;
                float distSquared = vecToCore.LengthSquared;

                // 2500 is 50 squared, so burrowing starts within 50 units, and only if TryEnter
                // returns true; otherwise the approach below carries on.
                if (distSquared < 2500.0f && mCurrentTargetNode.TryEnter())
                {
                    return Agent.State.Burrowing;
                }

                // Inside 200 units (40000 squared) the agent charges; farther out it uses plain
                // target steering, both at maximum speed.
                if (distSquared < 200.0f * 200.0f)
                {
                    mAgent.SetSteeringMode(Steering.SteeringState.Charge);
                    mAgent.SetSpeed(Agent.Speed.Max);
                }
                else
                {
                    mAgent.SetSteeringMode(Steering.SteeringState.Target);
                    mAgent.SetSpeed(Agent.Speed.Max);
                }

                // Come in low!
                mAgent.Flock(time, 0.3f);
                float grassHeight = Globals.Agents.MinAltitude;
                mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, grassHeight, time);

                mAgent.UpdateDestination(mCurrentTargetNode.Position);
                Agent.State toTravel = TryTravel();
                if (toTravel != Name)
                {
                    Game.StopProfile();
                    return toTravel;
                }
                else
                {
                    return Name;
                }
            }
        }
    }
}
