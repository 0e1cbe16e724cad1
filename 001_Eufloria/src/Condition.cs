/*
 * Describes one objective as a team, a verb, a comparison, a number and a noun. It is built either
 * from the parts or by parsing a loose sentence of words. Evaluate reads the running colony game
 * and recomputes Satisfied from scratch, using CompareAndSatisfy for counted nouns. Satisfied
 * changes only through Evaluate or its public setter.
 */
using System;

namespace Eufloria
{
    class Condition
    {
        /// <summary>
        /// Defaults to 1 when neither the constructor nor the text names a team.
        /// </summary>
        private int mTeam = 1;

        public int Team { get { return mTeam; } }
        public eVerb Verb { get { return mVerb; } }
        public eComparison Comparison { get { return mComparison; } }
        public int Number { get { return mNumber; } }
        public eNoun Noun { get { return mNoun; } }

        private eVerb mVerb;
        private eComparison mComparison;
        /// <summary>
        /// Stays -1 until a constructor or a parsed number sets it.
        /// </summary>
        private int mNumber = -1;
        private eNoun mNoun;
        private bool mSatisfied = false;

        public bool Satisfied
        { 
            get { return mSatisfied; }
            set { mSatisfied = value; }
        }

        public enum eVerb
        {
            Own,
            Destroy,
            Create
        }

        public enum eNoun
        {
            Team,
            Teams,
            Asteroid,
            Asteroids,
            Seedlings,
            Trees,
            DysonTrees,
            DefenseTrees
        }

        public enum eComparison
        {
            All,
            Exactly,
            MoreThan,
            LessThan
        }

        /// <summary>
        /// Chains to the four-part constructor first, then overrides the default team.
        /// </summary>
        public Condition(int team, eVerb verb, eComparison comparison, int number, eNoun noun) :
            this(verb, comparison, number, noun)
        {
            mTeam = team;
        }

        public Condition(eVerb verb, eComparison comparison, int number, eNoun noun)
        {
            mVerb = verb;
            mComparison = comparison;
            mNumber = number;
            mNoun = noun;
        }

        /// <summary>
        /// Parse's result is not checked here; it returns true in every case.
        /// </summary>
        public Condition(string text)
        {
            Parse(text);
        }

        public bool Parse(string text)
        {
            // Splits on spaces and commas. Repeated separators give empty tokens, which match no
            // case and are skipped. For example, "team 2 owns all asteroids" parses to team 2,
            // Own, All, Asteroids.
            string[] tokens = text.Split(" ,".ToCharArray());
            int tknCntr, tknSize = tokens.Length;
            bool cameFromVerb = false;

            for (tknCntr = 0; tknCntr < tknSize; tknCntr++)
            {
                // Matching ignores case, and later words overwrite earlier ones. Because every
                // verb resets the comparison to Exactly, a comparison word only takes effect after
                // the verb.
                switch (tokens[tknCntr].ToLower())
                {
                    case "team":
                        // After a verb, "team N" means the noun Team with N as that team's id, as
                        // in "destroy team 3". Before any verb, it sets which team the condition
                        // is for. Either way the next token must be an integer, or int.Parse
                        // throws out of Parse.
                        if (cameFromVerb)
                        {
                            mNoun = eNoun.Team;
                            tknCntr++;
                            mComparison = eComparison.Exactly;
                            mNumber = int.Parse(tokens[tknCntr]);
                        }
                        else
                        {
                            tknCntr++;
                            mTeam = int.Parse(tokens[tknCntr]);
                        }
                        break;


                    case "owns":
                    case "own":
                        mVerb = eVerb.Own;
                        cameFromVerb = true;
                        // An integer directly after the verb becomes the number, as in "own 5
                        // asteroids".
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        mComparison = eComparison.Exactly;
                        break;

                    case "destroy":
                    case "destroys":
                    case "destroyed":
                    case "defeated":
                    case "defeat":
                    case "defeats":
                        mVerb = eVerb.Destroy;
                        cameFromVerb = true;
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        mComparison = eComparison.Exactly;
                        break;

                    case "create":
                    case "created":
                    case "make":
                    case "made":
                    case "plant":
                    case "planted":
                        mVerb = eVerb.Create;
                        cameFromVerb = true;
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        mComparison = eComparison.Exactly;
                        break;


                    // "all" reads no number; it compares against the total that Evaluate supplies.
                    case "all":
                        mComparison = eComparison.All;
                        break;

                    case "more":
                    case "morethan":
                    case ">":
                        // The number must directly follow the keyword, as in "> 3" or "more 3";
                        // any other next token leaves the number unchanged.
                        mComparison = eComparison.MoreThan;
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        break;

                    case "less":
                    case "lessthan":
                    case "<":
                        mComparison = eComparison.LessThan;
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        break;


                    case "teams":
                        mNoun = eNoun.Teams;
                        break;

                    // The following integer is the asteroid index looked up by Evaluate.
                    case "asteroid":
                        mNoun = eNoun.Asteroid;
                        tknCntr = TryParseNumber(tokens, tknCntr);
                        break;

                    case "asteroids":
                        mNoun = eNoun.Asteroids;
                        break;

                    case "trees":
                        // Keeps the more specific noun, so "dyson trees" stays DysonTrees.
                        if (mNoun != eNoun.DysonTrees && mNoun != eNoun.DefenseTrees)
                            mNoun = eNoun.Trees;
                        break;

                    case "dyson":
                    case "dysontrees":
                        mNoun = eNoun.DysonTrees;
                        break;

                    case "defense":
                    case "defensetrees":
                        mNoun = eNoun.DefenseTrees;
                        break;

                    case "seedlings":
                        mNoun = eNoun.Seedlings;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries the token after currentToken. On success it stores the number and returns the
        /// index plus one, so the loop skips the number token. On a non-number or the end of the
        /// array, every exception is swallowed and the index comes back unchanged.
        /// </summary>
        private int TryParseNumber(string[] tokens, int currentToken)
        {
            try
            {
                int num = int.Parse(tokens[currentToken + 1]);
                mNumber = num;
                currentToken++;
            }
            catch
            { // Can't parse num - skip
            }
            return currentToken;
        }

        /// <summary>
        /// This function evaluates this condition and sets the Satisfied member appropriately.
        /// </summary>
        public void Evaluate()
        {
            // If the game isn't colony game we have no business in here!
            ColonyGame game = Game.Instance.ColonyGame;
            // Outside a colony game, Satisfied keeps its previous value.
            if (game == null)
            {
                return;
            }

            // Cleared first because CompareAndSatisfy and the cases below only ever set it to
            // true.
            mSatisfied = false;

            switch (mVerb)
            {
                case eVerb.Own:
                // Create is checked the same way as Own, against current counts.
                case eVerb.Create:
                    switch(mNoun)
                    {
                        case eNoun.Asteroid:
                            // Holds when asteroid mNumber is owned by the condition's team.
                            mSatisfied = game.GetAsteroid(mNumber).Owner == mTeam;
                            break;
                        case eNoun.Asteroids:
                            Empire e = game.GetEmpire(mTeam);
                            // An empire that does not exist leaves the condition unsatisfied.
                            if (e != null)
                            {
                                // For All, the team must own every asteroid in the game.
                                int count = e.OwnedAsteroids.Count;
                                int all = game.Asteroids.Count;
                                CompareAndSatisfy(count, all);
                            }
                            break;
                        case eNoun.Trees:
                            Empire f = game.GetEmpire(mTeam);
                            if (f != null)
                            {
                                int only = f.NumTrees;
                                // With All, the tree count must equal 30000 exactly; the other
                                // comparisons use mNumber.
                                int all = 30000;
                                CompareAndSatisfy(only, all);
                            }
                            break;
                        case eNoun.DysonTrees:
                            Empire g = game.GetEmpire(mTeam);
                            if (g != null)
                            {
                                int only = g.NumDysonTrees;
                                int all = 30000;
                                CompareAndSatisfy(only, all);
                            }
                            break;
                        case eNoun.DefenseTrees:
                            Empire h = game.GetEmpire(mTeam);
                            if (h != null)
                            {
                                int only = h.NumDefenseTrees;
                                int all = 30000;
                                CompareAndSatisfy(only, all);
                            }
                            break;
                        case eNoun.Seedlings:
                            Empire i = game.GetEmpire(mTeam);
                            if (i != null)
                            {
                                int only = i.NumSeedlings;
                                int all = 30000;
                                CompareAndSatisfy(only, all);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case eVerb.Destroy:
                    switch (mNoun)
                    {
                        case eNoun.Teams:
                            int num = 0;
                            // Counts defeated empires other than the condition's own team. With 4
                            // factions and team 1, it checks 0, 2 and 3, and All needs all 3.
                            for (int i = 0; i < ColonyGame.NumFactions; i++)
                            {
                                if (i != mTeam)
                                {
                                    if (game.GetEmpire(i).Defeated)
                                    {
                                        num++;
                                    }
                                }
                            }

                            int only = num;
                            int all = ColonyGame.NumFactions - 1;
                            CompareAndSatisfy(only, all);
                            break;
                        case eNoun.Team:
                            Empire p = game.GetEmpire(mNumber);
                            // A team that does not exist counts as destroyed.
                            if (p == null || p.Defeated)
                            {
                                mSatisfied = true;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Compares a count against the condition and sets Satisfied when it holds.
        /// </summary>
        /// <param name="count">The number found that pertains to the condition.</param>
        /// <param name="all">The max number that the "count" can be.</param>
        private void CompareAndSatisfy(int count, int all)
        {
            // Only ever sets Satisfied to true, so it relies on Evaluate's reset. For example,
            // MoreThan with mNumber 5 holds at a count of 6 but not 5.
            switch (mComparison)
            {
                case eComparison.All:
                    if (count == all)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.Exactly:
                    if (count == mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.MoreThan:
                    if (count > mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
                case eComparison.LessThan:
                    if (count < mNumber)
                    {
                        mSatisfied = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// use when debugging, not necessarily for UI... or could it??
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string noun = mNoun.ToString();
            // Nouns ending in "s" are printed with their comparison, plus the number unless it is
            // All. Singular nouns print the number as an id, as in "Team 1 Destroy Team 3
            // (False)".
            if (noun.EndsWith("s"))
            {
                string comp = mComparison.ToString();
                if (mComparison != eComparison.All)
                    comp += " " + mNumber;
                return "Team " + mTeam + " " + mVerb + " " + comp + " " + noun + " (" + Satisfied + ")";
            }
            else
            {
                return "Team " + mTeam + " " + mVerb + " " + noun + " " + mNumber + " (" + Satisfied + ")";
            }
        }
    }
}
