/*
 * Runs an agent's attack on a single target. onEnter latches the agent's current target and sets
 * full speed with a charging steering mode. Each Update first decides whether to give up and
 * return to Wander: the target may be inactive, out of range of the current asteroid, or busy.
 * Otherwise it keeps the agent between altitude bounds around the asteroid, steers it toward the
 * target and fires attacks on a countdown timer. A state change from TryTravel takes priority over
 * staying in Kill.
 */
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class AgentStateKill : AgentState
    {
        /// <summary>
        /// Counts down by the frame time and is refilled with AttackRepeatTime on each attack; zero
        /// or below means an attack may fire, and Reset zeroes it.
        /// </summary>
        float mAttackTimer;
        /// <summary>
        /// Copied from the agent in onEnter, so later changes to mAgent.Target don't redirect this
        /// state.
        /// </summary>
        GameEntity mTarget;

        public AgentStateKill(Agent a)
            : base(a, Agent.State.Kill)
        {
        }

        public override void onEnter()
        {
            mTarget = mAgent.Target;

            mAgent.SetSpeed(Agent.Speed.Max);
            mAgent.SetSteeringMode(Steering.SteeringState.Charge);

            base.onEnter();
        }


        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mAttackTimer = 0.0f;

            base.Reset();
        }

        public override Agent.State Update(float time)
        {
            mAttackTimer -= time;

            // The leash is twice the asteroid radius plus 500; it is squared below so it can be
            // compared with a squared distance, e.g. radius 100 gives 700 and then 490000.
            float radius = mAgent.CurrentAsteroid.Radius + 500.0f + mAgent.CurrentAsteroid.Radius;
            radius *= radius;

            bool outOfRange = (mTarget.DistanceSquaredTo(mAgent.CurrentAsteroid) > radius);
            // An agent attacking the asteroid surface is always kept as a target, whatever its
            // distance.
            if (mTarget is Agent)
            {
                Agent ag = (Agent)mTarget;
                if (ag.StateMachine.CurrentState.Name == Agent.State.AttackSurface)
                {
                    outOfRange = false;
                }
            }

            // Target destroyed or out of range? -> wander
            if (!mTarget.Active || outOfRange)
            {
                mAgent.Target = null;
                return Agent.State.Wander;
            }


            // Target busy? -> wander
            if (mAgent.Target is Agent)
            {
                // A target agent that reports itself busy is dropped and this agent goes back to
                // wandering.
                Agent ag = (Agent)mAgent.Target;
                if (ag.IsBusy())
                {
                    mAgent.Target = null;
                    return Agent.State.Wander;
                }
            }


            float AG_MIN_ALT = Globals.Agents.MinAltitude;
            float AG_MAX_ALT = Globals.Agents.MaxAltitude;

            // make agents stay at min altitude above the asteroid
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, AG_MIN_ALT, time * 1.5f);
            // Avoidance is weighted at 1.5 times the frame time and the pull back toward the
            // asteroid at 0.3 times, so keeping minimum altitude wins over staying close.
            mAgent.StayNearCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, AG_MAX_ALT, time * 0.3f);

            // Steer to target
            mAgent.UpdateDestination(mTarget.Position);
            // Distance is measured in the XY plane only, with Z forced to zero.
            mAgent.Flock(time, 0.1f);

            // Distance to target
            Vector3f delta = new Vector3f(mTarget.Position.X - mAgent.Position.X,
                            				mTarget.Position.Y - mAgent.Position.Y,
                        					0.0f);

            float dist = delta.Length;
            // The agent slows down only when it is within 100 units and the timer is more than 3
            // below zero, meaning no attack has fired for 3 time units past the cooldown.
            if ((mAttackTimer < -3.0) && (dist < 100.0f))
            {
                mAgent.SetSpeed(Agent.Speed.Min);
            }
            else
            {
                mAgent.SetSpeed(Agent.Speed.Max);
            }

		    // Attack!
            if (dist < mAgent.AttackRange && mAttackTimer <= 0.0f)
            {
                // The cooldown is re-armed before the attack is applied; a target at range is then
                // hit at most once per AttackRepeatTime.
                mAttackTimer = mAgent.AttackRepeatTime;
                mTarget.AttackedBy(mAgent);
                // The attack line and sound are only produced for visible agents that are on
                // screen; the damage call above happens either way.
                if (mAgent.IsVisible() && mAgent.OnScreen)
                {
                    mAgent.DrawAttackLineTo(mTarget);
                    mAgent.PlayAttackSound();
                }
            }

            // If TryTravel picks a state other than Kill, this update returns that state.
            Agent.State travel = TryTravel();
            if (travel != Name)
            {
                Game.StopProfile();
                return travel;
            }

            return Name;
        }
    }
}
