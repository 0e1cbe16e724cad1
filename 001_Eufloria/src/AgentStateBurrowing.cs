/*
 * Drives an agent down a chain of root nodes into an asteroid until it reaches the core. onEnter
 * copies the agent's target node, calls Leaving on the agent's asteroid, and sets minimum speed
 * and cruise steering. Each Update first checks cases that end the burrow: each re-adds the agent
 * to an asteroid and returns Wander. When the current node is an end point, the agent attacks the
 * core and dies. Otherwise the state moves to the child node once close enough and points the
 * agent at its node.
 */
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class AgentStateBurrowing : AgentState
    {
        private RootNode mCurrentTargetNode;

        public AgentStateBurrowing(Agent a) : base(a, Agent.State.Burrowing)
        {
        }

        public override void onEnter()
        {
            mCurrentTargetNode = mAgent.CurrentTargetNode;
            mAgent.CurrentAsteroid.Leaving(mAgent);
            mAgent.SetSpeed(Agent.Speed.Min);
            mAgent.SetSteeringMode(Steering.SteeringState.Cruise);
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
                // The asteroid was lost or is inactive, so the agent joins whichever asteroid is
                // nearest.
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                mAgent.CurrentAsteroid.Add(mAgent);
                return Agent.State.Wander;
            }

            // A surface node that the asteroid no longer contains leaves the burrow with no entry
            // point.
            if (mCurrentTargetNode.IsSurfaceNode && !mAgent.CurrentAsteroid.ContainsSurfaceNode(mCurrentTargetNode))
            {
                mAgent.CurrentAsteroid.Add(mAgent);
                return Agent.State.Wander;
            }

            // If the asteroid now belongs to the agent's own owner, the attack is over and both
            // targets are cleared.
            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                mAgent.CurrentAsteroid.Add(mAgent);
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return Agent.State.Wander;
            }

            if (mCurrentTargetNode.IsEndPoint)
            {
                // Hit enemy core!
                mAgent.CurrentAsteroid.AttackCore(mAgent);
                mAgent.Die();
                mAgent.PlayCoreSound();
                return Agent.State.Dead;
            }

            Vector3f vecToTarget = mCurrentTargetNode.Position - mAgent.Position;
            float distToTarget = vecToTarget.Length;
            // The arrival range grows with speed: at velocity 30 and time 0.5 it is 10 + 15 = 25.
            float dt = 10.0f + mAgent.Velocity.Length * time;
            // A node with no child is never passed, so the agent keeps heading at it.
            if (distToTarget < dt && mCurrentTargetNode.Child != null)
            {
                mCurrentTargetNode = mCurrentTargetNode.Child;
                mAgent.CurrentTargetStructure = null;
            }

            if (distToTarget > 0)
            {
                vecToTarget /= distToTarget;
                // Only the vector's direction is read, so the scaling does not change the facing
                // angle.
                vecToTarget *= 60.0f;
                mAgent.FacingAngle = vecToTarget.Direction;
            }
            // Returns its own state, so the agent keeps burrowing.
            return Name;
        }
    }
}
