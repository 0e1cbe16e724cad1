/*
 * Parses a short script into a timed event and runs it from Update against the game clock. The
 * only event type spawns seedlings: while active, it fires every given interval, picks random
 * asteroids of one team and makes their seeders spawn an agent. Start and end times come from the
 * script, and with no end the event never stops once started.
 */
#region USINGZ

using System;
using System.Drawing.Imaging;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;
using Tao.OpenGl;
using SdlDotNet;
using LuaInterface;

#endregion

namespace Eufloria
{
    class GameEvent
    {
        public GameEvent(string script)
        {
            // Words are split on spaces and commas and matched without regard to case. Each
            // keyword takes the next word as its number, so one must follow it, and unknown or
            // empty words are skipped. Example: "spawnseedlings after 30 until 300 every 5 team
            // 3".
            string[] split = script.Split(" ,".ToCharArray());
            for (int i = 0; i < split.Length; i++)
            {
                switch (split[i].ToLower())
                {
                    case "spawnseedling":
                    case "spawnseedlings":
                        mType = Type.SpawnSeedlings;
                        break;

                    case "begin":
                    case "after":
                        i++; mStartTime = float.Parse(split[i]);
                        break;

                    case "end":
                    case "before":
                    case "until":
                        i++; mEndTime = float.Parse(split[i]);
                        break;

                    case "every":
                        i++; mFrequency = float.Parse(split[i]);
                        break;

                    case "team":
                        i++; mTeam = int.Parse(split[i]);
                        break;
                }
            }
        }

        public enum Type
        {
            SpawnSeedlings,
        }

        /// <summary>
        /// Keeps its default, the first and only member, even when the script never names it.
        /// </summary>
        private Type mType;

        private float mStartTime;
        /// <summary>
        /// -1 means no end as long as the start is not negative, since Update treats an end below
        /// the start as open-ended.
        /// </summary>
        private float mEndTime = -1;

        private int mTeam = 2;
        private float mFrequency = 2;
        private bool mStarted = false;
        private float mTimer = 0;

        public void Update(float time)
        {
            if (mStarted == false)
            {
                if (Game.Instance.ColonyGame != null)
                {
                    float t = (float)Game.Instance.ColonyGame.Time;
                    // The event starts only strictly between the start and end times. With no end,
                    // any time after the start works.
                    if (t > mStartTime && (t < mEndTime || mEndTime < mStartTime))
                    {
                        mStarted = true;
                    }
                }
            }
            else
            {
                // Passing the end clears mStarted, and the start test then fails, so the event
                // never restarts. This call still runs one last spawn below.
                if (mEndTime > mStartTime)
                {
                    float t = (float)Game.Instance.ColonyGame.Time;
                    if (t > mEndTime)
                    {
                        mStarted = false;
                    }
                }

                switch (mType)
                {
                    case Type.SpawnSeedlings:

                        Empire empire = Game.Instance.ColonyGame.GetEmpire(mTeam);

                        if (empire != null && empire.OwnedAsteroids.Count > 0)
                        {
                            // mTimer begins at 0, so the first spawn fires on the first active
                            // update and then every mFrequency time units while the team owns
                            // asteroids.
                            mTimer -= time;

                            if (mTimer <= 0)
                            {
                                mTimer = mFrequency;
                                // Up to ten random asteroid picks look for a seeder. Setting d to
                                // 10 ends the search after the current asteroid, but every seeder
                                // on that asteroid spawns because the inner loop keeps going.
                                for (int d = 0; d < 10; d++)
                                {
                                    // Pick an asteroid
                                    int pick = Game.GameRandom.Next() % empire.OwnedAsteroids.Count;

                                    // Search the asteroid for a seeder.
                                    for (int i = 0; i < empire.OwnedAsteroids[pick].Structures.Count; i++)
                                    {
                                        if (empire.OwnedAsteroids[pick].Structures[i] is StructureSeeder)
                                        {
                                            StructureSeeder seeder = (StructureSeeder)empire.OwnedAsteroids[pick].Structures[i];
                                            seeder.SpawnAgent();

                                            d = 10;
                                        }
                                    }
                                }
                            }
                        }



                        break;
                }
            }
        }
    }
}
