/*
 * Flies an agent toward a target structure's position and, once within a randomly chosen distance
 * of it, dives into its current asteroid, where it plants grass and dies. onEnter picks that
 * distance and a matching cruise altitude. Update steers toward the target at that altitude until
 * the trigger distance, then heads for the asteroid's centre and returns Dead once inside its
 * radius.
 */
using System;

using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.UI;
namespace Eufloria
{
    class AgentStatePlant : AgentState
    {
        Vector3f mTarget;

        public AgentStatePlant(Agent a)
            : base(a, Agent.State.Plant)
        {

        }
        /// <summary>
        /// Both defaults are replaced in onEnter before any update uses them.
        /// </summary>
        float mSquaredDistToTree = 5000.0f;
        float mAltitude = 250.0f;

        public override void onEnter()
        {
            base.onEnter();
            mAgent.SetSpeed(Agent.Speed.Min);
            // The squared trigger distance ranges from 2500 to 82500, and the altitude is half its
            // root. A draw of 0.5 gives 42500, a root of about 206 and an altitude of about 103.
            mSquaredDistToTree = (float)(2500.0f + Game.GameRandom.NextDouble() * 80000.0f);
            mAltitude = (float)Math.Sqrt(mSquaredDistToTree) / 2.0f;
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
            if (mAgent != null && mAgent.CurrentTargetStructure != null)
            {
                // Without a target structure, the last stored position stays in use.
                mTarget = mAgent.CurrentTargetStructure.Position;
            }

            bool doTravelStuff = true;

            Vector3f vecToTarget = mTarget - mAgent.Position;
            float squaredDistToTarget = vecToTarget.LengthSquared;

            if (squaredDistToTarget < mSquaredDistToTree)
            {
                doTravelStuff = false;

                // Head for our asteroid.
                Asteroid asteroid = mAgent.CurrentAsteroid;
                Vector3f vecToAsteroid = asteroid.Position - mAgent.Position;
                mAgent.UpdateDestination(asteroid.Position);

                if (vecToAsteroid.LengthSquared < asteroid.Radius * asteroid.Radius)
                {
                    // Grass is only spawned when a target structure exists, but the agent leaves
                    // its asteroid and dies either way.
                    if (mAgent.CurrentTargetStructure != null)
                    {
                        Grass newFlower = Game.Instance.ColonyGame.Grass.Get(mAgent.Attribs);
                        if (newFlower != null) // Should only fail if we run out of indices.
                        {
                            newFlower.Reset(mAgent.CurrentTargetStructure, mAgent.CurrentAsteroid, mAgent);
                        }

                        mAgent.PlayPlantSound();
                    }
                    
                    mAgent.CurrentAsteroid.Leaving(mAgent);
                    return Agent.State.Dead;
                }
            }

            if (doTravelStuff)
            {
                mAgent.UpdateDestination(mTarget);

                mAgent.Flock(time, 0.3f);

                float trueAltitude = Globals.Agents.MinAltitude + mAltitude;

                mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, trueAltitude, time);
            }



            return Name;
        }
    }
}
