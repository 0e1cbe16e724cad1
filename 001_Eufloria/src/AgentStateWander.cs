/*
 * Runs one agent's wander behaviour each frame and returns the state it should be in next. It
 * first makes sure the agent belongs to an active asteroid. On a countdown it may pick an enemy
 * seedling, flower or mine near that asteroid to kill, or start an attack on the asteroid's
 * surface. It then checks whether to travel, and otherwise keeps the agent circling between the
 * minimum and maximum altitude. Returning Name keeps the agent wandering. Profile sections nest,
 * so every return first closes each section that is still open.
 */
using Jalromex.Core;

namespace Eufloria
{
    class AgentStateWander : AgentState
    {
        /// <summary>
        /// Counts down by frame time, and the enemy check runs once it drops below zero. It starts
        /// at 0, so the first update after construction or Reset runs the check at once.
        /// </summary>
        private float mWanderAttackTimer = 0.0f;
        private int mDirection = 1;

        public AgentStateWander(Agent a) : base(a, Agent.State.Wander)
        {
        }

        public override void onEnter()
        {
            // Picks -1 or 1 with even odds from the shared game random source.
            mDirection = Game.GameRandom.Next() % 2 == 0 ? -1 : 1;

            mAgent.Wander();
            mAgent.SetSpeed(Agent.Speed.Mid);
            
            base.onEnter();
        }

        public override void onExit()
        {
            base.onExit();
        }

        public override void Reset()
        {
            mWanderAttackTimer = 0.0f;

            base.Reset();
        }

        public override Agent.State Update(float time)
        {
            Game.StartProfile(30L, "Wander");
            // A missing or inactive asteroid is replaced by the nearest one, and the agent is
            // added to its list, before anything else reads CurrentAsteroid.
            if (mAgent.CurrentAsteroid == null || !mAgent.CurrentAsteroid.Active)
            {
                mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);
                mAgent.CurrentAsteroid.Add(mAgent);
            }

            // Nested inside the "Wander" section, which is why the early returns below call
            // StopProfile twice.
            Game.StartProfile(320L, "Check Enemies");
            mWanderAttackTimer -= time;
            if (mWanderAttackTimer < 0.0f)
            {
                mWanderAttackTimer = Globals.Agents.WanderAttackTime;

                // attempt to attack seedlings

                float attackOddsNeutral = 0.8f;

                // Owners 0 and 1 roll against 0.8; any higher owner rolls against 0.4.
                if (mAgent.Owner > 1)
                {
                    attackOddsNeutral = 0.4f;
                }

                if ((float)Game.GameRandom.NextDouble() < attackOddsNeutral)
                {
                    int numFactions = ColonyGame.NumFactions;

                    // Starts at a random faction and steps forward, wrapping to 0, so each faction
                    // is visited once in an order that varies. The agent's own faction is skipped.
                    int seedling = Game.GameRandom.Next(numFactions);
                    for (int i = 0; i < numFactions; ++i)
                    {
                        if (seedling != mAgent.Owner)
                        {
                            DeferredList<Agent> seedlingList = mAgent.CurrentAsteroid.Seedlings(seedling);
                            DeferredList<Flower> flowerList = mAgent.CurrentAsteroid.Flowers(seedling);
                            DeferredList<Mine> mineList = mAgent.CurrentAsteroid.Mines(seedling);

                            System.Collections.Generic.List<GameEntity> enemies = new System.Collections.Generic.List<GameEntity>();
                            
                            foreach (Agent s in seedlingList) enemies.Add(s);
                            foreach (Flower s in flowerList) enemies.Add(s);
                            foreach (Mine s in mineList) enemies.Add(s);

                            if (enemies.Count > 0)
                            {
                                int num = enemies.Count;
                                int index = Game.GameRandom.Next(num);

                                // Enemies must lie within 1.5 max altitudes beyond the asteroid
                                // radius. The value is squared so it can be compared with
                                // DistanceSquaredTo; for example, MaxAltitude 40 and radius 100
                                // give 160, or 25600 squared.
                                float attackRange = (Globals.Agents.MaxAltitude * 1.5f + mAgent.CurrentAsteroid.Radius);
                                attackRange *= attackRange;

                                // Scans from a random index with wraparound, so the first enemy in
                                // range after a random start is chosen rather than always the
                                // first in the list.
                                for (int e = 0; e < num; ++e)
                                {
                                    GameEntity enemy = enemies[index];

                                    // Distance is measured from the enemy to the asteroid, not to
                                    // the agent itself.
                                    if (enemy.DistanceSquaredTo(mAgent.CurrentAsteroid) < attackRange)
                                    {
                                        mAgent.Target = enemies[index];
                                        Game.StopProfile();
                                        Game.StopProfile();
                                        return Agent.State.Kill;
                                    }
                                    ++index;
                                    if (index == num) index = 0;
                                }
                            }
                        }
                        ++seedling;
                        if (seedling == numFactions) seedling = 0;
                    }
                    // attempt to attack asteroids
                }

                // Runs whenever the timer fires, even if the roll failed or no enemy was in range,
                // but only on an asteroid owned by someone else.
                if (mAgent.CurrentAsteroid.Owner != mAgent.Owner && mAgent.TryAttackAsteroid())
                {
                    Game.StopProfile();
                    Game.StopProfile();
                    return Agent.State.AttackSurface;
                }
            }

            // Closes "Check Enemies"; "Wander" stays open until the end or an early return.
            Game.StopProfile();

            // TryTravel returns Name when there is no reason to leave, so any other value is a
            // state change.
            Agent.State s2 = TryTravel();
            if (s2 != Name)
            {
                Game.StopProfile();
                return s2;
            }

            Game.StartProfile(31L, "Avoid circles");
            // Pushes the agent out from below the minimum altitude, and the next call pulls it
            // back inside the maximum altitude.
            mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MinAltitude, time);
            mAgent.StayNearCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MaxAltitude, time);
            Game.StopProfile();

            Game.StopProfile();
            return Name;
        }
    }
}
