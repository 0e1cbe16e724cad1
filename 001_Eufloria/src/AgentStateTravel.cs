/*
 * Moves an agent along its route of asteroids at full speed, keeping it clear of the asteroid it
 * is nearest to and of any other asteroid it passes. Every 1.0 to 1.3 seconds it resamples the
 * nearest asteroid. If the agent comes within MaxAltitude of that asteroid's surface, the asteroid
 * is revealed and becomes the current one. mRoutePos advances each time the agent reaches the next
 * route asteroid, and once the route is done the target asteroid is cleared and the state returns
 * Wander.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex;
using Jalromex.UI;

namespace Eufloria
{
    class AgentStateTravel: AgentState
    {
        public AgentStateTravel(Agent a) : base(a, Agent.State.Travel) { }

        /// <summary>
        /// The asteroid whose surface is currently avoided; it starts as the agent's current
        /// asteroid and follows route arrivals and overflights.
        /// </summary>
        Asteroid mNearestAsteroid;
        int mRoutePos = 0;

        /// <summary>
        /// Static, so every travelling agent shares the same 1.0 to 1.3 second resampling window.
        /// </summary>
        static float mCheckNearbyAsteroidTimeMin = 1.0f;
        static float mCheckNearbyAsteroidTimeMax = 1.3f;
        float mCheckNearbyAsteroidTimer;
        Asteroid mNearbyAsteroid;

        public override void onEnter()
        {
            mRoutePos = 0;
            mNearestAsteroid = mAgent.CurrentAsteroid;
            mAgent.SetSpeed(Agent.Speed.Max);
            mAgent.SetSteeringMode(Steering.SteeringState.Target);

            ResetCheckNearbyAsteroidTimer();

            mNearbyAsteroid = null;
            
            base.onEnter();
        }


        private void ResetCheckNearbyAsteroidTimer()
        {
            // A random interval in [min, max), which spreads the nearest-asteroid queries of
            // agents that enter together over time.
            mCheckNearbyAsteroidTimer = mCheckNearbyAsteroidTimeMin +
                (mCheckNearbyAsteroidTimeMax - mCheckNearbyAsteroidTimeMin) * (float)Game.GameRandom.NextDouble();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mRoutePos = 0;
            base.Reset();
        }

        public override Agent.State Update(float time)
        {
            mAgent.AvoidCircle(mNearestAsteroid.Position, mNearestAsteroid.Radius, Globals.Agents.MaxAltitude, time * 2.0f);

            // Should we start considering actually targetting a new asteroid?

            mCheckNearbyAsteroidTimer -= time;
            if (mCheckNearbyAsteroidTimer < 0.0f)
            {
                ResetCheckNearbyAsteroidTimer();
                // mNearbyAsteroid keeps its value between samples, so the checks below reuse it
                // until the timer next expires.
                mNearbyAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
            }

            if (mNearbyAsteroid != null && mNearbyAsteroid != mNearestAsteroid)
            {           
                // Avoid it.
                mAgent.AvoidCircle(mNearbyAsteroid.Position, mNearbyAsteroid.Radius, Globals.Agents.MaxAltitude, time * 2.0f);

                // Should we retarget if we overfly it?
                if (mNearbyAsteroid != mAgent.CurrentAsteroid)
                {
                    float sqDist = (mNearbyAsteroid.Position - mAgent.Position).LengthSquared;
                    float dist = (float)Math.Sqrt((double)sqDist) - mNearbyAsteroid.Radius;
                    if (dist < Globals.Agents.MaxAltitude )
                    {
                        // Retarget.
                        if (mAgent.Owner == 1)
                        {
                            // Visibility is tested before Reveal, so the discovery is recorded
                            // only while the asteroid is still hidden from owner 1.
                            if (!mNearbyAsteroid.IsVisible(mAgent.Owner))
                            {
                                Game.Instance.DataRecorder.RecordAsteroidDiscovered(false);
                            }
                        }

                        mNearbyAsteroid.Reveal(mAgent.Owner);

                        // Leaving is called while CurrentAsteroid still points at the old
                        // asteroid, so the switch of references must come after it.
                        mAgent.CurrentAsteroid.Leaving(mAgent);
                        mNearbyAsteroid.Add(mAgent);

                        mAgent.CurrentAsteroid = mNearbyAsteroid;
                        mNearestAsteroid = mNearbyAsteroid;
                    }
                }
            }

            mAgent.Flock(time, 0.07f);

            if (mRoutePos < mAgent.Route.Count)
            {
                Asteroid asteroid = mNearestAsteroid;
            
                Vector3f toAsteroid = asteroid.Position - mAgent.Position;
                // An agent still listed among its current asteroid's seedlings is released once it
                // is more than MaxAltitude above the nearest asteroid's surface.
                if (mAgent.CurrentAsteroid.Seedlings(mAgent.Owner).Contains(mAgent))
                {
                    if (toAsteroid.Length - asteroid.Radius > Globals.Agents.MaxAltitude)
                    {
                        mAgent.CurrentAsteroid.Leaving(mAgent);
                    }
                }


                Vector3f toRoute = mAgent.Route[mRoutePos].Position - mAgent.Position;
                mAgent.UpdateDestination(mAgent.Route[mRoutePos].Position);

                // Arrival means being within MaxAltitude of the route asteroid's surface. That
                // asteroid becomes the avoided one and is revealed, and if it is new it becomes
                // current, before the route index moves on.
                if (toRoute.Length - mAgent.Route[mRoutePos].Radius < Globals.Agents.MaxAltitude)
                {
                    mNearestAsteroid = mAgent.Route[mRoutePos];



                    if (mAgent.Owner == 1)
                    {
                        if (!mNearestAsteroid.IsVisible(mAgent.Owner))
                        {
                            Game.Instance.DataRecorder.RecordAsteroidDiscovered(false);
                        }
                    }


                    mNearestAsteroid.Reveal(mAgent.Owner);

                    if (mNearestAsteroid != mAgent.CurrentAsteroid)
                    {
                        mNearestAsteroid.Add(mAgent);
                        mAgent.CurrentAsteroid = mNearestAsteroid;
                    }
                
                    mRoutePos++;
                }
            }

            // An empty route reaches this at once, so the agent goes straight back to wandering; a
            // two-asteroid route gets here after mRoutePos goes 0, 1, 2.
            if (mRoutePos == mAgent.Route.Count)
            {
                mAgent.TargetAsteroid = null;

                return Agent.State.Wander;
            }

            // Debug lines run from the agent to its nearest, current and target asteroids.
            if (mGame.DebugInfo > 1)
            {
                if (mNearestAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mNearestAsteroid.Position, new ColorF(0.0f, 0.0f, 0.0f, 1.0f), 1.0f);
                }

                if (mAgent.CurrentAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mAgent.CurrentAsteroid.Position, new ColorF(0.0f, 0.0f, 0.0f, 1.0f), 1.0f);
                }
            
                if (mAgent.TargetAsteroid != null)
                {
                    Game.DrawLine(mAgent.Position, mAgent.TargetAsteroid.Position, new ColorF(0.0f, 0.0f, 0.0f, 1.0f), 1.0f);
                }
            }


            return Name;
        }
    }
}
