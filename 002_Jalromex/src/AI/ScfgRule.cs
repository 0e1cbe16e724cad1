/*
 * Holds one grammar symbol's weighted alternative expansions in a roulette wheel that shares the
 * caller's random generator, and GetRandomRhs returns the symbol array picked by one spin.
 */
using System;
using Jalromex.Core;

namespace Jalromex.AI
{
    public class ScfgRule
    {
        private string mLHS;
        private RouletteWheel<string[]> mRhsSelector;

        internal ScfgRule(string lhs, WwRandom rng)
        {
            mLHS = lhs;
            mRhsSelector = new RouletteWheel<string[]>(rng);
        }

        internal void AddRhs(string outputStr, string weightStr, char splitChar)
        {
            float weight;
            // The weight is parsed with invariant culture, so "0.5" reads the same on every locale
            // and "1,000" gives 1000; an unparsable weight throws ScfgException naming the rule
            // and its output.
            if (Single.TryParse(weightStr, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.NumberFormatInfo.InvariantInfo, out weight))
            {
                string[] outputSymbols = outputStr.Split(splitChar);
                mRhsSelector.AddSlice(outputSymbols, weight);
            }
            else
            {
                throw new ScfgException("Couldn't parse weight value for [" + mLHS + ", " + outputStr + "]");
            }
        }

        internal void Finalise()
        {

        }

        internal string[] GetRandomRhs()
        {
            return mRhsSelector.Spin();
        }
    }

}
