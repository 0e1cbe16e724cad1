using System;
using System.Collections.Generic;

using Jalromex.Maths;
using Jalromex.Core;

namespace Eufloria
{
    /// <summary>
    /// Pairs a grace delay with the asteroid an AI may target once the delay is over.
    /// </summary>
    class EnemyAIGraceTimer
    {
        public float Time;
        public Asteroid Asteroid;
        /// <summary>
        /// A representation of the amount of time an enemy must wait before sending for a target, and the asteroids that they will send for after.
        /// </summary>
        /// <param name="time">The grace time</param>
        /// <param name="asteroid">The target</param>
        public EnemyAIGraceTimer(float time, Asteroid asteroid)
        {
            Time = time;
            Asteroid = asteroid;
        }
    }

    /// <summary>
    /// Per-faction view of the map. The lists and counts are rebuilt every update by
    /// UpdateAsteroidLists, so their contents last only until the next rebuild.
    /// </summary>
    class Empire
    {
        /// <summary>
        /// The faction the player controls.
        /// </summary>
        public const int HumanFaction = 1;

        /// <summary>
        /// Whether this entity is in existence, or has been defeated
        /// </summary>
        public bool Defeated=false;
        /// <summary>
        /// Shared by all empires. The ColonyGame setter must be called before UpdateAsteroidLists
        /// or OwnsAsteroidID is used.
        /// </summary>
        protected static ColonyGame mGame;
        /// <summary>
        /// The owner index of this entity
        /// </summary>
        public int Owner;
        
        /// <summary>
        /// All the owned asteroids in the game.
        /// </summary>
        protected List<Asteroid> mOwnedAsteroids = new List<Asteroid>();
        /// <summary>
        /// All the owned asteroids as returned by a call to the function GetOwnedAsteroids.
        /// </summary>
        public List<Asteroid> OwnedAsteroids { get { return mOwnedAsteroids; } }
        /// <summary>
        /// The amount of ownde asteroids
        /// </summary>
        /// <returns>The amount of owned asteroids.</returns>
        public int GetNumOwnedAsteroids() { return mOwnedAsteroids.Count; }

        protected List<Asteroid> mVisibleAsteroids = new List<Asteroid>();
        /// <summary>
        /// All the visible asteroids in the game.
        /// </summary>
        public List<Asteroid> VisibleAsteroids { get { return mVisibleAsteroids; } }
        /// <summary>
        /// The amount of visible asteroids
        /// </summary>
        /// <returns>The amount of visible asteroids</returns>
        public int GetNumVisibleAsteroids() { return mVisibleAsteroids.Count; }

        public static ColonyGame ColonyGame { set { mGame = value; } }

        public int NumSeedlings;
        public int NumTrees;
        public int NumDysonTrees;
        public int NumDefenseTrees;

        /// <summary>
        /// Stores two estimates on the asteroid for this owner. Defense counts core health and
        /// trees; battle counts seedlings at mid-range health plus defense trees scaled by the
        /// asteroid's strength attribute. Seedlings and trees are only counted when the asteroid is
        /// visible to this owner.
        /// </summary>
        public virtual void ProcessAsteroid(Asteroid a)
        {
            float defrate = 0;
            float batrate = 0;
            if (a.Owner == Owner)
            {
                defrate += a.CoreHealth;
            }
            if (a.IsVisible(Owner))
            {
                int numseeds = a.GetNumSeedlings(Owner);
                batrate += numseeds *(Globals.Agents.MinHealth + (Globals.Agents.MaxHealth - Globals.Agents.MinHealth) * 0.5f);
                if (a.Owner == Owner)
                {
                    // Each Dyson or defense tree adds 20% of mid-range structure health to
                    // defense.
                    float drate = (Globals.Structures.MinHealth + (Globals.Structures.MaxHealth - Globals.Structures.MinHealth) * 0.5f) * 0.2f;
                    defrate += a.GetNumDysonTrees() * drate;

                    // Defense-tree attack rises with strength. For example, with MinHealth 100,
                    // MaxHealth 300 and strength 0.5, this gives 200 * 0.3 = 60 per tree.
                    float drd = (Globals.Structures.MinHealth + (Globals.Structures.MaxHealth - Globals.Structures.MinHealth)*a.Attribs.Strength) * 0.3f;
                    batrate += a.GetNumDefenseTrees() * drd;
                    defrate += a.GetNumDefenseTrees() * drate;
                }
            }
            a.SetBattleRating(Owner, batrate);
            a.SetDefenseRating(Owner, defrate);
        }

        /// <summary>
        /// Symbol is created from the owner index in the constructor.
        /// </summary>
        internal EmpireSymbol Symbol
        {
            get
            {
                return mSymbol;
            }
            set
            {
                mSymbol = value;
            }
        }

        private EmpireSymbol mSymbol;
        /// <summary>
        /// Generates a new empire for the given owner.
        /// </summary>
        /// <param name="owner">The owner index of the empire.</param>
       public Empire(int owner)
        {
            Owner = owner;
            mSymbol = new EmpireSymbol(Owner);
        }

        /// <summary>
        /// Clears the list of asteroids at the start of the cycle where the contents of UpdateAsteroidLists is done
        /// </summary>
        public void ClearList()
        {
            mOwnedAsteroids.Clear();
            mVisibleAsteroids.Clear();
        }
        /// <summary>
        /// Adds an asteroid to the list of owned asteroids
        /// </summary>
        /// <param name="a"></param>
        public void AddAsteroid(Asteroid a)
        {
            mOwnedAsteroids.Add(a);
        }

        /// <summary>
        /// Determines whether an asteroid of a given ID is currently owned by the agent.
        /// </summary>
        /// <param name="ID">The ID of the asteroid</param>
        /// <returns>Whether the asteroid is owned by the player</returns>
        public bool OwnsAsteroidID(int ID)
        {
            // An unknown ID returns false rather than being looked up in the list.
            Asteroid a = mGame.GetAsteroid(ID);
            if (a == null) { return false; }
            return mOwnedAsteroids.Contains(a);
        }

        /// <summary>
        /// Sets the empire to a defeated state.
        /// </summary>
        public virtual void Reset()
        {
            Defeated = true;
        }

        /// <summary>
        /// Updates the AI on each frame.
        /// </summary>
        /// <param name="time">Time since the last update</param>
        public virtual void Update( float time)
        {
        }
        /// <summary>
        /// Activates the AI
        /// </summary>
        public virtual void Activate()
        {

        }
        /// <summary>
        /// Repopulates the list of owned asteroids. Needs to be called once per update before any AI is updated
        /// </summary>
        public static void UpdateAsteroidLists(Empire[]empires)
        {
            // Clears every empire first, because the loop below only adds. Skipping this would
            // count asteroids and units twice on each call.
            for (int i = 0; i < empires.Length; i++)
            {
                empires[i].ClearList();
                empires[i].NumSeedlings = 0;
                empires[i].NumTrees = 0;
                empires[i].NumDysonTrees = 0;
                empires[i].NumDefenseTrees = 0;
            }
            for (int i = 0; i < mGame.Asteroids.Count; i++)
            {
                // The owner value indexes straight into empires, so every owner value must be a
                // valid index into the array, including the value used for unowned asteroids.
                int owner = mGame.Asteroids[i].Owner;
                // An asteroid counts as owned only if it is visible to its own owner.
                if (mGame.Asteroids[i].IsVisible(owner))
                {
                    empires[owner].AddAsteroid(mGame.Asteroids[i]);
                }
                for (int fac = 0; fac < empires.Length; fac++)
                {
                    if (mGame.Asteroids[i].IsVisible(fac))
                    {
                        empires[fac].VisibleAsteroids.Add(mGame.Asteroids[i]);
                    }
                }
                // Trees are counted for the asteroid's owner, not for each structure's own owner.
                foreach (Structure s in mGame.Asteroids[i].Structures)
                {
                    if (s.CountsInEmpire)
                    {
                        empires[owner].NumTrees++;
                        if (s is StructureSeeder) { empires[owner].NumDysonTrees++; }
                        if (s is StructureDefense) { empires[owner].NumDefenseTrees++; }
                    }

                }
            }

            // Seedlings are counted by their own owner, which must also be a valid empire index.
            foreach (Agent a in mGame.Seedlings.Actives)
            {
                if (a.CountsInEmpire)
                {
                    empires[a.Owner].NumSeedlings++;
                }
            }
        }


        /// <summary>
        /// Gets a random asteroid from the list of owned asteroids.
        /// </summary>
        /// <returns></returns>
        public Asteroid GetRandomAsteroid()
        {
            // Returns null when nothing is owned, so callers must check for it.
            if (mOwnedAsteroids.Count == 0) { return null; }
            return mOwnedAsteroids[Game.GameRandom.Next(mOwnedAsteroids.Count)];
        }
    }
}
