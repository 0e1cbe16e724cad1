/*
 * Builds an L-system string: each character is replaced by the output of the first rule that
 * matches it, and characters with no rule are copied unchanged. Iterate handles one character per
 * call and builds the next generation in mNextIteration. At the end of each pass it swaps that
 * generation in, updates the step counters and sets mCompleted after mMaxIterations passes. The
 * parameterless IterateFull rewrites a whole generation at once and leaves the counters alone.
 * Result is the current generation, so reading it mid-pass gives the previous one.
 */
using System;
using System.Collections.Generic;

namespace Eufloria.Generation
{
    struct Rule
    {
        public char Input;
        public string Output;
        public Rule(char input, string output)
        {
            Input = input;
            Output = output;
        }
    }

    public class LSystem : Generator
    {
        private List<Rule> mRules = new List<Rule>();

        private string mCurrentIteration = "";
        private string mNextIteration = "";

        private int mProgress = 0;

        private int mIteration = 0;
        private int mMaxIterations = 6;

        public LSystem(string startingValue) : base(0, "L-System")
        {
            // A one-character start such as "F" gives an initial estimate of 6 steps.
            mNumSteps = mMaxIterations * startingValue.Length;
            mCurrentIteration = startingValue;
        }

        public void AddRule(char input, string output)
        {
            mRules.Add(new Rule(input, output));
        }

        public override bool Iterate()
        {
            // An empty starting value makes this index fail on the first call.
            string output = mCurrentIteration[mProgress] + "";
            
            // The first matching rule wins, so later rules with the same input are ignored.
            for (int i = mRules.Count, j = 0; j < i; j++)
            {
                Rule r = mRules[j];
                if (r.Input == mCurrentIteration[mProgress])
                {
                    output = r.Output;
                    break;
                }
            }

            mNextIteration += output;

            mSteps++;
            if (mSteps > mNumSteps)
            {
                mSteps = mNumSteps;
            }

            mProgress++;
            if (mProgress == mCurrentIteration.Length)
            {
                mProgress = 0;
                mCurrentIteration = mNextIteration;
                mNextIteration = "";

                mIteration++;

                // With start "F" and rule F to "FF", the first pass ends with "FF", mIteration 1,
                // mNumSteps 12 and mSteps 2.
                mNumSteps = mMaxIterations * mCurrentIteration.Length;
                mSteps = mIteration * mCurrentIteration.Length;

                if (mIteration >= mMaxIterations)
                {
                    mCompleted = true;
                }
            }

            return mCompleted;
        }

        public void IterateFull()
        {
            string output = "";
            int n = mRules.Count;
            for (int i = 0; i < mCurrentIteration.Length; i++)
            {
                string o = mCurrentIteration[i] + "";
                for (int j = 0; j < n; j++)
                {

                    Rule r = mRules[j];
                    if (r.Input == mCurrentIteration[i])
                    {
                        o = r.Output;
                        break;
                    }
                }
                output += o;
            }
            mCurrentIteration = output;
        }

        /// <summary>
        /// Each Iterate call handles one character, so this counts characters, not generations.
        /// </summary>
        public void IterateFull(int iterations)
        {
            for(int i = 0; i < iterations; i++)
            {
                Iterate();
            }
        }

        public string Result
        {
            get
            {
                return mCurrentIteration;
            }
        }

    }
}
