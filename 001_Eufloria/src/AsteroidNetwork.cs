/*
 * Finds routes between asteroids with an A* solver, limited by a per-frame iteration budget.
 * GetPath draws on a shared budget of 1000 iterations and returns null once that budget is spent.
 * GetPathNow ignores the budget and runs until the search ends. Update must run once per frame: it
 * records the lowest budget left at the end of any frame, then refills it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Jalromex;
using Jalromex.AI;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Eufloria
{
    class AsteroidNetwork
    {
        AsteroidPathSpec mPathSpec;
        AstarSolver<Asteroid> mSolver = new AstarSolver<Asteroid>();
        public List<Asteroid> Route;
        /// <summary>
        /// Every GetPath call within a frame shares this budget, and Update refills it to this
        /// value.
        /// </summary>
        const int mIterationsPerFrame = 1000;
        int mIterationsLeftThisFrame = mIterationsPerFrame;
        int mMinIterationsLeft = mIterationsPerFrame;
        ColonyGame mGame;
        public int IterationsLeftThisFrame
        {
            get
            {
                return mIterationsLeftThisFrame;
            }
        }
        public int MinIterationsLeftEver
        {
            get
            {
                return mMinIterationsLeft;
            }
        }
        public AsteroidNetwork(ColonyGame game)
        {
            mGame = game;
        }
        public List<Asteroid> GetPath(Asteroid start, Asteroid end, bool constrainToEmpire, bool obeySending, int empire)
        {
            if (start == null || end == null) return null;

            Game.StartProfile(5, "A-Star");

            List<Asteroid> rv = null;
            mPathSpec = new AsteroidPathSpec(start, end, constrainToEmpire, obeySending, empire);
            mSolver.RequestPath(mPathSpec);
            
            bool done = false;
            // Example: with 7 iterations left, max becomes 7 and the budget drops to 0. If Process
            // does not finish and uses all 7, the loop ends and this call returns null.
            while (mIterationsLeftThisFrame > 0 && !done)
            {
                // Steps at most 10 iterations at a time, never beyond what is left of the budget;
                // Process takes what it uses off max, and what is left of max is given back.
                int max = 10;
                if (max > mIterationsLeftThisFrame)
                    max = mIterationsLeftThisFrame;
                mIterationsLeftThisFrame -= max;
                if (mSolver.Process(ref max))
                {
                    done = true;
                    rv = mSolver.GetFinishedPath();
                }
                mIterationsLeftThisFrame += max;
            }
            
            // Runs whether or not a path was found.
            mSolver.AbortPath();
 
            Game.StopProfile();
            return rv;
        }
        public List<Asteroid> GetPathNow(Asteroid start, Asteroid end, bool constrainToEmpire, bool obeySending, int empire)
        {
            Game.StartProfile(5, "A-Star");

            List<Asteroid> rv = null;
            mPathSpec = new AsteroidPathSpec(start, end, constrainToEmpire, obeySending, empire);
            mSolver.RequestPath(mPathSpec);
            bool done = false;
            // No budget check here: each Process call may take up to 1000 iterations, and the loop
            // exits only once the solver reports completion.
            while (!done)
            {
                if (mSolver.Process(AsteroidNetwork.mIterationsPerFrame))
                {
                    done = true;
                    rv = mSolver.GetFinishedPath();
                    
                }
            }
            mSolver.AbortPath();
            Game.StopProfile();
            return rv;
        }
        public void Update(float time)
        {
            // The minimum is taken before the refill, so it reflects what the finished frame left.
            mMinIterationsLeft = Math.Min(mMinIterationsLeft, mIterationsLeftThisFrame);
            mIterationsLeftThisFrame = mIterationsPerFrame;
        }

    }
}
