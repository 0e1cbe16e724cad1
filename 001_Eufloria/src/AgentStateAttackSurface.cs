/*
 * An agent state that flies an agent at a point on an enemy asteroid and attacks whatever it finds
 * there. onEnter copies the agent's current target node and structure and picks a random branch
 * end of the structure to aim at. Each Update keeps the agent on an active asteroid and checks for
 * an entrance every 0.2 s. It then steers toward the aim point, attacks on a repeating timer while
 * in range, and returns the next state: AttackCore, Wander, the result of TryTravel, or itself.
 */
using Jalromex.Maths;
using Jalromex;

namespace Eufloria
{
    class AgentStateAttackSurface : AgentState
    {
        RootNode mSurfaceNode;

        Structure mTargetStructure = null;
        TreeElement mTargetTreeNode = null;

        /// <summary>
        /// Starts at a random value in [0, 1), so agents entering together do not all check on the
        /// same frame.
        /// </summary>
        float mCheckForEntranceTimer = (float)Game.GameRandom.NextDouble();

        public AgentStateAttackSurface(Agent a)
            : base(a, Agent.State.AttackSurface)
        {
        }

        public override void onEnter()
        {
            mSurfaceNode = mAgent.CurrentTargetNode;
            mTargetStructure = mAgent.CurrentTargetStructure;
            Retarget();
            mAgent.SetSpeed(Agent.Speed.Mid);
            mAgent.SetSteeringMode(Steering.SteeringState.Charge);
            base.onEnter();
        }

        /// <summary>
        /// Picks one random end from the walk over the structure's tree. With no ends, no branch is
        /// aimed at and Update uses the surface node's position. With no structure, the previous
        /// choice is left unchanged.
        /// </summary>
        private void Retarget()
        {
            if (mTargetStructure != null)
            {
                TreeWalkerEndFinder f = new TreeWalkerEndFinder(mTargetStructure.Base);
                f.Walk();
                if (f.Result.Count > 0)
                    this.mTargetTreeNode = f.Result[Game.GameRandom.Next(f.Result.Count)];
                else
                    mTargetTreeNode = null;
            }
        }

        public override void onExit()
        {
            base.onExit();
        }

        /// <summary>
        /// Also starts random; Reset zeroes it so the first in-range Update attacks at once.
        /// </summary>
        float mAttackTimer = (float)Game.GameRandom.NextDouble();

        public override void Reset()
        {
            this.mAttackTimer = 0;
            base.Reset();
        }

        public override Agent.State Update(float time)
        {
            // The code below reads CurrentAsteroid without a null check, so an agent without an
            // active asteroid is first attached to the nearest one.
            if (mAgent.CurrentAsteroid == null || !mAgent.CurrentAsteroid.Active)
            {
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                mAgent.CurrentAsteroid.Add(mAgent);
            }

            mAttackTimer -= time;
            mCheckForEntranceTimer -= time;

            if (mCheckForEntranceTimer < 0)
            {
                mCheckForEntranceTimer = 0.2f;
                if (mAgent.CheckForEntrance())
                {
                    return Agent.State.AttackCore;
                }
            }

            // Once the asteroid belongs to the agent's owner, both targets are cleared and the
            // agent wanders.
            if (mAgent.CurrentAsteroid.Owner == mAgent.Owner)
            {
                mAgent.CurrentTargetNode = null;
                mAgent.CurrentTargetStructure = null;
                return Agent.State.Wander;
            }

            Vector3f target = mSurfaceNode.Position;

            if (mTargetStructure != null)
            {
                // Dropping the structure makes the in-range branch below fall through to the
                // surface-node check.
                if (!mTargetStructure.Active)
                    mTargetStructure = null;
                if (mTargetTreeNode != null)
                    target = mTargetTreeNode.End;
            }

            float minAltitude = Globals.Agents.MinAltitude;
            mAgent.UpdateDestination(target);
            Vector3f diff = new Vector3f(target.X - mAgent.Position.X, target.Y - mAgent.Position.Y, 0);
            float dist = diff.Length;
            // With dist 400, the clearance is min(100, MinAltitude) and the avoidance step is time
            // × min(3, 2) = 2 × time; the step is capped at 3 × time from dist 600 on.
            float min = System.Math.Min(dist / 4, minAltitude);
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, min,
                time * System.Math.Min(3, dist / 200.0f));

            mAgent.Flock(time, 0.1f);

            if (dist < mAgent.AttackRange)
            {
                if (mTargetStructure != null)
                {
                    bool makeSound = true;
                    // Catches up on missed attacks. With the timer at -0.5 and a repeat time of
                    // 0.2, it attacks three times (-0.3, -0.1, 0.1), but the visual effects and
                    // sound play only once.
                    while (mAttackTimer <= 0)
                    {
                        mAttackTimer += mAgent.AttackRepeatTime;
                        mTargetStructure.AttackedBy(mAgent);
                        if (makeSound)
                        {
                            makeSound = false;
                            if (mAgent.IsVisible() && mAgent.OnScreen)
                            {
                                if (this.mTargetTreeNode != null)
                                {
                                    mTargetTreeNode.HitBy(mAgent);
                                }
                                if (this.mTargetTreeNode != null)
                                    mAgent.DrawAttackLineTo(mTargetTreeNode.End);
                                else
                                    mAgent.DrawAttackLineTo(mTargetStructure);
                                mAgent.PlayAttackSound();
                            }
                        }
                    }
                }
                else if (mAgent.CurrentTargetNode != null)
                {
                    // With no structure left, a target node on this asteroid leads to the core
                    // attack; a node elsewhere clears both targets.
                    if (mAgent.CurrentAsteroid.ContainsSurfaceNode(mAgent.CurrentTargetNode))
                    {
                        return Agent.State.AttackCore;
                    }
                    else
                    {
                        mAgent.CurrentTargetNode = null;
                        mAgent.CurrentTargetStructure = null;
                        return Agent.State.Wander;
                    }
                }
            }

            // TryTravel can hand the agent to another state even while it is attacking.
            Agent.State next = TryTravel();

            if (next != Name)
            {
                Game.StopProfile();
                return next;
            }

            return Name;
        }
    }
}
