/*
 * Models one asteroid as a game entity and tracks everything on it. It keeps per-faction lists of
 * seedlings, flowers and mines, the trees growing from surface root nodes, its links to nearby
 * asteroids, core health, and battle and sound state. Activate sets size, name and send range from
 * the attributes, and PostInitialise runs after neighbours are linked. Each Update then refreshes
 * cached counts, battle tracking, child trees and nodes, and the looping sound. Render and
 * RenderAtmosphere draw the body, rings, roots and core as triangle fans through static vertex
 * buffers that every asteroid shares. Seedlings arrive and leave through Add/Leaving, can be sent
 * to other asteroids within range, and can be spent to plant trees, while attacks on the core can
 * change the owner.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using SdlDotNet;
using System.Drawing;


namespace Eufloria
{
/// <summary>
/// An asteroid entity whose per-faction collections are indexed by faction number from 0 to
/// ColonyGame.NumFactions - 1. Every per-faction accessor assumes Activate has already built the
/// lists.
/// </summary>
class Asteroid : GameEntity
{
    /// <summary>
    /// Caps how many triangle sections a circle is drawn with. mDrawVerts is sized from this value,
    /// and each render pass fills only its first numSections entries.
    /// </summary>
    private const int mMaxNumSectionsToDraw = 96;

    /// <summary>
    /// Identifier passed to the Lua OnAsteroidTaken and OnAsteroidRevealed callbacks. Save also
    /// writes it for each neighbour so that Load can resolve neighbours by ID.
    /// </summary>
    private int mID;

    public int ID
    {
        get { return mID; }
        set { mID = value; }
    }

    public Vector3f PreInitMovement = new Vector3f();
    public float PreInitHeat;

    #region public members/functions

    /// <summary>
    /// When false, Render skips the camera-rectangle test and always draws. The tooltip show/hide
    /// step is then always reached.
    /// </summary>
    public bool DoFrustumCheck
    {
        get { return mDoFrustumCheck; }
        set { mDoFrustumCheck = value; }
    }

    public bool Moveable
    {
        get { return mMoveable; }
        set { mMoveable = value; }
    }

    public bool Initialised
    {
        get { return mInitialised; }
    }

    public string Name
    {
        get { return mName; }
        set { mName = value; }
    }

    /// <summary>
    /// Neighbour links are kept symmetric by FindNeighbours and RemoveFromNeighbours. Update calls
    /// ProcessDeferred on this list at the start of every frame.
    /// </summary>
    public DeferredList<Asteroid> Neighbours
    {
        get { return mNeighbours; }
    }

    /// <summary>
    /// Returns the raw list for the faction, including seedlings in the Plant state. The entry is
    /// null until Activate has created the lists.
    /// </summary>
    public DeferredList<Agent> Seedlings(int faction)
    {
        return mPresentSeedlings[faction];
    }

    public DeferredList<Flower> Flowers(int faction)
    {
        return mPresentFlowers[faction];
    }

    public DeferredList<Mine> Mines(int faction)
    {
        return mPresentMines[faction];
    }

    /// <summary>
    /// Value and battle rating are zeroed for every faction at the start of each Update, before
    /// each empire's ProcessAsteroid call. A value set here therefore lasts only until the next
    /// update.
    /// </summary>
    public float Value(int faction)
    {
        return mValue[faction];
    }

    public void SetValue(int faction, float value)
    {
        mValue[faction] = value;
    }

    public float BattleRating(int faction)
    {
        return mBattleRatings[faction];
    }

    public void SetBattleRating(int faction, float value)
    {
        mBattleRatings[faction] = value;
    }

    /// <summary>
    /// Defense ratings are not reset by Update, so they keep their last set value.
    /// </summary>
    public float DefenseRating(int faction)
    {
        return mDefenseRatings[faction];
    }

    public void SetDefenseRating(int faction, float value)
    {
        mDefenseRatings[faction] = value;
    }

    /// <summary>
    /// Stores the probability and pushes it to every existing structure. Trees added later are not
    /// updated by this call.
    /// </summary>
    public void SetFlowerProbability(float probability)
    {
        mFlowerProbability = probability;
        foreach (Structure structure in mStructures)
        {
            structure.SetFlowerProbability(probability);
        }
    }

    /// <summary>
    /// Counts live, by walking every other faction's list and skipping seedlings in the Plant
    /// state. Unlike GetNumSeedlings(int), it does not use the per-update cache.
    /// </summary>
    public int GetNumSeedlingsExcluding(int faction)
    {
        int numSeedlings = 0;
        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            if (i != faction)
            {
                for (int j = 0; j < mPresentSeedlings[i].Count; j++)
                {
                    if (mPresentSeedlings[i][j].StateMachine.GetCurrentStateName() != Agent.State.Plant)
                    {
                        numSeedlings++;
                    }
                }
            }
        }
        return numSeedlings;
    }

    /// <summary>
    /// Live count across all factions that ignores planting seedlings. It is recomputed on every
    /// call.
    /// </summary>
    public int GetNumSeedlings()
    {
        int numSeedlings = 0;
        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            for (int j = 0; j < mPresentSeedlings[i].Count; j++)
            {
                if (mPresentSeedlings[i][j].StateMachine.GetCurrentStateName() != Agent.State.Plant)
                {
                    numSeedlings++;
                }
            }
        }
        return numSeedlings;
    }

    /// <summary>
    /// Returns the count cached by CalculateNumSeedlings during Update. Seedlings added or removed
    /// since the last update are not reflected until the next one.
    /// </summary>
    public int GetNumSeedlings(int faction)
    {
        return mNumPresentSeedlings[faction];
    }

    /// <summary>
    /// Refreshes the cache behind GetNumSeedlings(int). It counts only seedlings not in the Plant
    /// state, so a faction with 10 listed seedlings of which 3 are planting caches 7.
    /// </summary>
    private void CalculateNumSeedlings(int faction)
    {
        int numSeedlings = 0;
        for (int i = 0; i < mPresentSeedlings[faction].Count; i++)
        {
            if (mPresentSeedlings[faction][i].StateMachine.GetCurrentStateName() != Agent.State.Plant)
            {
                numSeedlings++;
            }
        }
        mNumPresentSeedlings[faction] = numSeedlings;
    }

    public int GetNumFlowers(int faction)
    {
        return mPresentFlowers[faction].Count;
    }

    /// <summary>
    /// Returns the first flower in the faction's list, or null when the faction has none here.
    /// </summary>
    public Flower GetFlower(int faction)
    {
        if (mPresentFlowers[faction].Count > 0)
        {
            return mPresentFlowers[faction][0];
        }
        return null;
    }

    public int GetNumMines(int faction)
    {
        return mPresentMines[faction].Count;
    }

    /// <summary>
    /// Returns the first mine in the faction's list, or null when there are none.
    /// </summary>
    public Mine GetMine(int faction)
    {
        if (mPresentMines[faction].Count > 0)
        {
            return mPresentMines[faction][0];
        }
        return null;
    }

    public int GetNumTrees()
    {
        return mStructures.Count;
    }

    /// <summary>
    /// Returns null for an index at or past the end of the list.
    /// </summary>
    public Structure GetTreeByIndex(int index)
    {
        if (index < mStructures.Count)
        {
            return mStructures[index];
        }
        return null;
    }

    /// <summary>
    /// The parameterless overload counts every Dyson tree, enhanced or not.
    /// </summary>
    public int GetNumDysonTrees()
    {
        return GetNumDysonTrees(true);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a seeder counts when ignoreEnhancement is true, or
    /// when it is neither enhanced nor has an enhancing flower attached.
    /// </summary>
    public int GetNumDysonTrees(bool ignoreEnhancement)
    {
        int numDyson = 0;
        foreach (Structure structure in mStructures)
        {
            if (structure is StructureSeeder && (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement))
            {
                numDyson++;
            }
        }
        return numDyson;
    }

    public StructureSeeder GetOldestDysonTree()
    {
        return GetOldestDysonTree(true);
    }

    /// <summary>
    /// Keeps the seeder with the greatest TotalAge among those that pass the enhancement filter. On
    /// equal ages the earlier one in the list wins because the comparison is strict, and it returns
    /// null when none qualify.
    /// </summary>
    public StructureSeeder GetOldestDysonTree(bool ignoreEnhancement)
    {
        StructureSeeder oldestStructure = null;
        float oldestAge = 0f;
        foreach (Structure structure in mStructures)
        {
            if (structure is StructureSeeder && (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement))
            {
                if (oldestStructure == null)
                {
                    oldestStructure = (StructureSeeder)structure;
                    oldestAge = structure.TotalAge;
                }
                else
                {
                    if (structure.TotalAge > oldestAge)
                    {
                        oldestStructure = (StructureSeeder)structure;
                        oldestAge = structure.TotalAge;
                    }
                }
            }
        }
        return oldestStructure;
    }

    public int GetNumDefenseTrees()
    {
        return GetNumDefenseTrees(true);
    }

    public int GetNumDefenseTrees(bool ignoreEnhancement)
    {
        int numDefense = 0;
        foreach (Structure structure in mStructures)
        {
            if (structure is StructureDefense && (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement))
            {
                numDefense++;
            }
        }
        return numDefense;
    }

    /// <summary>
    /// Same selection as GetOldestDysonTree, but restricted to defense trees.
    /// </summary>
    public StructureDefense GetOldestDefenseTree(bool ignoreEnhancement)
    {
        StructureDefense oldestStructure = null;
        float oldestAge = 0f;
        foreach (Structure structure in mStructures)
        {
            if (structure is StructureDefense && (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement))
            {
                if (oldestStructure == null)
                {
                    oldestStructure = (StructureDefense)structure;
                    oldestAge = structure.TotalAge;
                }
                else
                {
                    if (structure.TotalAge > oldestAge)
                    {
                        oldestStructure = (StructureDefense)structure;
                        oldestAge = structure.TotalAge;
                    }
                }
            }
        }
        return oldestStructure;
    }

    public StructureSeeder GetRandomDysonTree()
    {
        return GetRandomDysonTree(true);
    }

    /// <summary>
    /// Starts at a random index and walks forward with wraparound for at most Count steps,
    /// returning the first qualifying seeder. With an empty list, Next(0) gives 0, the loop never
    /// runs, and the result is null.
    /// </summary>
    public StructureSeeder GetRandomDysonTree(bool ignoreEnhancement)
    {
        StructureSeeder randomStructure = null;

        int index = Game.GameRandom.Next(mStructures.Count);

        for (int i = 0; i < mStructures.Count; i++)
        {
            Structure structure = mStructures[index];
            if (structure is StructureSeeder)
            {
                if (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement)
                {
                    return (StructureSeeder)structure;
                }
            }

            index++;
            if (index == mStructures.Count)
            {
                index = 0;
            }
        }
        return randomStructure;
    }

    public Structure GetRandomTree()
    {
        return GetRandomTree(true);
    }

    /// <summary>
    /// Same wraparound walk as the Dyson version with no type filter. With ignoreEnhancement true
    /// it simply returns the structure at the random start index.
    /// </summary>
    public Structure GetRandomTree(bool ignoreEnhancement)
    {
        Structure randomStructure = null;

        int index = Game.GameRandom.Next(mStructures.Count);

        for (int i = 0; i < mStructures.Count; i++)
        {
            Structure structure = mStructures[index];
            if (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement)
            {
                return structure;
            }

            index++;
            if (index == mStructures.Count)
            {
                index = 0;
            }
        }
        return randomStructure;
    }

    public StructureDefense GetRandomDefenseTree()
    {
        return GetRandomDefenseTree(true);
    }

    /// <summary>
    /// Same wraparound walk, restricted to defense trees, returning null when no defense tree
    /// qualifies.
    /// </summary>
    public StructureDefense GetRandomDefenseTree(bool ignoreEnhancement)
    {
        StructureDefense randomStructure = null;

        int index = Game.GameRandom.Next(mStructures.Count);

        for (int i = 0; i < mStructures.Count; i++)
        {
            Structure structure = mStructures[index];
            if (structure is StructureDefense)
            {
                if (!structure.Enhanced && structure.EnhancingFlower == null || ignoreEnhancement)
                {
                    return (StructureDefense)structure;
                }
            }

            index++;
            if (index == mStructures.Count)
            {
                index = 0;
            }
        }
        return randomStructure;
    }

    /// <summary>
    /// SeedlingCap bounds arrivals through CanAddSeedling and the destination check in the send
    /// methods. SpawnCap bounds CanSpawnSeedling, and TreeCap bounds AddStructure and
    /// AvailableStructureSpace.
    /// </summary>
    public int SeedlingCap
    {
        get { return mSeedlingCap; }
        set { mSeedlingCap = value; }
    }

    public int SpawnCap
    {
        get { return mSpawnCap; }
        set { mSpawnCap = value; }
    }

    public int TreeCap
    {
        get { return mTreeCap; }
        set { mTreeCap = value; }
    }

    public List<Structure> Structures
    {
        get { return mStructures; }
    }

    public float Rotation
    {
        get { return mRotation; }
    }

    public float CoreHealth
    {
        get { return mCoreHealth; }
        set { mCoreHealth = value; }
    }

    /// <summary>
    /// Write-only flag. Update consumes it on its next warning tick, when faction 1 can see the
    /// asteroid.
    /// </summary>
    public bool SendBattleWarning
    {
        set { mSendWarning = value; }
    }

    public float SendDistance
    {
        get { return mSendDistance; }
        set { mSendDistance = value; }
    }

    /// <summary>
    /// The atmosphere is drawn at mRenderRadiusMultiplier times the radius. Render's frustum test
    /// uses this larger radius so the glow is not culled while still on screen.
    /// </summary>
    public override float RenderRadius
    {
        get { return Radius * mRenderRadiusMultiplier; }
    }

    #endregion
    #region private members

    private bool mDoFrustumCheck = true;
    private bool mMoveable = true;
    private bool mInitialised;

    /// <summary>
    /// Linked asteroids within send range of each other, rebuilt by FindNeighbours and restored
    /// from IDs by Load.
    /// </summary>
    private DeferredList<Asteroid> mNeighbours = new DeferredList<Asteroid>();

    /// <summary>
    /// Per-faction seedling counts cached each Update, with Plant-state seedlings excluded.
    /// </summary>
    private int[] mNumPresentSeedlings = new int[ColonyGame.NumFactions];
    /// <summary>
    /// Per-faction presence lists, created fresh in Activate and filled through the Add and Leaving
    /// overloads.
    /// </summary>
    private DeferredList<Agent>[] mPresentSeedlings = new DeferredList<Agent>[ColonyGame.NumFactions];
    private DeferredList<Flower>[] mPresentFlowers = new DeferredList<Flower>[ColonyGame.NumFactions];
    private DeferredList<Mine>[] mPresentMines = new DeferredList<Mine>[ColonyGame.NumFactions];

    private float[] mValue = new float[ColonyGame.NumFactions];
    private float[] mBattleRatings = new float[ColonyGame.NumFactions];
    private float[] mDefenseRatings = new float[ColonyGame.NumFactions];

    /// <summary>
    /// Current colours chase their targets by 1% of the gap per Update, so an ownership change
    /// fades in over many frames.
    /// </summary>
    ColorF mCurrentAtmosphereColour = new ColorF(0f, 0f, 0f, 0f);
    ColorF mTargetAtmosphereColour = new ColorF(0f, 0f, 0f, 0f);
    ColorF mCurrentCoreColour = new ColorF(0f, 0f, 0f, 0f);
    ColorF mTargetCoreColour = new ColorF(0f, 0f, 0f, 0f);

    private float mFlowerProbability = Globals.Structures.FlowerProbability;
    /// <summary>
    /// Counts down to the next achievement check. The constructor starts it at a random 0-2 so that
    /// asteroids do not all check on the same frame.
    /// </summary>
    private float mCheckAchievementTimer;

    private int mSeedlingCap = 500;
    private int mSpawnCap = 32;
    private int mTreeCap = 5;

    //key attributes
    List<Structure> mStructures = new List<Structure>();
    /// <summary>
    /// Root nodes on the surface, each of which can host at most one structure, as checked by
    /// GetFreeSurfaceNode.
    /// </summary>
    List<RootNode> mSurfaceNodes = new List<RootNode>();

    private string mName;

    private AsteroidToolTip mAsteroidToolTip;

    private float mRotation;

    private float mCoreHealth = 100f;
    public float MaxCoreHealth = 100f;
    private float mWarningTimer = 0f;
    private float mWarningFrequency = 2f;
    private bool mSendWarning = false;

    /// <summary>
    /// -1 means no looping sound channel is held. mLoopSample records the owner value used when the
    /// loop was started.
    /// </summary>
    private int mLoopChannel = -1;
    private int mLoopSample = -1;
    /// <summary>
    /// Pan values last applied to the loop channel. They are reset to 0 when the loop stops.
    /// </summary>
    private int leftpan, rightpan;
    private float mSendDistance = -1;

    #endregion


    /// <summary>
    /// Name fragments shared by all asteroids and built once, by the first constructor call. Index
    /// 0 holds the first part, 1 the middle and 2 the last.
    /// </summary>
    private static List<string>[] mFragments = null;
    private float mTargetVolume;
    private float mCurrentVolume;
    /// <summary>
    /// Static scratch buffers that every asteroid overwrites while rendering. Render fills
    /// mDrawVerts in its body pass and reuses it for the polygon ring, so nothing else may write it
    /// in between.
    /// </summary>
    private static Vector3f[] mDrawVerts = new Vector3f[mMaxNumSectionsToDraw * 4];
    private static Vector3f[] mDrawVerts2 = new Vector3f[3];
    private static Vector2f[] mTexVerts = new Vector2f[3];
    private int mSprayTimer = 0;
    /// <summary>
    /// Factor by which the atmosphere radius exceeds the body radius.
    /// </summary>
    private static float mRenderRadiusMultiplier = 5.0f;

    #region public methods

    /// <summary>
    /// Builds the shared name fragments on first use, resets the shared texture coordinates, and
    /// registers this asteroid's hidden tooltip window with the UI.
    /// </summary>
    public Asteroid()
    {
        mCheckAchievementTimer = (float)Game.GameRandom.NextDouble() * 2.0f;

        // The fragment lists are built only once. Because they consume LevelRandom values, the
        // level random sequence shifts by the first construction.
        if (mFragments == null)
        {
            mFragments = new List<string>[3];

            string[] firstFragments = {
				"AS",
				"GANY",
				"ELO",
				"DO",
				"ENO",
				"BET",
				"AL",
				"TI",
				"KOR",
				"ITO",
				"FRE",
                "A-",
                "B-",
                "C-"
			};
            mFragments[0] = new List<string>();
            mFragments[0].AddRange(firstFragments);

            string[] middleFragments = {
				"TER",
				"DOS",
				"MEG",
				"MED",
				"SED",
				"PAE",
				"VIT",
				"TRO",
				"ART",
				"BEN",
				"JUN",
				"PAL",
                "BUN",
                "RAN"
			};
            mFragments[1] = new List<string>();
            mFragments[1].AddRange(middleFragments);

            string[] lastFragments = {
				"A",
				"AL",
				"E",
				"ER",
				"ET",
				"I",
				"IN",
				"O",
				"ON",
				"OR"
			};
            mFragments[2] = new List<string>();
            mFragments[2].AddRange(lastFragments);
            // Adds 10 numeric last parts, each between -1223 and -6989. Each one has a 3-in-10
            // chance of gaining one of the three letter suffixes, so an entry looks like "-4051"
            // or "-4051_Z".
            for (int i = 0; i < 10; i++)
            {
                string number = "-" + Game.LevelRandom.Next(1223, 6990);
                switch (Game.LevelRandom.Next(10))
                {
                    case 0: number += "_X"; break;
                    case 1: number += "_Z"; break;
                    case 2: number += "_Y"; break;
                }
                mFragments[2].Add(number);

            }
        }

        // All three texture coordinates sit at half the atmosphere texture width. The first two
        // are equal, so every atmosphere triangle samples the same narrow region.
        float textureSize = Game.GetTextureResource(Game.TextureIndex.Atmosphere).Sprite.TextureWidth / 2;
        mTexVerts[0].X = textureSize;
        mTexVerts[0].Y = 0;
        mTexVerts[1].X = textureSize;
        mTexVerts[1].Y = 0;
        mTexVerts[2].X = textureSize;
        mTexVerts[2].Y = textureSize;


        // Tooltip is created hidden. Render shows or hides it each frame from the overlay setting
        // while the asteroid is on screen.
        mAsteroidToolTip = new AsteroidToolTip();
        mAsteroidToolTip.Hide();

        Game.UI.AddWindow(mAsteroidToolTip);
        mAsteroidToolTip.Asteroid = this;
    }

    /// <summary>
    /// Resets this pooled asteroid from attributes. It takes caps from Globals, builds a name,
    /// creates fresh per-faction lists, picks a random rotation, and derives radius, core health
    /// and send distance from one size value.
    /// </summary>
    public override void Activate(Attributes a)
    {
        base.Activate(a);

        mFlowerProbability = Globals.Structures.FlowerProbability;

        mName = "";
        mSeedlingCap = Globals.Asteroids.SeedlingCap;
        mSpawnCap = Globals.Asteroids.SpawnCap;
        mTreeCap = Globals.Asteroids.MaxTrees;

        // Concatenates one random entry from each of the three fragment lists, for example "AS" +
        // "TER" + "ON".
        for (int i = 0; i < mFragments.Length; i++)
        {
            mName += mFragments[i][Game.LevelRandom.Next(mFragments[i].Count)];
        }
        // New lists discard any seedlings, flowers or mines left from a previous activation.
        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            mPresentSeedlings[i] = new DeferredList<Agent>();
            mPresentFlowers[i] = new DeferredList<Flower>();
            mPresentMines[i] = new DeferredList<Mine>();
        }

        mInitialised = true;
        mSelectable = true;
        mMinSelectableZoom = 0;
        mMaxSelectableZoom = 10;

        mType = EntityType.Asteroid;

        mRotation = (float)(Game.LevelRandom.NextDouble() * 2.0 * Math.PI);

        //determine size from energy, strength and speed
        float sizeVal = a.Energy * Globals.Asteroids.SizeFromEnergy + a.Strength * Globals.Asteroids.SizeFromStrength + a.Speed * Globals.Asteroids.SizeFromSpeed;
        float range = Globals.Asteroids.MaxRadius - Globals.Asteroids.MinRadius;
        sizeVal /= range;
        Utils.Clamp(ref sizeVal, 0.0f, 1.0f);
        float size = Globals.Asteroids.MinRadius + (float)Math.Pow(sizeVal, Globals.Asteroids.RadiusPowerRule) * range;
        if (size > Globals.Asteroids.MaxRadius)
        {
            size = Globals.Asteroids.MaxRadius;
        }
        // Core health uses the same normalised size value with its own power, and the asteroid
        // starts at full health.
        mCoreHealth = MaxCoreHealth = Globals.Asteroids.MinCoreHealth + (float)Math.Pow(sizeVal, Globals.Asteroids.CoreHealthPower) * (Globals.Asteroids.MaxCoreHealth - Globals.Asteroids.MinCoreHealth);

        SetRadius(size);

        // Send distance is derived from the final radius, normalised into 0-1 over the radius
        // range, then shaped by SendPowerRule. PostInitialise may later raise it.
        float sendVal = (Radius - Globals.Asteroids.MinRadius) / range;
        float sendRange = Globals.Asteroids.MinSendDistance + (float)Math.Pow(sendVal, Globals.Asteroids.SendPowerRule) * (Globals.Asteroids.MaxSendDistance - Globals.Asteroids.MinSendDistance);
        mSendDistance = sendRange;

        mBattleTime = 0;
        mFriendlyDeaths = 0;
        mHostileDeaths = 0;
    }

    /// <summary>
    /// Removes this asteroid from neighbour lists, marks its structures inactive, and clears every
    /// present agent's, flower's and mine's asteroid reference. The presence lists themselves are
    /// left untouched.
    /// </summary>
    public void Deactivate()
    {
        RemoveFromNeighbours();

        foreach (Structure structure in mStructures)
        {
            structure.Active = false;
        }

        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            foreach (Agent agent in mPresentSeedlings[i])
            {
                agent.CurrentTargetNode = null;
                agent.CurrentTargetStructure = null;
                agent.CurrentAsteroid = null;
            }
            foreach (Flower flower in mPresentFlowers[i])
            {
                flower.CurrentAsteroid = null;
            }
            foreach (Mine mine in mPresentMines[i])
            {
                mine.CurrentAsteroid = null;
            }
        }
    }

    /// <summary>
    /// Removes the tooltip window registered in the constructor, then clears nodes and structures
    /// before the base shutdown.
    /// </summary>
    public override void Shutdown()
    {
        Game.UI.RemoveWindow(mAsteroidToolTip);

        mSurfaceNodes.Clear();
        mStructures.Clear();

        base.Shutdown();
    }

    /// <summary>
    /// Needs neighbours to be linked already. It raises the send distance to the nearest
    /// neighbour's distance plus 100 when it falls short, sets the starting colours, enforces at
    /// least one tree slot in dark mode, and repositions trees from their root nodes.
    /// </summary>
    public void PostInitialise()
    {
        // With no neighbours, minDist stays at MaxAsteroidNeighbourDist, so a shorter send
        // distance is raised to that value plus 100.
        float minDist = Globals.G.MaxAsteroidNeighbourDist;
        foreach (Asteroid neighbour in mNeighbours)
        {
            minDist = Math.Min(minDist, (Position - neighbour.Position).Length);
        }
        if (mSendDistance < minDist)
        {
            mSendDistance = minDist + 100;
        }

        mCurrentAtmosphereColour = mTargetAtmosphereColour = ColonyGame.GetFactionColour(Owner, 2);
        mCurrentCoreColour = ColonyGame.GetFactionColour(Owner, 1);

        // In dark-mode levels, a tree cap of 0 is bumped to 1 so the asteroid can still hold a
        // tree.
        if (mGame.LevelType == Game.LevelType.DarkMode)
        {
            if (mTreeCap == 0)
            {
                mTreeCap = 1;
            }
        }

        foreach (Structure structure in Structures)
        {
            structure.UpdatePosFromRootNode();
        }
    }

    public void SetRadius(float radius)
    {
        mRadius = radius;
    }

    /// <summary>
    /// Drops non-planting seedlings that now report a different current asteroid. Removal is queued
    /// with RemoveDeferred because the list is being enumerated, and it takes effect when Update
    /// next calls ProcessDeferred on that list.
    /// </summary>
    public void CheckSeedlings()
    {
        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            foreach (Agent agent in mPresentSeedlings[i])
            {
                if (agent.StateMachine.GetCurrentStateName() != Agent.State.Plant && agent.CurrentAsteroid != this)
                {
                    mPresentSeedlings[i].RemoveDeferred(agent);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame step. It applies deferred neighbour changes, fades colours, and, when a game is
    /// attached, runs empire processing, the spray effect, battle warnings, core regeneration, the
    /// seedling recount, and battle tracking. Structures, surface nodes, the sound loop and the
    /// base update follow.
    /// </summary>
    public override void Update(float time)
    {
        mNeighbours.ProcessDeferred();

        // Faction 0's atmosphere target is drawn at 30% of its colour's alpha.
        mTargetAtmosphereColour = ColonyGame.GetFactionColour(Owner, 2);
        if (Owner == 0)
        {
            mTargetAtmosphereColour.A *= 0.3f;
        }
        mCurrentAtmosphereColour = mCurrentAtmosphereColour + (mTargetAtmosphereColour - mCurrentAtmosphereColour) * 0.01f;
        mTargetCoreColour = ColonyGame.GetFactionColour(Owner, 1);
        mCurrentCoreColour = mCurrentCoreColour + (mTargetCoreColour - mCurrentCoreColour) * 0.01f;


        if (mGame != null)
        {
            // Ratings are zeroed before each empire processes the asteroid, so every frame starts
            // from zero.
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                SetValue(i, 0);
                SetBattleRating(i, 0);

                Empire empire = mGame.GetEmpire(i);
                if (empire != null)
                {
                    empire.ProcessAsteroid(this);
                }
            }

            #region spray effect

            // mSprayTimer counts update calls, not time. A capture sets it to 200, giving 200
            // frames of two coloured particles each while the asteroid is visible and on screen.
            if (mSprayTimer > 0)
            {
                mSprayTimer--;
                if (IsVisible() && OnScreen)
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        float rotation = (float)(Math.PI * 2.0 * Game.GameRandom.NextDouble());
                        float scale = mRadius / 2.0f;

                        ColorF color = ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(0, 5));
                        mGame.Particle(ParticleType.Circle, Position, new Vector3f(rotation) * scale * (float)Game.GameRandom.NextDouble(), color, color);
                    }
                }
            }

            #endregion
            // The warning can fire at most once per mWarningFrequency time units. It needs the
            // flag set and faction 1 visibility, and it clears the flag once shown.
            mWarningTimer -= time;
            if (mWarningTimer < 0)
            {
                if (mSendWarning && IsVisible(1))
                {
                    mSendWarning = false;

                    ColorF red = new ColorF(1, 0, 0, 1);
                    mGame.Particle(ParticleType.Warning, Position, new Vector3f(0, 0, 0), red, red);
                }

                mWarningTimer = mWarningFrequency;
            }

            // Core health regenerates by one unit per unit of elapsed time, capped at
            // MaxCoreHealth.
            mCoreHealth += time;
            if (mCoreHealth > MaxCoreHealth)
            {
                mCoreHealth = MaxCoreHealth;
            }

            #region check seedlings

            // Deferred removals must be applied before counting, or seedlings queued by
            // CheckSeedlings would still be counted in the cache.
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                mPresentSeedlings[i].ProcessDeferred();
                CalculateNumSeedlings(i);
            }

            #endregion

            if (IsVisible(1))
            {
                Game.Instance.DataRecorder.RecordMaxSeedlingsOnAsteroid(GetNumSeedlings(1));
            }

            #region battle check

            // With no battle running, a battle starts when the owner has anything here (a
            // non-planting seedling, flower, mine or any tree) and some other faction has at least
            // one non-planting seedling. Starting a battle resets its time and death counts.
            if (!mBattleUnderway)
            {
                mCheckAchievementTimer -= time;
                if (mCheckAchievementTimer < 0)
                {
                    mCheckAchievementTimer = 2f;

                    if (Game.Instance.Achievements != null)
                    {
                        Game.Instance.Achievements.CheckAsteroidStats(Owner == 1, 0, 0, 0, GetNumFlowers(1), GetNumMines(1));
                    }
                }
                //only check for battle start if there's stuff on the asteroid
                //stuff being seedlings, flowers, mines, trees
                var numSeedlings = GetNumSeedlings(Owner);
                // Uses the cached counts just refreshed above, so arrivals since the previous
                // frame's recount are included.
                if(numSeedlings > 0 || mPresentFlowers[Owner].Count > 0 || mPresentMines[Owner].Count > 0 || mStructures.Count > 0)
                {
                    for (int i = 0; i < ColonyGame.NumFactions; ++i)
                    {
                        if (i != Owner && (GetNumSeedlings(i) > 0))
                        {
                            mBattleUnderway = true;
                            mBattleTime = 0;
                            mFriendlyDeaths = 0;
                            mHostileDeaths = 0;
                        }
                    }
                }
            }
            else
            {
                mCheckAchievementTimer -= time;
                if (mCheckAchievementTimer < 0)
                {
                    mCheckAchievementTimer = 2f;

                    if (Game.Instance.Achievements != null)
                    {
                        Game.Instance.Achievements.CheckAsteroidStats(Owner == 1, mBattleTime, (int)mFriendlyDeaths, (int)mHostileDeaths, GetNumFlowers(1), GetNumMines(1));
                    }
                }
                // Battle time advances only while the end cooldown is zero. Once the battle looks
                // finished, the clock stops.
                if (mBattleTimeCooldown == 0)
                {
                    mBattleTime += time;
                }
                // battle is still going, keep track of the timer
                bool finished = true;

                for (int i = 0; i < ColonyGame.NumFactions; ++i)
                {
                    if (i != Owner && GetNumSeedlings(i) > 0)
                    {
                        finished = false;
                    }
                }
                // The battle also counts as finished when the owner has nothing left here, even if
                // enemies remain.
                if (GetNumSeedlings(Owner) == 0 && mPresentFlowers[Owner].Count == 0 && mPresentMines[Owner].Count == 0 && mStructures.Count == 0)
                {
                    finished = true;
                }

                // The finished condition must hold for more than 10 cumulative time units before
                // the battle ends. Any frame with enemy seedlings present resets the cooldown,
                // which also restarts the battle clock.
                if (finished)
                {
                    mBattleTimeCooldown += time;
                    if (mBattleTimeCooldown > 10)
                    {
                        mBattleUnderway = false;
                        mBattleTimeCooldown = 0;
                    }
                }
                else
                {
                    mBattleTimeCooldown = 0;
                }
            }

            #endregion

            // Stats go to the player-asteroid recorders when faction 1 owns the asteroid, and to
            // the enemy-asteroid recorders otherwise.
            if (mBattleUnderway)
            {
                if (Owner == 1)
                {
                    //only record player battle
                    Game.Instance.DataRecorder.RecordBattleTimePlayerAsteroid(mBattleTime);

                    Game.Instance.DataRecorder.RecordBattleDeathDefense(mHostileDeaths + mFriendlyDeaths);
                }
                else
                {
                    Game.Instance.DataRecorder.RecordBattleTimeEnemyAsteroid(mBattleTime);
                    Game.Instance.DataRecorder.RecordBattleDeathAttack(mHostileDeaths + mFriendlyDeaths);
                }
            }
        }

        // Keeps rotation within one turn by subtracting 2π once it exceeds 2π.
        if (mRotation > Math.PI * 2.0f)
        {
            mRotation -= (float)Math.PI * 2.0f;
        }

        // Structures and surface nodes update even when no game is attached. Only the sound loop
        // depends on mGame.
        foreach (Structure structure in mStructures)
        {
            structure.Update(time);
        }
        foreach (RootNode node in mSurfaceNodes)
        {
            node.SurfaceNodeUpdate(time);
        }

        // Audio

        if (mGame != null)
        {
            SoundLoopUpdate();
        }

        base.Update(time);
    }

    /// <summary>
    /// Clamps the request to the cached seedling count and to the destination's free seedling
    /// capacity. It then asks idle seedlings to travel and returns how many TryTravel accepted.
    /// </summary>
    public int SendSeedlingsToTarget(int faction, int number, Asteroid asteroid)
    {
        if (number > GetNumSeedlings(faction))
        {
            number = GetNumSeedlings(faction);
        }
        // For example, a destination with 495 of a 500 cap and a request for 20 limits the request
        // to 5.
        if (asteroid.Seedlings(faction).Count + number > asteroid.SeedlingCap)
        {
            number = asteroid.SeedlingCap - asteroid.Seedlings(faction).Count;
        }

        int count = 0;
        for (int i = 0; i < mPresentSeedlings[faction].Count; ++i)
        {
            Agent agent = mPresentSeedlings[faction][i];
            // Only seedlings not planting, still on this asteroid, and with no target or this
            // asteroid as target are asked. The count check follows each attempt, so the loop
            // stops as soon as enough have been accepted.
            if (agent.StateMachine.GetCurrentStateName() != Agent.State.Plant && agent.CurrentAsteroid == this)
            {
                if (agent.TargetAsteroid == null || agent.TargetAsteroid == this)
                {
                    if (agent.TryTravel(asteroid))
                    {
                        count++;
                    }

                    if (count >= number)
                    {
                        break;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Same clamping and travel loop as SendSeedlingsToTarget, but drawn from the seedlings whose
    /// highest attribute matches attrib. Planting seedlings are already excluded by that list.
    /// </summary>
    public int SendSeedlingsToTargetWithAttrib(int attrib, int faction, int number, Asteroid asteroid)
    {
        //get the number to return
        List<Agent> seedlings = GetSeedlingsWithAttrib(attrib, faction);
        if (number > seedlings.Count)
        {
            number = seedlings.Count;
        }
        if (asteroid.Seedlings(faction).Count + number > asteroid.SeedlingCap)
        {
            number = asteroid.SeedlingCap - asteroid.Seedlings(faction).Count;
        }
        int returned = 0;
        for (int i = 0; i < seedlings.Count; i++)
        {
            if (seedlings[i].CurrentAsteroid == this)
            {
                if (seedlings[i].TargetAsteroid == null || (seedlings[i].TargetAsteroid == this))
                {
                    if (seedlings[i].TryTravel(asteroid))
                    {
                        returned++;
                    }
                    if (returned >= number)
                    {
                        break;
                    }
                }
            }
        }
        return returned;
    }


    #region render methods

    /// <summary>
    /// The surface is a perfect circle, so every angle gives the radius. The draw loops still
    /// sample it per section.
    /// </summary>
    float GetGroundHeight(float angle)
    {
        return mRadius;
    }

    /// <summary>
    /// Draws the faction symbol if enabled, then a triangle fan of the atmosphere around the centre
    /// at five times the body radius. It uses the faded atmosphere colour and does nothing unless
    /// the asteroid is visible.
    /// </summary>
    public void RenderAtmosphere(float scale)
    {
        if (!IsVisible())
        {
            return;
        }

        if (Globals.P.DrawSymbols == 1 && mGame != null)
        {
            mGame.GetEmpire(Owner).Symbol.Render(Position, scale);
        }

        float radius = mRadius;

        float rotation = mRotation;

        int minSections = 24;

        float pix = radius * scale;
        if (scale < 0.1f)
        {
            minSections = 16;
        }

        int maxSectionsToDraw = mMaxNumSectionsToDraw;


        float circumference = 2f * (float)Math.PI * pix;
        float pixelsPerPoint = 20f;
        // Section count aims for one boundary point per 20 screen pixels, clamped to minSections
        // and 96. For example, radius 100 at scale 0.5 gives 314 pixels of circumference, 15
        // sections, which is raised to 24.
        float numSections = (int)(circumference / pixelsPerPoint);
        if (numSections < minSections)
        {
            numSections = minSections;
        }
        if (numSections > maxSectionsToDraw)
        {
            numSections = maxSectionsToDraw;
        }


        float spaceBetweenSections = 2 * (float)Math.PI;

        spaceBetweenSections /= numSections;


        float currentAngle = rotation;
        float currentGroundAngle = 0f;
        int numVerts = 0;


        float lastHeight = GetGroundHeight(0f);


        int s = (int)numSections;


        ColorF atmosphereColour = mCurrentAtmosphereColour;

        // Below scale 0.12, alpha rises linearly from 0.8 towards 1.0 as zoom shrinks. For
        // example, scale 0.06 gives 0.8 + 0.2 − 0.2 × 0.5 = 0.9.
        float factionAlpha = 0.8f;
        float alphaDif = 1.0f - factionAlpha;
        if (scale < (0.12f))
        {
            factionAlpha += alphaDif - alphaDif * (scale / 0.12f);
        }

        atmosphereColour.A *= factionAlpha;

        float renderRadiusMultiplier = mRenderRadiusMultiplier;

        currentAngle = rotation;
        currentGroundAngle = 0f;
        numVerts = 0;

        lastHeight = GetGroundHeight(0f) * renderRadiusMultiplier;

        // Each pass writes one boundary point into the shared mDrawVerts. From the second point
        // on, it draws the triangle formed by that point, the previous one and the centre.
        for (int pointNum = 0; pointNum < s; ++pointNum)
        {
            float curHeight = GetGroundHeight(currentGroundAngle + spaceBetweenSections) * renderRadiusMultiplier;
            //centre
            mDrawVerts[numVerts] = Position;
            //border
            mDrawVerts[numVerts].X += (float)Math.Cos(currentAngle) * lastHeight;
            mDrawVerts[numVerts].Y += (float)Math.Sin(currentAngle) * lastHeight;
            currentAngle += spaceBetweenSections;

            currentGroundAngle += spaceBetweenSections;
            if (numVerts > 0 && numVerts <= s)
            {
                int prevNum = numVerts - 1;
                int curNum = numVerts;
                if (curNum == s)
                {
                    curNum = 0;
                }
                mDrawVerts2[0] = mDrawVerts[curNum];
                mDrawVerts2[1] = mDrawVerts[prevNum];
                mDrawVerts2[2] = Position;

                Game.AtmosphereBlitter.Draw(mDrawVerts2, mTexVerts, atmosphereColour);
            }

            ++numVerts;
            lastHeight = curHeight;
        }

        // After the loop numVerts equals s, so curNum wraps to 0. This closing triangle joins the
        // last boundary point back to the first.
        if (numVerts > 0 && numVerts <= s)
        {
            int prevNum = numVerts - 1;
            int curNum = numVerts;
            if (curNum == s)
            {
                curNum = 0;
            }
            mDrawVerts2[0] = mDrawVerts[curNum];
            mDrawVerts2[1] = mDrawVerts[prevNum];
            mDrawVerts2[2] = Position;

            Game.AtmosphereBlitter.Draw(mDrawVerts2, mTexVerts, atmosphereColour);
        }

    }

    /// <summary>
    /// Culls against the camera rectangle and syncs tooltip visibility. It then draws the body mask
    /// fan, the zoom-dependent outline rings, and, when visible, the roots and core glow. Hidden
    /// asteroids get a grey disc instead. Debug text and neighbour lines come last.
    /// </summary>
    public override void Render(float scale)
    {
        Game.StartProfile(34, "Asteroid render");

        Game.StartProfile(35, "frustum check");
        bool onScreen = true;

        // The test uses RenderRadius, five times the body radius, so the asteroid counts as on
        // screen while any of its atmosphere could be.
        if (Game.Instance.ColonyGame != null && mDoFrustumCheck)
        {
            BoundingBox2D bound = new BoundingBox2D(new Circle(Position.X, Position.Y, RenderRadius));
            RectangleF screenRect = Game.Instance.ColonyGame.Camera.GetScreenRect();
            BoundingBox2D rect = new BoundingBox2D(new Vector2f(screenRect.Left, screenRect.Top), new Vector2f(screenRect.Right, screenRect.Bottom));
            if (!bound.Intersects(rect))
            {
                onScreen = false;
            }
        }
        if (onScreen && Game.Instance.ColonyGame != null)
        {
            if (Game.Instance.ColonyGame.OverlayAsteroidTooltips)
            {
                if (mAsteroidToolTip.Hidden)
                {
                    mAsteroidToolTip.Show();
                }
            }
            else
            {
                if (!mAsteroidToolTip.Hidden)
                {
                    mAsteroidToolTip.Hide();
                }
            }
        }
        Game.StopProfile();

        // The early exit must stop the outer "Asteroid render" profile as well, since the frustum
        // profile was already closed.
        if (!onScreen)
        {
            Game.StopProfile();
            return;
        }


        base.Render(scale);

        float radius = mRadius;

        float rotation = mRotation;


        Game.StartProfile(36, "draw body");
        int minSections = 24;

        float pix = radius * scale;
        if (scale < 0.1f)
        {
            minSections = 16;
        }

        int maxSectionsToDraw = mMaxNumSectionsToDraw;


        float circumference = 2f * (float)Math.PI * pix;
        float pixelsPerPoint = 20f;
        float numSections = (int)(circumference / pixelsPerPoint);
        if (numSections < minSections)
        {
            numSections = minSections;
        }
        if (numSections > maxSectionsToDraw)
        {
            numSections = maxSectionsToDraw;
        }


        float spaceBetweenSections = 2 * (float)Math.PI;

        spaceBetweenSections /= numSections;


        float currentAngle = rotation;
        float currentGroundAngle = 0f;
        int numVerts = 0;


        float lastHeight = GetGroundHeight(0f);


        int s = (int)numSections;


        // Same fan as the atmosphere, drawn into the mask at body radius. It leaves mDrawVerts
        // holding the body outline for the polygon ring below.
        for (int pointNum = 0; pointNum < s; ++pointNum)
        {
            float curHeight = GetGroundHeight(currentGroundAngle + spaceBetweenSections);
            //centre
            mDrawVerts[numVerts] = Position;
            //border
            mDrawVerts[numVerts].X += (float)Math.Cos(currentAngle) * lastHeight;
            mDrawVerts[numVerts].Y += (float)Math.Sin(currentAngle) * lastHeight;

            currentAngle += spaceBetweenSections;

            currentGroundAngle += spaceBetweenSections;
            if (numVerts > 0 && numVerts <= s)
            {
                int prevNum = numVerts - 1;
                int curNum = numVerts;
                if (curNum == s)
                {
                    curNum = 0;
                }
                mDrawVerts2[0] = mDrawVerts[curNum];
                mDrawVerts2[1] = mDrawVerts[prevNum];
                mDrawVerts2[2] = Position;

                Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));
            }

            ++numVerts;
            lastHeight = curHeight;
        }

        if (numVerts > 0 && numVerts <= s)
        {
            int prevNum = numVerts - 1;
            int curNum = numVerts;
            if (curNum == s)
            {
                curNum = 0;
            }
            mDrawVerts2[0] = mDrawVerts[curNum];
            mDrawVerts2[1] = mDrawVerts[prevNum];
            mDrawVerts2[2] = Position;

            Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));
        }

        Game.StopProfile();

        #region low LOD version

        // Outline detail switches on the body's on-screen radius in pixels, with cutoffs at 10,
        // 20, 40 and 80. dotScale keeps polygon points a constant screen size.
        Game.StartProfile(37, "draw low LODs");
        float dotScale = 1f / (scale * 2.5f);

        float lodCutoff = 10f;
        float lodCutoff2 = 20f;
        float lodCutoff3 = 40f;
        float lodCutoff4 = 80f;


        //outlapping ring
        if (pix < lodCutoff2)
        {
            // The thick ring is fully opaque at 10 pixels or fewer and fades out linearly up to
            // 20. For example, 15 pixels gives alpha 0.5, drawn at 1 − 0.5 opacity.
            float alpha = 0;
            if (pix > lodCutoff)
            {
                float fadeyMcFadeFace = (lodCutoff2 - lodCutoff);
                alpha = (pix - lodCutoff) / fadeyMcFadeFace;
            }
            Game.DrawSprite(Game.TextureIndex.ThickRing, Position, mRadius * 1.35f, 1.0f, new ColorF(0, 0, 0, 1.0f - alpha));
        }

        //thin ring
        if (pix > lodCutoff && pix < lodCutoff4)
        {
            // The thin ring fades in from 10 to 20 pixels, stays opaque up to 40, and fades out by
            // 80. Its colour alpha is 1 minus the computed value.
            float alpha = 0;
            if (pix < lodCutoff2)
            {
                float fadeyMcFadeFace = (lodCutoff2 - lodCutoff);
                alpha = 1.0f - (pix - lodCutoff) / fadeyMcFadeFace;
            }
            if (pix > lodCutoff3)
            {
                float fadeyMcFadeFace = (lodCutoff4 - lodCutoff3);
                alpha = (pix - lodCutoff3) / fadeyMcFadeFace;
            }
            Game.DrawSprite(Game.TextureIndex.Ring, Position, mRadius * 1.05f, 1.0f, new ColorF(0, 0, 0, 1.0f - alpha));
        }


        Game.StopProfile();

        Game.StartProfile(38, "draw poly ring");
        //polygon ring
        if (pix > lodCutoff3)
        {
            // Above 40 pixels, the body outline from mDrawVerts is drawn as points, fading in
            // until fully opaque at 80. This depends on the body fan having just filled the shared
            // buffer.
            float alpha = 1;
            if (pix < lodCutoff4)
            {
                float fadeyMcFadeFace = (lodCutoff4 - lodCutoff3);
                alpha = (pix - lodCutoff3) / fadeyMcFadeFace;
            }
            Game.DrawPolygon(Game.TextureIndex.Point, mDrawVerts, numVerts, new ColorF(0, 0, 0, alpha), dotScale);
        }
        Game.StopProfile();

        #endregion

        if (IsVisible())
        {
            Game.StartProfile(39, "draw atmosphere");
            Game.StopProfile();

            Game.StartProfile(40, "draw roots");
            // Roots appear above scale 0.16 and reach full opacity at 0.2. Nodes owned by the
            // asteroid's owner use the fading core colour, and others use their own faction
            // colour.
            float starty3 = 0.16f;
            float endy3 = 0.2f;
            if (scale > starty3)
            {
                float alpha = 1;
                if (scale < endy3)
                {
                    alpha = (scale - starty3) / (endy3 - starty3);
                }
                else
                {
                    alpha = 1;
                }

                foreach (RootNode node in mSurfaceNodes)
                {
                    ColorF playerColour = ColonyGame.GetFactionColour(node.Owner);

                    if (node.Owner == Owner)
                    {
                        playerColour = mCurrentCoreColour;
                    }

                    playerColour.A = alpha;

                    node.Render(playerColour);
                }
            }
            Game.StopProfile();

            Game.StartProfile(41, "draw core");
            //core
            if (scale > 0.07f)
            {
                starty3 = 0.07f;
                endy3 = 0.16f;
                if (scale > starty3)
                {
                    float alpha = 1.0f;
                    if (scale < endy3)
                    {
                        alpha = (scale - starty3) / (endy3 - starty3);
                    }
                    else
                    {
                        alpha = 1;
                    }
                    alpha *= 0.9f;
                    ColorF factionColor = mCurrentCoreColour;
                    factionColor.A *= alpha;
                    Game.DrawSprite(Game.TextureIndex.Spot, Position, Radius, 1, factionColor);
                    factionColor = mCurrentCoreColour;
                    factionColor.A *= alpha;
                    Game.DrawSprite(Game.TextureIndex.Spot, Position, 50.0f, 1, factionColor);
                    factionColor = mCurrentCoreColour;
                    factionColor.A *= alpha;
                    Game.DrawSprite(Game.TextureIndex.Spot, Position, 80.0f, 1, factionColor);
                }
            }
            Game.StopProfile();
        }
        else
        {
            // An unrevealed asteroid is shown only as a faint grey filled circle.
            Game.DrawSprite(Game.TextureIndex.CircleFill, Position, mRadius, 1.1f, new ColorF(0.5f, 0.5f, 0.5f, 0.3f));
        }

        #region debugging strings
        if (mGame != null && mGame.DebugInfo > 0)
        {
            // Text scale is inverse to zoom, so debug labels keep a steady screen size.
            float scale2 = 1.5f / scale;
            float Width = 50;
            float Height = 50;
            Game.Font.Draw("ID: " + mID + " (" + (int)Position.X + "," + (int)Position.Y + ")" + "\nBattle time:" + mBattleTime.ToString("0"),
                    new RectangleF(Position.X, Position.Y - 10 * scale2, Width * scale2, Height * scale2),
                    BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Top,
                    0, new ColorF(0, 0.4f, 0.6f, 1), scale2, true);
        }
        #endregion

        #region neighbours

        if (mGame != null && mGame.DebugInfo == 2)
        {
            foreach (Asteroid a in mNeighbours)
            {
                // Each neighbour line runs two thirds of the way, so the two lines between a
                // linked pair do not overlap fully.
                Vector3f between = Position + (a.Position - Position) * 0.66f;
                Game.DrawLine(Position, between, new ColorF(0, 1, 0, 1), new ColorF(0, 0, 0, 0), 2 / scale);
            }
        }
        #endregion
        Game.StopProfile();
    }

    /// <summary>
    /// Prints the loop channel's pans and volume at the asteroid's screen position, but only while
    /// a loop channel is held.
    /// </summary>
    public override void DrawInfo(float alpha, float scale)
    {
        Vector2f screen = mGame.GetScreenCoords(Position);

        if (mLoopChannel != -1)
        {
            Game.Font.PrintString(leftpan + ", " + rightpan + ", " + ((int)mCurrentVolume), (int)screen.X, (int)screen.Y, System.Drawing.Color.White, true, 1, true);
        }
    }

    #endregion

    public override void MenuMessage(int result) { }

    /// <summary>
    /// Both caps compare against the cached non-planting count from the last Update.
    /// </summary>
    public bool CanAddSeedling(int faction)
    {
        return GetNumSeedlings(faction) < mSeedlingCap;
    }

    public bool CanSpawnSeedling(int faction)
    {
        return GetNumSeedlings(faction) < mSpawnCap;
    }

    /// <summary>
    /// Adds to the list of the agent's owner faction with no cap check, and always reports true.
    /// </summary>
    public bool Add(Agent agent)
    {
        mPresentSeedlings[agent.Owner].Add(agent);
        return true;
    }

    public void Leaving(Agent agent)
    {
        mPresentSeedlings[agent.Owner].Remove(agent);
    }

    public bool Add(Flower flower)
    {
        mPresentFlowers[flower.Owner].Add(flower);
        return true;
    }

    public void Leaving(Flower flower)
    {
        mPresentFlowers[flower.Owner].Remove(flower);
    }

    public bool Add(Mine flower)
    {
        mPresentMines[flower.Owner].Add(flower);
        return true;
    }

    public void Leaving(Mine flower)
    {
        mPresentMines[flower.Owner].Remove(flower);
    }

    public Flower AddFlower()
    {
        return AddFlower(Owner);
    }
    /// <summary>
    /// Takes a flower from the game pool. If one is available, it places it 50 units above the
    /// surface at a random angle, assigns it to this asteroid and the faction, and plucks it.
    /// Returns null when the pool gives none.
    /// </summary>
    public Flower AddFlower(int faction)
    {
        Flower flower = mGame.GetFlower(mAttributes);
        if (flower != null)
        {
            Vector3f pos = new Vector3f(Game.GameRandom.NextDouble() * Math.PI * 2) * (Radius + 50) + Position;
            flower.FacingAngle = (float)(Game.GameRandom.NextDouble() * Math.PI * 2);
            flower.Position = pos;
            flower.CurrentAsteroid = this;
            flower.Owner = faction;
            flower.Pluck();
        }
        return flower;
    }

    public Mine AddMine()
    {
        return AddMine(Owner);
    }
    /// <summary>
    /// Same placement as AddFlower, but for a pooled mine.
    /// </summary>
    public Mine AddMine(int faction)
    {
        Mine mine = mGame.GetMine(mAttributes);
        if (mine != null)
        {
            Vector3f pos = new Vector3f(Game.GameRandom.NextDouble() * Math.PI * 2) * (Radius + 50) + Position;
            mine.FacingAngle = (float)(Game.GameRandom.NextDouble() * Math.PI * 2);
            mine.Position = pos;
            mine.CurrentAsteroid = this;
            mine.Owner = faction;
            mine.Pluck();
        }
        return mine;
    }

    public override void Select()
    {
    }

    /// <summary>
    /// Tree cap minus current trees, which is negative if the cap has been lowered below the
    /// current count.
    /// </summary>
    public int FreeSlots()
    {
        return mTreeCap - mStructures.Count;
    }

    public bool AvailableStructureSpace()
    {
        return (mStructures.Count < mTreeCap);
    }

    public void RemoveSurfaceNode(RootNode node)
    {
        mSurfaceNodes.Remove(node);
    }

    /// <summary>
    /// Reuses any node without a structure, ignoring the angle in that case. Otherwise it creates a
    /// node at the given angle without the spacing check the parameterless overload applies.
    /// </summary>
    public RootNode GetSurfaceNode(float angle)
    {
        RootNode sn = GetFreeSurfaceNode();

        if (sn == null)
        {
            sn = new RootNode(this, angle, Radius, Position, mOwner);
            mSurfaceNodes.Add(sn);
        }
        return sn;
    }

    /// <summary>
    /// Reuses a free node first. Otherwise it searches for a spaced position and adds a new node
    /// there.
    /// </summary>
    public RootNode GetSurfaceNode()
    {
        RootNode sn = GetFreeSurfaceNode();

        if (sn == null)
        {
            Vector3f closest = Position;

            double angle = Math.PI * 2.0 * Game.GameRandom.NextDouble();
            int numAttempts = 32;
            float angleInc = (float)(Math.PI * 2.0) / numAttempts;
            bool found = false;
            while (numAttempts > 0)
            {
                closest = Position + new Vector3f(angle) * Radius;

                // Tries up to 32 evenly spaced angles from a random start. A spot is rejected if
                // any node lies within sqrt(200), about 14 units. Returns null when all attempts
                // fail.
                found = true;

                foreach (RootNode node in mSurfaceNodes)
                {
                    Vector3f diff = node.Position - closest;
                    if (diff.LengthSquared < 200)
                    {
                        found = false;
                    }
                }
                if (found)
                {
                    sn = new RootNode(this, (float)angle, Radius, Position, mOwner);
                    mSurfaceNodes.Add(sn);
                    break;
                }
                else
                {
                    angle += angleInc;
                    numAttempts--;
                }
            }
        }
        return sn;
    }

    /// <summary>
    /// Returns the first node that no structure references, or null. The cost grows with nodes
    /// times structures.
    /// </summary>
    public RootNode GetFreeSurfaceNode()
    {
        //not the most efficient
        foreach (RootNode node in mSurfaceNodes)
        {
            bool hasStructure = false;
            foreach (Structure structure in mStructures)
            {
                if (structure.SurfaceNode == node)
                {
                    hasStructure = true;
                }
            }

            if (!hasStructure)
            {
                return node;
            }
        }
        return null;
    }

    public Structure AddDysonTree()
    {
        return AddStructure(StructureType.Dyson, Owner, true);
    }

    public Structure AddDefenseTree()
    {
        return AddStructure(StructureType.Defense, Owner, true);
    }

    /// <summary>
    /// Each call goes through AddStructure with grass for the current owner, so trees beyond the
    /// cap or without a node space are silently not added.
    /// </summary>
    public void AddTrees(int dyson, int defense)
    {
        for (int i = 0; i < dyson; ++i)
        {
            AddDysonTree();
        }
        for (int i = 0; i < defense; ++i)
        {
            AddDefenseTree();
        }
    }

    /// <summary>
    /// Creates a Dyson or defense tree on a free or new surface node if the tree cap allows. It
    /// sets the node's owner, records faction 1 plantings, and optionally scatters TreeCost pooled
    /// grass items 200 units from the tree. Returns null when full or when no node position is
    /// found.
    /// </summary>
    public Structure AddStructure(StructureType type, int owner, bool addGrass)
    {
        Structure structure = null;
        if (mStructures.Count < mTreeCap)
        {
            RootNode node = GetSurfaceNode();
            if (node == null)
            {
                return null;
            }
            node.Owner = owner;
            Vector3f pos = node.Position;

            // Angle of the node around the centre minus the current rotation, so the tree is
            // oriented in the asteroid's rotating frame.
            float dif = (float)Math.Atan2(pos.Y - Position.Y, pos.X - Position.X) - mRotation;
            switch (type)
            {
                case StructureType.Defense:
                    structure = new StructureDefense(pos, dif, this, owner, node);
                    break;
                case StructureType.Dyson:
                default:
                    structure = new StructureSeeder(pos, dif, this, owner, node);
                    break;
            }


            mStructures.Add(structure);

            if (owner == 1)
            {
                switch (type)
                {
                    case StructureType.Dyson:
                        Game.Instance.DataRecorder.RecordDysonTreePlanted();
                        break;
                    case StructureType.Defense:
                        Game.Instance.DataRecorder.RecordDefenseTreePlanted();
                        break;
                }
            }

            if (addGrass)
            {
                int treeCost = Globals.Structures.TreeCost;
                for (int i = 0; i < treeCost; ++i)
                {
                    if (mGame != null)
                    {
                        Grass grass = mGame.Grass.Get(Attribs);
                        if (grass != null)
                        {
                            pos = structure.Position;
                            Vector3f move = new Vector3f(Game.GameRandom.NextDouble() * Math.PI * 2.0);
                            move *= 200;
                            pos += move;
                            grass.Reset(structure, this, pos);
                        }
                    }
                }
            }
        }

        return structure;
    }

    public Structure PlantDysonTree(int team)
    {
        return CreateStructureFromSeedlings(team, StructureType.Dyson);
    }

    public Structure PlantDefenseTree(int team)
    {
        return CreateStructureFromSeedlings(team, StructureType.Defense);
    }

    /// <summary>
    /// Plants a tree paid for by the faction's seedlings here. It needs a free tree slot and at
    /// least cost non-planting seedlings, then picks cost distinct seedlings. The first picked
    /// dies, and the rest are sent to plant at the new tree.
    /// </summary>
    public Structure CreateStructureFromSeedlings(int faction, StructureType type)
    {
        if (AvailableStructureSpace())
        {
            int cost = 0;
            switch (type)
            {
                case StructureType.Defense:
                    cost = Globals.StructuresDefense.TreeCost;
                    break;
                case StructureType.Dyson:
                default:
                    cost = Globals.Structures.TreeCost;
                    break;
            }

            int potentialPlanters = GetNumSeedlings(faction);
            if (potentialPlanters >= cost)
            {
                int numPlanted = 0;
                int numTries = 0;
                List<Agent> triedPlanters = new List<Agent>();
                // Each outer pass claims at most one new seedling, and the attempt fails once a
                // pass count passes 20. A cost above 20 therefore always returns null.
                while (numPlanted < cost)
                {
                    for (int i = 0; i < mPresentSeedlings[faction].Count; i++)
                    {
                        Agent s = mPresentSeedlings[faction][i];
                        if (!triedPlanters.Contains(s) && s.StateMachine.GetCurrentStateName() != Agent.State.Plant)
                        {
                            triedPlanters.Add(s);
                            numPlanted++;
                            break;
                        }
                    }

                    numTries++;
                    if (numTries > 20)
                    {
                        return null;
                    }
                }

                Structure structure = AddStructure(type, faction, false);
                if (structure != null)
                {
                    // If AddStructure returns null, the picked seedlings are left untouched.
                    for (int i = 0; i < triedPlanters.Count; i++)
                    {
                        if (i == 0)
                        {
                            triedPlanters[i].Die();
                        }
                        else
                        {
                            triedPlanters[i].CurrentTargetStructure = structure;
                            triedPlanters[i].Plant(structure.Position);
                        }
                    }

                    PlayCreateTreeSound(structure.Owner);
                    return structure;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Plays the planting sound only for visible asteroids. Faction 1's trees get the full effect
    /// volume instead of the positional volume from GetSoundVolumes.
    /// </summary>
    public void PlayCreateTreeSound(int owner)
    {
        if (!IsVisible())
        {
            return;
        }

        int leftpan = 0;
        int rightpan = 0;
        int num = 0;
        GetSoundVolumes(ref leftpan, ref rightpan, ref num, Globals.Structures.SoundVolume);

        if (owner == 1)
        {
            num = (int)(Globals.P.SoundEffectVolume * Globals.Structures.SoundVolume);
        }

        if (num > 0)
        {
            Game.Instance.TreeSounds.PlaySound("plant", num, leftpan, rightpan);
        }
    }

    public float DistanceTo(Asteroid node)
    {
        return (node.Position - Position).Length;
    }

    /// <summary>
    /// Rebuilds links both ways. A pair is linked when their distance is below the larger of each
    /// one's send distance plus the other's radius, so one long-reaching asteroid is enough.
    /// </summary>
    public void FindNeighbours(List<Asteroid> Asteroids)
    {
        RemoveFromNeighbours();

        for (int i = 0; i < Asteroids.Count; ++i)
        {
            if (Asteroids[i] != this)
            {
                float maxDist = Math.Max(SendDistance + Asteroids[i].Radius, Asteroids[i].SendDistance + Radius);
                if (Asteroids[i].DistanceTo(this) < maxDist)
                {
                    if (!mNeighbours.Contains(Asteroids[i]))
                    {
                        mNeighbours.Add(Asteroids[i]);

                        if (!Asteroids[i].Neighbours.Contains(this))
                        {
                            Asteroids[i].Neighbours.Add(this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes this asteroid from every neighbour's list before clearing its own, keeping links
    /// symmetric.
    /// </summary>
    void RemoveFromNeighbours()
    {
        for (int i = 0; i < mNeighbours.Count; ++i)
        {
            mNeighbours[i].Neighbours.Remove(this);
        }
        mNeighbours.Clear();
    }

    /// <summary>
    /// An enemy agent lowers core health by 5 + Energy × 30, for example 20 at energy 0.5. Dropping
    /// below 0 resets health to 50, transfers ownership, gives a non-zero new owner a free Dyson
    /// tree with grass, and plays the fanfare. A friendly agent heals by the same amount, capped at
    /// MaxCoreHealth.
    /// </summary>
    public void AttackCore(Agent a)
    {
        if (a.Owner != Owner)
        {
            float decrease = (5f + a.Attribs.Energy * 0.3f * 100);

            mCoreHealth -= decrease;
            if (mCoreHealth < 0)
            {
                int oldowner = Owner;
                mCoreHealth = 50;
                int newOwner = a.Owner;
                ChangeOwner(newOwner);

                if (Owner != 0)
                {
                    AddStructure(StructureType.Dyson, newOwner, true);
                    PlayCreateTreeSound(newOwner);
                }
                PerformCaptureFanfare(oldowner);
            }
        }
        else
        {
            mCoreHealth += 5 + a.Attribs.Energy * 30;
            if (mCoreHealth > MaxCoreHealth)
            {
                mCoreHealth = MaxCoreHealth;
            }
        }
    }

    /// <summary>
    /// Runs when the asteroid is visible or the new owner is faction 1. It plays a random
    /// "tree0"-"tree4" sound, or "lose" when faction 1 was the previous owner, using full effect
    /// volume whenever faction 1 is involved. It also starts the 200-frame particle spray.
    /// </summary>
    public void PerformCaptureFanfare(int prevOwner)
    {
        if (IsVisible() || Owner == 1)
        {
            int leftpan = 0;
            int rightpan = 0;
            int num = 0;
            GetSoundVolumes(ref leftpan, ref rightpan, ref num, Globals.Asteroids.TakeoverVolume);
            string treeSound = "tree" + Game.GameRandom.Next(0, 5);
            if (Owner == 1)
            {
                num = (int)(Globals.P.SoundEffectVolume * Globals.Asteroids.TakeoverVolume);
            }
            if (prevOwner == 1)
            {
                num = (int)(Globals.P.SoundEffectVolume * Globals.Asteroids.TakeoverVolume);
                treeSound = "lose";
            }

            Game.Instance.TreeSounds.PlaySound(treeSound, num, leftpan, rightpan);

            mSprayTimer = 200;
        }
    }

    /// <summary>
    /// The Lua callback runs before Owner is assigned, so a script reading this asteroid's owner
    /// during OnAsteroidTaken still sees the old owner. Every structure is then moved to the new
    /// owner.
    /// </summary>
    public void ChangeOwner(int newOwner)
    {
        mBattleUnderway = false;

        Game.Instance.Lua.DoString("if OnAsteroidTaken ~= nil then OnAsteroidTaken(" + mID + "," + newOwner + ") end");

        Owner = newOwner;
        foreach (Structure structure in mStructures)
        {
            structure.Owner = newOwner;
        }
    }

    /// <summary>
    /// Smooths the loop volume towards the positional target and starts, updates or stops this
    /// asteroid's looping channel. It does nothing until the game is initialised.
    /// </summary>
    public void SoundLoopUpdate()
    {
        if (!mGame.Initialised)
        {
            //too early to do any sound stuff!
            return;
        }

        float maxVol = Globals.Asteroids.MaxVolume;

        int newLeftPan = 0;
        int newRightPan = 0;
        int targetVolume = 0;
        GetSoundVolumes(ref newLeftPan, ref newRightPan, ref targetVolume, maxVol);
        mTargetVolume = targetVolume;

        // Volume moves 30% of the way to the target each call. 0.1 is subtracted before scaling so
        // the loop switches off once the smoothed value decays near zero.
        mCurrentVolume = mCurrentVolume + (mTargetVolume - mCurrentVolume) * 0.3f;

        int channelVol = (int)((mCurrentVolume - 0.1f) * Globals.P.AsteroidVolume);

        if (channelVol < 0)
        {
            channelVol = 0;
        }



        if (mLoopChannel == -1)
        {
            if (channelVol > 0)
            {
                // The loop index starts at the owner value. Values at or above the loaded count
                // are folded back by count − 2, then the game's offset is added and the result
                // wraps by the count. For example, with 5 loops, owner 6 and offset 2: 6 − 3 = 3,
                // plus 2 is 5, which wraps to 0.
                mLoopSample = Owner;
                int loopSample = mLoopSample;

                if (loopSample >= Game.Instance.SatelliteLoops.NumLoadedSounds)
                {
                    loopSample -= Game.Instance.SatelliteLoops.NumLoadedSounds - 2;
                }

                loopSample += mGame.SatelliteLoopOffset;

                if (loopSample >= Game.Instance.SatelliteLoops.NumLoadedSounds)
                {
                    loopSample -= Game.Instance.SatelliteLoops.NumLoadedSounds;
                }

                bool available = Game.Instance.SatelliteLoops.GetFreeChannel(ref mLoopChannel);
                if (available)
                {
                    Game.Instance.SatelliteLoops.PlayLoopedSoundInChannel(mLoopChannel, "loop" + loopSample, channelVol);
                    // A new loop is panned with the stored leftpan and rightpan fields. The
                    // freshly computed pans are applied from the next call onwards.
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).SetPanning((short)(leftpan), (short)(rightpan));
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Volume = channelVol;
                }
            }

        }
        else
        {
            // Stopping frees the channel, so -1 again means no loop is held.
            if (channelVol == 0)
            {
                Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Stop();
                mLoopChannel = -1;
                leftpan = 0;
                rightpan = 0;
            }
            else
            {
                leftpan = newLeftPan;
                rightpan = newRightPan;
                Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).SetPanning((short)(leftpan), (short)(rightpan));
                Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Volume = channelVol;
            }
        }
    }

    public float GetSendDistance()
    {
        return mSendDistance;
    }

    public void MoveBy(float x, float y)
    {
        Vector3f movement = new Vector3f(x, y);
        Move(movement);
    }

    public void MoveTo(float x, float y)
    {
        Vector3f moveTo = new Vector3f(x, y);
        Vector3f diff = moveTo - Position;
        Move(diff);
    }

    public delegate void OnMoveFunc(Vector3f movement);
    public OnMoveFunc OnMove = null;

    /// <summary>
    /// Calls OnMove with the offset first, then moves the asteroid, its surface nodes, structures
    /// and all listed seedlings by the offset. The position is constrained to the world, and
    /// neighbours are recomputed against all active asteroids.
    /// </summary>
    public void Move(Vector3f offset)
    {
        if (OnMove != null)
        {
            OnMove(offset);
        }

        Position += offset;
        mGame.ConstrainToWorld(ref Position);

        foreach (RootNode rn in mSurfaceNodes)
        {
            rn.Move(offset);
        }
        foreach (Structure structure in mStructures)
        {
            structure.Move(offset);
        }
        for (int i = 0; i < ColonyGame.NumFactions; ++i)
        {
            DeferredList<Agent> agents = Seedlings(i);
            // The null check covers calls before Activate has created the per-faction lists.
            if (agents != null)
            {
                for (int j = 0; j < agents.Count; j++)
                {
                    Agent agent = agents[j];
                    agent.Position += offset;
                }
            }
        }

        FindNeighbours(mGame.Asteroids.Actives);
    }

    public bool ContainsSurfaceNode(RootNode node)
    {
        return mSurfaceNodes.Contains(node);
    }

    /// <summary>
    /// True when there are no structures and no surface nodes, or when every structure is still
    /// growing its root. One fully rooted tree, or bare nodes without trees, makes it false.
    /// </summary>
    public bool IsBarren()
    {
        if (mStructures.Count > 0)
        {
            foreach (Structure structure in mStructures)
            {
                if (!structure.IsRootStillGrowing)
                {
                    return false;
                }
            }
        }
        else if (mSurfaceNodes.Count > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Spawns pooled seedlings for the current owner at random angles 5 units above the surface.
    /// Sine drives X and cosine drives Y here. The asteroid is then revealed to the owner.
    /// </summary>
    public void AddSeedlings(int numberToAdd)
    {
        for (int i = 0; i < numberToAdd; ++i)
        {
            Agent seedling = mGame.GetSeedling(Attribs);
            if (seedling != null)
            {
                Vector3f pos = Position;
                float angle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                float rad = Radius + 5;
                pos.X += (float)Math.Sin(angle) * rad;
                pos.Y += (float)Math.Cos(angle) * rad;
                seedling.Position = pos;
                seedling.Activate(this, Owner);
                seedling.FacingAngle = angle;
                seedling.StartScale = 0.1f;
            }
        }

        Reveal(Owner);
    }
    /// <summary>
    /// Like the owner variant, but each seedling gets the given owner and attribute values set both
    /// at creation and again after activation.
    /// </summary>
    public void AddSeedlings(int numberToAdd, int owner, float energy, float strength, float speed)
    {
        for (int i = 0; i < numberToAdd; ++i)
        {
            Attributes attribs = new Attributes(energy, strength, speed);
            Agent seedling = mGame.GetSeedling(attribs);
            if (seedling != null)
            {
                Vector3f pos = Position;
                float angle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                float rad = Radius + 5;
                pos.X += (float)Math.Sin(angle) * rad;
                pos.Y += (float)Math.Cos(angle) * rad;
                seedling.Position = pos;
                seedling.Activate(this, owner);
                seedling.SetStrength(strength);
                seedling.SetSpeed(speed);
                seedling.SetEnergy(energy);
                seedling.FacingAngle = angle;
                seedling.StartScale = 0.1f;
            }
        }
        Reveal(owner);
    }

    /// <summary>
    /// The number removed is limited by the cached count, then each removal kills one random
    /// available seedling. It reveals to the asteroid's owner rather than to the given faction.
    /// </summary>
    public void RemoveSeedlings(int faction, int numberToRemove)
    {
        int c = GetNumSeedlings(faction);
        int num = Math.Min(numberToRemove, c);

        for (int i = 0; i < num; ++i)
        {
            // Starts at a random index and walks forward with wraparound until it finds a seedling
            // that is neither dead nor planting. The search stops after one pass over the list if
            // every listed seedling is dead or planting.
            int count = mPresentSeedlings[faction].Count;
            if (count == 0)
            {
                break;
            }
            int attempts = Game.GameRandom.Next(count);
            int tries = 0;
            Agent seedling = null;
            bool unavailable;
            do
            {
                // Wraparound uses the list's current length.
                seedling = mPresentSeedlings[faction][attempts];
                unavailable = seedling.StateMachine.CurrentState.Name == Agent.State.Dead || seedling.StateMachine.CurrentState.Name == Agent.State.Plant;
                attempts++;
                if (attempts >= count)
                {
                    attempts = 0;
                }
                tries++;
            }
            while (tries < count && unavailable);
            if (unavailable)
            {
                break;
            }
            seedling.Die();
        }

        Reveal(Owner);
    }

    /// <summary>
    /// Same as AddSeedlings, with each seedling also marked Enhanced.
    /// </summary>
    public void AddSuperSeedlings(int numberToAdd)
    {
        for (int i = 0; i < numberToAdd; ++i)
        {
            Agent seedling = mGame.GetSeedling(Attribs);
            if (seedling != null)
            {
                Vector3f pos = Position;
                float angle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                float rad = Radius + 5;
                pos.X += (float)Math.Sin(angle) * rad;
                pos.Y += (float)Math.Cos(angle) * rad;
                seedling.Position = pos;
                seedling.Activate(this, Owner);
                seedling.FacingAngle = angle;
                seedling.StartScale = 0.1f;
                seedling.Enhanced = true;
            }
        }
        Reveal(Owner);
    }
    public void AddSuperSeedlings(int numberToAdd, int owner, float energy, float strength, float speed)
    {
        for (int i = 0; i < numberToAdd; ++i)
        {
            Attributes attribs = new Attributes(energy, strength, speed);
            Agent seedling = mGame.GetSeedling(attribs);
            if (seedling != null)
            {
                Vector3f pos = Position;
                float angle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
                float rad = Radius + 5;
                pos.X += (float)Math.Sin(angle) * rad;
                pos.Y += (float)Math.Cos(angle) * rad;
                seedling.Position = pos;
                seedling.Activate(this, owner);
                seedling.SetStrength(strength);
                seedling.SetSpeed(speed);
                seedling.SetEnergy(energy);
                seedling.FacingAngle = angle;
                seedling.StartScale = 0.1f;
                seedling.Enhanced = true;
            }
        }
        Reveal(owner);
    }

    /// <summary>
    /// Only acts when the owner has an AI; otherwise the call is ignored.
    /// </summary>
    public void SetGraceTime(float graceTime)
    {
        EnemyAI ai = mGame.GetAI(Owner);
        if (ai != null)
        {
            ai.AddGraceTimer(graceTime, this);
        }
    }

    /// <summary>
    /// Keeps neighbours this asteroid can reach, or that startAsteroid can reach when one is given.
    /// </summary>
    public List<Asteroid> GetSendableNeighbours(Asteroid startAsteroid)
    {
        List<Asteroid> closeNeighbours = new List<Asteroid>();

        foreach (Asteroid a in mNeighbours)
        {
            if (CanSendTo(a) || (startAsteroid != null && startAsteroid.CanSendTo(a)))
            {
                closeNeighbours.Add(a);
            }
        }
        return closeNeighbours;
    }

    /// <summary>
    /// A neighbour qualifies when the faction can see this asteroid or it, and the reach, ownership
    /// and start-asteroid conditions below also hold. Reachability from startAsteroid can stand in
    /// for visibility of this asteroid, for ownership, and for this asteroid's own reach.
    /// </summary>
    public List<Asteroid> GetSendableNeighbours(int owner, Asteroid startAsteroid)
    {
        List<Asteroid> closeNeighbours = new List<Asteroid>();
        bool isVisible = IsVisible(owner);

        foreach (Asteroid a in mNeighbours)
        {
            if (isVisible || a.IsVisible(owner))
            {
                bool canSendToStart = false;
                if (startAsteroid != null)
                {
                    canSendToStart = startAsteroid.CanSendTo(a);
                }
                if (isVisible || startAsteroid == null || canSendToStart)
                {
                    if (Owner == owner || a.Owner == owner || canSendToStart)
                    {
                        if (CanSendTo(a) || canSendToStart)
                        {
                            closeNeighbours.Add(a);
                        }
                    }
                }
            }
        }

        return closeNeighbours;
    }

    /// <summary>
    /// Sendable when the faction owns and sees this asteroid, or when it has seedlings here, sees
    /// it and owns no asteroids at all, or when a visible neighbour it owns can reach this one.
    /// </summary>
    public bool IsSendable(int owner)
    {
        //if the owner of the asteroid is the faction...
        if (Owner == owner && IsVisible(owner))
        {
            return true;
        }

        //if the faction has more than 0 seedlings...
        bool numSeeds = GetNumSeedlings(owner) > 0;
        //and the faction can see this asteroid
        bool visible = IsVisible(owner);
        //and the faction has no asteroids
        bool nofactionRoids = mGame.GetEmpire(owner).GetNumOwnedAsteroids() == 0;

        //then it is sendable
        if (numSeeds && visible && nofactionRoids)
        {
            return true;
        }

        //or if there is an asteroid that is visible and owned by the faction that can send to this asteroid
        foreach (Asteroid a in mNeighbours)
        {
            if (a.Owner == owner && a.IsVisible(owner) && a.CanSendTo(this))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One-way reach using this asteroid's send distance plus the target's radius, compared in
    /// squared form to avoid a square root.
    /// </summary>
    public bool CanSendTo(Asteroid a)
    {
        float sendDist = (SendDistance + a.Radius);
        return DistanceSquaredTo(a) < (sendDist) * (sendDist);
    }

    /// <summary>
    /// Captures visibility before the base reveal, so the Lua OnAsteroidRevealed callback and the
    /// hidden-seedlings record fire only on the first reveal. The callback also requires an
    /// initialised game.
    /// </summary>
    public override void Reveal(int faction)
    {
        bool old = IsVisible(faction);
        base.Reveal(faction);

        if (mGame.Initialised && !old)
        {
            Game.Instance.Lua.DoString("if OnAsteroidRevealed ~= nil then OnAsteroidRevealed(" + ID + "," + faction + ") end");
        }

        if (!old && faction == 1)
        {
            int num = GetNumSeedlings(1);
            Game.Instance.DataRecorder.RecordHiddenSeedlingsFound(num);
        }
    }

    /// <summary>
    /// Counts non-planting seedlings whose highest attribute is attrib. GetSeedlingsWithAttrib
    /// returns the same set as a new list.
    /// </summary>
    public int GetNumSeedlingsWithAttrib(int attrib, int owner)
    {
        int count = 0;
        foreach (Agent seedling in mPresentSeedlings[owner])
        {
            if (seedling.StateMachine.GetCurrentStateName() != Agent.State.Plant && seedling.IsHighestAttribute(attrib))
            {
                count++;
            }
        }
        return count;
    }

    public List<Agent> GetSeedlingsWithAttrib(int attrib, int owner)
    {
        List<Agent> returned = new List<Agent>();
        foreach (Agent seedling in mPresentSeedlings[owner])
        {
            if (seedling.StateMachine.GetCurrentStateName() != Agent.State.Plant && seedling.IsHighestAttribute(attrib))
            {
                returned.Add(seedling);
            }
        }
        return returned;
    }
    
    /// <summary>
    /// Battle state is reset on each battle start and in Activate, and mBattleUnderway is cleared
    /// by ChangeOwner.
    /// </summary>
    private float mBattleTime = 0;
    private long mFriendlyDeaths = 0;
    private long mHostileDeaths = 0;
    private bool mBattleUnderway;
    private float mBattleTimeCooldown = 0;

    /// <summary>
    /// Deaths count only while a battle is underway. Faction 1's losses go to friendly deaths and
    /// every other faction's to hostile deaths.
    /// </summary>
    public void ReportDeath(Agent seedling)
    {
        if (mBattleUnderway)
        {
            if (seedling.Owner == 1)
            {
                mFriendlyDeaths++;
            }
            else
            {
                mHostileDeaths++;
            }
        }
    }

    /// <summary>
    /// Writes position, name, neighbour IDs, owner and flower probability. Load must read them back
    /// in exactly this order.
    /// </summary>
    public void Save(BinaryWriter stream)
    {
        stream.Write(Position.X);
        stream.Write(Position.Y);
        stream.Write(Position.Z);

        stream.Write(Name);

        int numNeighbours = mNeighbours.Count;
        stream.Write(numNeighbours);
        for (int i = 0; i < numNeighbours; ++i)
        {
            stream.Write(mNeighbours[i].ID);
        }

        stream.Write(Owner);
        stream.Write(mFlowerProbability);
    }

    /// <summary>
    /// Reads fields in Save's order. Neighbours are resolved by ID through the game, so those
    /// asteroids must already exist when this runs, and links added here are not mirrored onto the
    /// neighbours.
    /// </summary>
    public void Load(BinaryReader stream)
    {
        Position.X = stream.ReadSingle();
        Position.Y = stream.ReadSingle();
        Position.Z = stream.ReadSingle();


        mName = stream.ReadString();

        int neighboursCount = stream.ReadInt32();
        mNeighbours.Clear();

        for (int i = 0; i < neighboursCount; ++i)
        {
            mNeighbours.Add(mGame.GetAsteroid(stream.ReadInt32()));
        }

        Owner = stream.ReadInt32();
        mFlowerProbability = stream.ReadSingle();
    }

    #endregion
}
}
