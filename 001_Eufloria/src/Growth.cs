/*
 * Grows a structure's shape by rewriting a list of syllables, each a character with a growth
 * fraction from 0 to 1. Rules map one character to a replacement string. Tick rewrites one
 * syllable at a time as it walks the list, and Update runs batches of Ticks on a timer. Update
 * also tops up growth on a rotating window of syllables. A pass over the list only advances the
 * iteration once an Update found nothing left to grow, so rewriting and growing alternate until
 * TargetIteration is reached.
 */
namespace Eufloria
{
    using System;
    using System.Collections.Generic;
    using Jalromex.Maths;

    internal class Syllable
    {
        public char Value;
        public float Growth;

        public Syllable(Syllable value) : this(value.Value, value.Growth)
        {
        }
        public Syllable(char value) : this(value, 0)
        {
        }

        public Syllable(char value, float growth)
        {
            Value = value;
            Growth = growth;
        }

        /// <summary>
        /// Adds growth capped at 1 and reports whether the syllable was below 1 before the call.
        /// For example, at 0.9 Grow(0.3) sets 1 and returns true, and the next call returns false.
        /// Even a zero amount returns true while the syllable is below 1.
        /// </summary>
        public bool Grow(float amount)
        {
            if (Growth < 1)
            {
                Growth += amount;
                if (Growth > 1)
                {
                    Growth = 1;
                }
                return true;
            }

            return false;
        }
    }

    internal struct GrowthRule
    {
        public Syllable Input;
        public Syllable[] Output;

        /// <summary>
        /// Copies the array of references: later changes to the caller's array do not reach the
        /// rule, but the Syllable objects themselves are shared.
        /// </summary>
        public GrowthRule(Syllable input, Syllable[] output)
        {
            Input = input;
            Output = new Syllable[output.Length];
            for (int i = 0; i < output.Length; i++)
            {
                Output[i] = output[i];
            }
        }
    }    

    internal class Growth
    {
        private Structure mParent;
        private List<Syllable> mCurrentState = new List<Syllable>();
        private List<GrowthRule> mRules;
        /// <summary>
        /// Index of the next syllable Tick will rewrite; reaching the end of the list ends the
        /// current pass.
        /// </summary>
        private int mCurrentLocation;
        private int mIteration;
        private float mCurrentIterationCounter;
        private float mIterationTime;
        public float Distance;
        public float Angle;
        /// <summary>
        /// Rotating index of the next syllable to receive growth in Update, wrapping to 0 at the
        /// end of the list.
        /// </summary>
        private int mGrowSectionCounter;
        public int TargetIteration = 5;
        public int IterationCap = 5;
        private int mGrowSections = 8;
        /// <summary>
        /// Growth rate per iteration, indexed by mIteration. The constructor copies four rates and
        /// leaves the last one at zero.
        /// </summary>
        public float[] GrowthSpeed = new float[5];
        private bool mGrowing = true;
        public float mWaveCounter;

        public List<Syllable> CurrentState
        {
            get { return mCurrentState; }
        }

        public int Iteration
        {
            get { return mIteration; }
        }

        public bool Growing
        {
            get { return mGrowing; }
        }

        private Stack<Vector3f> mStack = new Stack<Vector3f> ();

        /// <summary>
        /// Growthspeed needs at least four entries. Distance falls in [2.5, 3.5) and Angle in
        /// [0.05, 0.25), both drawn from the game's random source. TargetIteration becomes 4 while
        /// IterationCap stays 5.
        /// </summary>
        public Growth(Structure parent, float tickDuration, float[] Growthspeed, string startingValue)
        {
            mParent = parent;
            if (mRules == null)
            {
                mRules = new List<GrowthRule>();
            }

            // The starting string becomes the initial syllables, all at growth 0.
            mCurrentState.InsertRange(0, GetOutput(startingValue));

            mCurrentIterationCounter = 0;
            mIterationTime = tickDuration;

            Distance = (float)(Game.GameRandom.NextDouble() * 1.0) + 2.5f;
            Angle = ((float)(Game.GameRandom.NextDouble() * 0.2) + 0.05f);
            TargetIteration = 4;
            for (int i = 0; i < 4; i++)
                GrowthSpeed[i] = Growthspeed[i];
            GrowthSpeed[4] = 0.0f;
        }

        /// <summary>
        /// Rules are appended, and Tick uses the first rule whose input matches, so an earlier rule
        /// for a character hides any later ones.
        /// </summary>
        public void AddRule(char input, string output)
        {
            GrowthRule r;
            r = new GrowthRule();
            Syllable s = new Syllable(input);
            r.Input = s;
            r.Output = GetOutput(output);
            mRules.Add(r);
        }

        private Syllable[] GetOutput(string s)
        {
            Syllable[] output = new Syllable[s.Length];

            for (int i = 0; i < s.Length; i++)
            {
                output[i] = new Syllable(s[i]);
            }

            return output;
        }

        public bool Update(float time)
        {
            // Kept in [0, 2π) by subtracting one full turn whenever it passes 2π.
            mWaveCounter += time;
            if (mWaveCounter > (float)(2 * System.Math.PI))
            {
                mWaveCounter -= (float)(2 * System.Math.PI);
            }

            if (mIteration < IterationCap)
            {
                mCurrentIterationCounter += time;

                // Each elapsed interval runs (mIteration + 1) squared Ticks, for example 9 at
                // iteration 2. Subtracting the interval rather than zeroing the counter keeps the
                // leftover time.
                if (mCurrentIterationCounter > mIterationTime)
                {
                    int further = (mIteration + 1);
                    further *= further;
                    for (int i = 0; i < further; i++)
                    {
                        Tick();
                    }
                    mCurrentIterationCounter -= mIterationTime;
                }
            }
            bool anyGrown = false;

            int count = mCurrentState.Count;
            // Growth per visit shrinks as iterations advance. With IterationCap 5, iteration 1
            // gives a factor of 5 * 5 = 25; at iteration 4 the factor is 4, but that iteration's
            // rate is zero.
            float it = IterationCap - mIteration + 1;
            float growth = time * GrowthSpeed[mIteration] * it * it;

            // Visits 8 syllables per iteration level, round-robin, so a short list can have the
            // same syllable visited twice in one call. At iteration 0 nothing is visited, so
            // mGrowing turns false and the first pass may end at once.
            for (int i = 0; i < mGrowSections * mIteration; i++)
            {
                if (mGrowSectionCounter >= count)
                    mGrowSectionCounter = 0;

                if (mCurrentState[mGrowSectionCounter++].Grow(growth))
                {
                    anyGrown = true;
                }
            }

            mGrowing = anyGrown;

            return anyGrown;
        }

        /// <summary>
        /// Replaces the syllable at mCurrentLocation with fresh copies of its rule's output, then
        /// steps past them so new syllables are not rewritten again in the same pass. Syllables
        /// with no rule are skipped. At the end of the list, the next pass starts only when the
        /// last Update grew nothing and TargetIteration has not been reached; otherwise the call
        /// does nothing.
        /// </summary>
        private void Tick()
        {
            if (mCurrentLocation >= mCurrentState.Count) //end condition
            {
                if (!mGrowing && mIteration < TargetIteration)
                {
                    mCurrentLocation = 0;
                    mIteration++;
                }
            }
            else
            {
                GrowthRule? rule = null;
                Syllable currentSyllable = mCurrentState[mCurrentLocation];
                //apply rule
                Syllable[] ruleResult = null;
                for (int i = 0, c = mRules.Count; i < c; i++)
                {
                    rule = mRules[i];
                    if (rule.Value.Input.Value == currentSyllable.Value)
                    {
                        int syllables = rule.Value.Output.Length;
                        ruleResult = new Syllable[syllables];
                        for (int j = 0; j < syllables; j++)
                        {
                            ruleResult[j] = new Syllable(rule.Value.Output[j]);
                        }
                        break;
                    }
                }

                if (ruleResult != null)
                {
                    float existingGrowth = currentSyllable.Growth;
                    mCurrentState.RemoveAt(mCurrentLocation);
                    mCurrentState.InsertRange(mCurrentLocation, ruleResult);
                    // When the replacement begins with the same character, that syllable keeps the
                    // old growth, so an extending segment does not restart from zero. For example,
                    // rule A -> AB turns A at 0.7 into A at 0.7 followed by a new B at 0.
                    if (mCurrentState[mCurrentLocation].Value == currentSyllable.Value)
                    {
                        mCurrentState[mCurrentLocation].Growth = existingGrowth;
                    }
                    mCurrentLocation += ruleResult.Length;
                }
                else
                {
                    mCurrentLocation++;
                }

            }
        }
    }
}
