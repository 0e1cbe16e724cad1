/*
 * Loads a stochastic grammar from an XML file and expands a start symbol into a list of symbols.
 * The lhs attribute of each rule element becomes a ScfgRule, and each of its rhs children adds a
 * '#'-separated output with a weight. Generate repeatedly replaces the first symbol in the list
 * that names a rule with a randomly chosen expansion, and stops once no symbol names a rule. All
 * rules draw from the one random generator passed to the constructor.
 */
using System.Collections.Generic;
using System.Xml;
using Jalromex.Core;

namespace Jalromex.AI
{
    public class StochasticContextFreeGrammar
    {
        private WwRandom mRNG;
        private Dictionary<string, ScfgRule> mRules;

        public WwRandom RNG
        {
            get { return mRNG; }
        }

        public StochasticContextFreeGrammar(WwRandom rng, string rulesFilename)
        {
            mRNG = rng;

            BuildRules(rulesFilename);
        }

        private void BuildRules(string rulesFilename)
        {
            mRules = new Dictionary<string, ScfgRule>();

            XmlDocument xmlRules = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the file are not
            // fetched.
            xmlRules.XmlResolver = null;
            xmlRules.Load(rulesFilename);

            XmlNodeList ruleNodes = xmlRules.GetElementsByTagName("rule");
            foreach (XmlElement ruleNode in ruleNodes)
            {
                string lhs = ruleNode.GetAttribute("lhs");
                ScfgRule currSCFG = AddRule(lhs);

                XmlNodeList rhsNodes = ruleNode.GetElementsByTagName("rhs");
                foreach (XmlElement rhsNode in rhsNodes)
                {
                    string rhsOutputStr = rhsNode.GetAttribute("output");
                    string rhsWeightStr = rhsNode.GetAttribute("weight");
                    currSCFG.AddRhs(rhsOutputStr, rhsWeightStr, '#');
                }
                currSCFG.Finalise();
            }

        }

        private ScfgRule AddRule(string lhsStr)
        {
            ScfgRule newRule = new ScfgRule(lhsStr, RNG);
            // Dictionary.Add throws ArgumentException if two rule elements share the same lhs.
            mRules.Add(lhsStr, newRule);
            return newRule;
        }

        public List<string> Generate(string startSymbol)
        {
            List<string> symbols = new List<string>();

            symbols.Add(startSymbol);

            bool symbolFound;
            do
            {
                symbolFound = false;

               // The scan restarts at index 0 after every replacement, so the leftmost rule symbol
               // is expanded first; e.g. with S -> "A#b" and A -> "c", [S] becomes [A, b], then
               // [c, b]. A grammar whose expansions never run out of rule symbols keeps looping.
               for (int i=0; i<symbols.Count; i++)
                {
                    string derivative = symbols[i];
                    string[] newSymbols;

                    bool ruleMatched = TryMatchRule(derivative, out newSymbols);
                    if (ruleMatched)
                    {
                        symbols = ApplyReplacement(symbols, i, newSymbols);
                        symbolFound = true;
                        break;
                    }
                }

            } while (symbolFound);

            return symbols;
        }

        private bool TryMatchRule(string s, out string[] newSymbols)
        {
            ScfgRule rule;
            if (mRules.TryGetValue(s, out rule))
            {
                newSymbols = rule.GetRandomRhs();
                return true;
            }

            newSymbols = null;
            return false;
        }

        /// <summary>
        /// Builds a new list from the items before i, then the expansion, then the items after i,
        /// so the rule's own array is copied rather than altered; e.g. i = 1 in [x, S, y] with [a,
        /// b] gives [x, a, b, y].
        /// </summary>
        private List<string> ApplyReplacement(List<string> existing, int i, string[] newSymbols)
        {
            List<string> before;
            if (i > 0)
            {
                before = existing.GetRange(0, i);
            }
            else
            {
                before = new List<string>();
            }

            List<string> after;
            if (i < existing.Count - 1)
            {
                after = existing.GetRange(i + 1, existing.Count - i - 1);
            }
            else
            {
                after = new List<string>();
            }

            List<string> newSymbolList = new List<string>();
            newSymbolList.AddRange(newSymbols);

            List<string> result = before;
            result.AddRange(newSymbolList);
            result.AddRange(after);
            return result;
        }

    }
}
