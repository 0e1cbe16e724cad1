/*
 * Runs a computer-controlled empire. Update counts down a shared grace timer, a grace timer per
 * asteroid, and a demo-camera timer, then calls AITick. AITick runs independent jobs, each on its
 * own randomised countdown: scouting, battle analysis, expansion, flowers, planting, attacks and
 * gathering. Gathering also moves "armies", which are asteroids listed in mArmies. An army entry
 * moves to the destination whenever seedlings are sent from it, and other asteroids feed it.
 * Asteroids are usually scanned from a random start index with wrap-around, so each one is visited
 * at most once per pass, in a different order each time.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;

namespace Eufloria
{
  class EnemyAI : Empire
  {
    /// <summary>
    /// Set false by Reset and not changed anywhere else in this class.
    /// </summary>
    public bool Discovered;
    /// <summary>
    /// Asteroids currently treated as army positions. When an army sends its seedlings, its entry
    /// is swapped for the destination, so the army follows its forces.
    /// </summary>
    public List<Asteroid> mArmies = new List<Asteroid>();
    /// <summary>
    /// Per-asteroid grace countdowns. Any asteroid listed here ignores the shared mGraceTimer; see
    /// Grace.
    /// </summary>
    private Dictionary<Asteroid, EnemyAIGraceTimer> mGraceTimers = new Dictionary<Asteroid, EnemyAIGraceTimer>();
    /// <summary>
    /// Remaining number of forced "mass" decisions (decision 3) in OldAITick. It is only counted
    /// down there.
    /// </summary>
    public int mMassTimer;
    /// <summary>
    /// Counts down in Update. Once it is negative, DemoFocus allows a camera move, and each camera
    /// move refills it through ResetDemoFocusTimer.
    /// </summary>
    private float mDemoFocusTimer;
    private float mScoutTimer;
    private float mBattleAnalysisTimer;
    private float mExpansionTimer;
    private float mAttackTimer;
    private float mPlantTimer;
    private float mFlowerTimer;
    private float mGatherTimer;
    private float mGraceTimer;
    /// <summary>
    /// Seconds until OldAITick takes its next decision. Reset sets it back to 30.
    /// </summary>
    private float mDecisionTicker = 30;
    public int LastDecision;

    /// <summary>
    /// Range in seconds for ResetDemoFocusTimer. The default 15..40 gives a pause of at least 15
    /// seconds between AI-driven camera moves.
    /// </summary>
    private float mDemoFocusTimeMin = 15;
    private float mDemoFocusTimeMax = 40;
    /// <summary>
    /// Half-width of the random spread applied to the expand-to-valuable chance in AITick.
    /// ReadGlobals sets it back to 0, so any other value must be set after that call.
    /// </summary>
    public float RandomiseExpandToValuableChance = 0;
    /// <summary>
    /// Per-axis weights applied to an asteroid's attribute data in ProcessAsteroid. At (1,1,1) all
    /// three count equally.
    /// </summary>
    private Vector3f mPreferences = new Vector3f(1, 1, 1);

    private float mMinScoutTime = 2;
    private float mMaxScoutTime = 20;
    private int mMinScoutableArmy = 3;

    private float mMinBattleAnalysisTime = 4;
    private float mMaxBattleAnalysisTime = 8;
    private float mCowardice = 0.05f;
    private float mBattleSavvy = 0.33f;
    private float mRecognisableThreatProportion = 0.3f;
    private float mReinforcementGreed = 0.5f;
    private float mAidEnthusiasm = 1.3f;

    private float mMinExpansionTime = 4;
    private float mMaxExpansionTime = 16;
    /// <summary>
    /// The default minimum force is one tree's worth of seedlings. ReadGlobals replaces it with the
    /// global AI setting.
    /// </summary>
    private int mMinExpansionForce = Globals.Structures.TreeCost;
    private float mExpandToValuableAsteroidChance = 0.6f;
    private float mGreedyExpansion = 0.25f;
    private float mExpandBlind = 0.05f;

    private float mMinAttackTime = 15;
    private float mMaxAttackTime = 30;

    private float mMinPlantTime = 20;
    private float mMaxPlantTime = 80;

    private float mMinFlowerTime = 2;
    private float mMaxFlowerTime = 8;

    private float mMinGatherTime = 15;
    private float mMaxGatherTime = 30;

    private int mMinTotalSeedlings = 10;
    private int mMinTotalAddPerAsteroid = 4;

    /// <summary>
    /// Write-only access to the shared grace countdown. Until the countdown goes negative, every
    /// asteroid without its own timer is off-limits for most actions.
    /// </summary>
    public float GraceTimer
    {
      set { mGraceTimer = value; }
    }

    /// <summary>
    /// The empire starts defeated, so it does nothing until Activate clears the flag. Reset then
    /// loads the tuning values and randomises all job timers.
    /// </summary>
    public EnemyAI(int owner, ColonyGame game)
      : base(owner)
    {
      Defeated = true;
      mGame = game;
      Reset();
    }

    /// <summary>
    /// True only for empire 1 in demo mode, and only once the demo timer has run out. Callers must
    /// call ResetDemoFocusTimer after moving the camera, or the next call would move it again.
    /// </summary>
    private bool DemoFocus
    {
      get { return Owner == 1 && mGame.DemoMode && mDemoFocusTimer<0.0f; }
    }

    private void ResetDemoFocusTimer()
    {
      // Uniform in [min, max]. With the defaults, a draw of 0.4 gives 15 + 25 * 0.4 = 25 seconds.
      mDemoFocusTimer = mDemoFocusTimeMin + (mDemoFocusTimeMax - mDemoFocusTimeMin) * (float)(Game.GameRandom.NextDouble());
    }

    /// <summary>
    /// Clears all armies and grace timers, then reloads tuning values. The reload must come before
    /// the timer draws below, because those draws use the reloaded min/max values.
    /// </summary>
    public override void Reset()
    {
      base.Reset();

      mDecisionTicker = 30;

      Discovered = false;

      mArmies.Clear();

      mGraceTimers.Clear();

      mMassTimer = 0;

      LastDecision = 0;

      ReadGlobals();

      // Each job timer starts at a random point in its range, so separate AI empires, and separate
      // jobs, do not all fire on the same frame.
      mScoutTimer = mMinScoutTime + (float)Game.GameRandom.NextDouble() * (mMaxScoutTime - mMinScoutTime);
      mBattleAnalysisTimer = mMinBattleAnalysisTime + (float)Game.GameRandom.NextDouble() * (mMaxBattleAnalysisTime - mMinBattleAnalysisTime);
      mExpansionTimer = mMinExpansionTime + (float)Game.GameRandom.NextDouble() * (mMaxExpansionTime - mMinExpansionTime);
      mAttackTimer = mMinAttackTime + (float)Game.GameRandom.NextDouble() * (mMaxAttackTime - mMinAttackTime);
      mPlantTimer = mMinPlantTime + (float)Game.GameRandom.NextDouble() * (mMaxPlantTime - mMinPlantTime);
      mFlowerTimer = mMinFlowerTime + (float)Game.GameRandom.NextDouble() * (mMaxFlowerTime - mMinFlowerTime);
      mGatherTimer = mMinGatherTime + (float)Game.GameRandom.NextDouble() * (mMaxGatherTime - mMinGatherTime);
    }

    /// <summary>
    /// Copies every tuning value from Globals.AI over the field initialisers. It also restarts the
    /// shared grace countdown from the global grace time.
    /// </summary>
    public void ReadGlobals()
    {
      mGraceTimer = Globals.AI.GraceTimer;
      MinScoutTime = Globals.AI.MinScoutTime;
      MaxScoutTime = Globals.AI.MaxScoutTime;
      MinScoutableArmy = Globals.AI.MinScoutableArmy;
      MinBattleAnalysisTime = Globals.AI.MinBattleAnalysisTime;
      MaxBattleAnalysisTime = Globals.AI.MaxBattleAnalysisTime;
      Cowardice = Globals.AI.Cowardice;
      BattleSavvy = Globals.AI.BattleSavvy;
      RecognisableThreatProportion = Globals.AI.RecognisableThreatProportion;
      ReinforcementGreed = Globals.AI.ReinforcementGreed;
      AidEnthusiasm = Globals.AI.AidEnthusiasm;
      MinExpansionTime = Globals.AI.MinExpansionTime;
      MaxExpansionTime = Globals.AI.MaxExpansionTime;
      MinExpansionForce = Globals.AI.MinExpansionForce;
      ExpandToValuableAsteroidChance = Globals.AI.ExpandToValuableAsteroidChance;
      GreedyExpansion = Globals.AI.GreedyExpansion;
      ExpandBlind = Globals.AI.ExpandBlind;
      MinAttackTime = Globals.AI.MinAttackTime;
      MaxAttackTime = Globals.AI.MaxAttackTime;
      MinPlantTime = Globals.AI.MinPlantTime;
      MaxPlantTime = Globals.AI.MaxPlantTime;
      MinFlowerTime = Globals.AI.MinFlowerTime;
      MaxFlowerTime = Globals.AI.MaxFlowerTime;
      MinGatherTime = Globals.AI.MinGatherTime;
      MaxGatherTime = Globals.AI.MaxGatherTime;
      MinTotalSeedlings = Globals.AI.MinTotalSeedlings;
      MinTotalAddPerAsteroid = Globals.AI.MinTotalAddPerAsteroid;
      
      RandomiseExpandToValuableChance = 0;
    }

    public override void Activate()
    {
      // Clearing Defeated alone lets Update run again. The timers keep whatever values Reset gave
      // them.
      Defeated = false;
    }

    public override void Update(float time)
    {
      // The empire counts as defeated while it has fewer seedlings than one tree costs and no
      // dyson trees. In that case it returns before any timer ticks, so timers freeze until it
      // recovers.
      Defeated = (NumSeedlings < Globals.Structures.TreeCost && NumDysonTrees == 0);

      if (Defeated)
        return;
      
      mDemoFocusTimer -= time;

      mGraceTimer -= time;

      // Asteroid timers are decremented even after they go negative. An asteroid stays open once
      // its time has passed, and AddGraceTimer can close it again.
      foreach (var i in mGraceTimers.Values)
        i.Time -= time;

      AITick(time);

      base.Update(time);
    }

    /// <summary>
    /// An older decision loop. Every MinDecisionTime..MaxDecisionTime seconds it rolls a decision
    /// from 0 to 6, adjusts the roll by asteroid count, mass mode and wildlife status, and then
    /// runs the matching case. Nothing in this class calls it; AITick is the live path.
    /// </summary>
    void OldAITick(float time)
    {
      mDecisionTicker -= time;
      if (mDecisionTicker < 0)
      {
        // The interval is redrawn before acting, so a decision that does nothing still waits a
        // full interval.
        mDecisionTicker = Globals.AI.MinDecisionTime + (float)Game.GameRandom.NextDouble() * (Globals.AI.MaxDecisionTime - Globals.AI.MinDecisionTime);

        int decision = Game.GameRandom.Next(0, 7);
        
        // A small empire mostly expands to neighbours. With one asteroid there is an 80% chance of
        // 4 (the default case) and otherwise 2, a structure. With two or three asteroids the split
        // is 70/30.
        if (mOwnedAsteroids.Count < 2)
          decision = Game.GameRandom.Next(0, 10) < 8 ? 4 : 2;
        else if (mOwnedAsteroids.Count < 4)
          decision = Game.GameRandom.Next(0, 10) < 7 ? 4 : 2;

        // A large empire (more than six asteroids) first drains every asteroid that has reached
        // the spawn cap. It sends to unowned neighbours (owner 0) when there are any, or else 100
        // to some owned asteroid whose neighbours are not all ours.
        if (mOwnedAsteroids.Count > 6)
        {
          foreach (Asteroid a in mOwnedAsteroids)
          {
            if (a.GetNumSeedlings(Owner) >= Globals.Asteroids.SpawnCap)
            {
              // Per-asteroid grace overrides the shared one. This lookup repeats throughout
              // OldAITick and HandleArmies, and Grace does the same lookup.
              float graceTimer = mGraceTimer;
              EnemyAIGraceTimer egt;
              if (mGraceTimers.TryGetValue(a, out egt))
                graceTimer = egt.Time;

              bool b = true;
              foreach (Asteroid n in a.Neighbours)
              {
                if (n.Owner == 0 && graceTimer < 0)
                {
                  a.SendSeedlingsToTarget(Owner, 1000, n);
                  if (mArmies.Contains(a) && !mArmies.Contains(n))
                  {
                    mArmies.Remove(a);
                    mArmies.Add(n);
                  }
                  b = false;
                }
              }

              // keep sending away spare seedlings
              if (b && graceTimer<0)
              {
                // Rotating scan from a random start. It looks for an owned asteroid other than the
                // source that has a neighbour belonging to someone else. If the source is an army,
                // the scan stops without sending, so army stockpiles are kept.
                int index = Game.GameRandom.Next(0, mOwnedAsteroids.Count);

                for (int i = 0; i < mOwnedAsteroids.Count; i++)
                {
                  Asteroid n = mOwnedAsteroids[index];

                  if (n != a)
                  {
                    bool full = true;

                    foreach (Asteroid n2 in n.Neighbours)
                      if(n2.Owner!=Owner)
                        full = false;

                    if (!full)
                    {
                      if (mArmies.Contains(a))
                        break;
                      a.SendSeedlingsToTarget(Owner, 100, n);
                      break;
                    }
                  }

                  index++;
                  if (index == mOwnedAsteroids.Count)
                    index = 0;
                }
              }
            }
          }
        }

        // mass
        if (decision == 3 && mMassTimer == 0)
        {
          // Starts mass mode. For example, 20 asteroids gives Next(4, 8), so 4 to 7 later
          // decisions are forced to 3. With fewer than 5 asteroids both bounds are 0, and mass
          // mode never starts.
          float minPerc = 0.2f;
          float maxPerc = 0.4f;
          mMassTimer = Game.GameRandom.Next((int)(mOwnedAsteroids.Count * minPerc), (int)(mOwnedAsteroids.Count * maxPerc));
        }
        else if (mMassTimer > 0)
        {
          decision = 3;
          mMassTimer--;
        }

        // Owner 0 is wildlife. It always takes decision 1, even over mass mode.
        if (Owner == 0)
          decision = 1;

        if (DemoFocus)
        {
          ResetDemoFocusTimer();

          // Demo-only flourish: an 8% chance to point the camera at a random seedling of a random
          // owned asteroid. The demo timer is reset whether or not the camera moves.
          if (Game.GameRandom.NextDouble() < 0.08)
          {
            int count = mOwnedAsteroids.Count;
            if (count > 0)
            {
              Asteroid a = mOwnedAsteroids[Game.GameRandom.Next(count)];

              if (a.Seedlings(Owner).Count > 0)
              {
                Agent target = a.Seedlings(Owner)[Game.GameRandom.Next(a.Seedlings(Owner).Count)];
                mGame.Camera.SetFocus(target, new Vector3f(0, 0, 0), 2.0f + (float)Game.GameRandom.NextDouble() * 1.0f);
              }
            }
          }
        }



        LastDecision = decision;

        switch (decision)
        {

          // Decision 6 only moves flowers, mines and super seedlings.
          case 6:            
            {
              HandleFlowers();
            }
            break;

          // Decisions 4 and any other value not listed below land here. Up to four random owned
          // asteroids are tried, and the first one with a neighbour we do not own sends seedlings
          // to a neighbour.
          default:
            {
              int count = mOwnedAsteroids.Count;

              for (int i = 0; i < 4 && count > 0; i++)
              {
                int index = Game.GameRandom.Next(0, count);

                Asteroid a = mOwnedAsteroids[index];

                int nc = a.Neighbours.Count;
                int index2 = Game.GameRandom.Next(0, nc);
                int e = 0;

                if (a.Neighbours.Count > 0)
                {
                  Asteroid target = a.Neighbours[index2];

                  // Rotating scan over neighbours. e reaches nc only when every neighbour is ours.
                  // With no neighbours, e stays 0 == nc, so that asteroid is skipped as well.
                  for (; e < nc; e++)
                  {
                    target = a.Neighbours[index2];

                    if (target.Owner != Owner)
                      break;

                    index2++;
                    if (index2 == nc)
                      index2 = 0;
                  }
                }

                if (e != nc)
                {
                  // The send goes to a random neighbour, not to the non-owned neighbour found
                  // above. The scan only proves that such a neighbour exists.
                  Asteroid target = a.Neighbours[Game.GameRandom.Next(nc)];
                  int ratio = 1;
                  // A visible foreign neighbour with fewer than 15 non-own seedlings gets 20
                  // instead of 1.
                  if (target.IsVisible(Owner) && target.Owner != a.Owner && target.GetNumSeedlingsExcluding(Owner)<15)
                    ratio = 20;

                  float graceTimer = mGraceTimer;
                  EnemyAIGraceTimer egt;
                  if (mGraceTimers.TryGetValue(a, out egt))
                    graceTimer = egt.Time;

                  if (graceTimer < 0)
                  {
                    a.SendSeedlingsToTarget(Owner, ratio, target);

                    Asteroid source = a;
                    Asteroid destination = target;
                    DemoFocusOnAsteroids(source, destination);
                  }

                  break;
                }
              }
            }
            break;

          // Decision 0: up to four random owned asteroids are tried. The first one out of grace
          // attacks a random non-owned asteroid within its send distance.
          case 0:
            {
              int count = mOwnedAsteroids.Count;
              int index = 0;

              for (; index < 4 && count > 0; index++)
              {
                int index2 = Game.GameRandom.Next(0, count);

                Asteroid a = mOwnedAsteroids[index2];

                float graceTimer = mGraceTimer;
                EnemyAIGraceTimer egt;
                if (mGraceTimers.TryGetValue(a, out egt))
                  graceTimer = egt.Time;

                if (graceTimer < 0)
                {    
                  float distance = a.GetSendDistance();

                  List<Asteroid> asts = new List<Asteroid>();
                  foreach (Asteroid a2 in mGame.Asteroids.Actives)
                    if (a2.Owner != Owner && a2.DistanceTo(a) < distance)
                      asts.Add(a2);

                  if (asts.Count > 0)
                  {
                    int targetNum = Game.GameRandom.Next(asts.Count);
                    Asteroid target = asts[targetNum];

                    int ratio = 1000;
                    // An unseen target is assumed to hold 20 defenders. If the source has fewer of
                    // its own seedlings than the defenders, it sends only 1. For example, 12
                    // against an unseen target sends 1, and 30 sends the full 1000 request.
                    int numEnemySeedlings = 20;

                    if (target.IsVisible(Owner))
                      numEnemySeedlings = target.GetNumSeedlingsExcluding(Owner);

                    if (a.GetNumSeedlings(Owner) < numEnemySeedlings)
                      ratio = 1;

                    if (mArmies.Contains(a) && !mArmies.Contains(target))
                    {
                      mArmies.Remove(a);
                      mArmies.Add(target);
                    }

                    a.SendSeedlingsToTarget(Owner, ratio, target);

                    Asteroid source = a;
                    Asteroid dest = target;
                    DemoFocusOnAsteroids(source, dest);

                    break;
                  }
                }
              }
            }
            break;

          // Decision 1, which wildlife always takes: like decision 0, but it picks among direct
          // neighbours and always sends the 1000 request.
          case 1:
            {
              int count = mOwnedAsteroids.Count;
              int index = 0;

              for (; index < 4 && count > 0; index++)
              {
                int index2 = Game.GameRandom.Next(0, count);

                Asteroid a = mOwnedAsteroids[index2];

                float graceTimer = mGraceTimer;
                EnemyAIGraceTimer egt;
                if (mGraceTimers.TryGetValue(a, out egt))
                  graceTimer = egt.Time;

                if (graceTimer < 0)
                {
                  int nc = a.Neighbours.Count;
                  // Unlike the default case, this path does not check for zero neighbours before
                  // indexing, so each owned asteroid reached here is expected to have at least one
                  // neighbour.
                  int index3 = Game.GameRandom.Next(0, nc);
                  Asteroid target = a.Neighbours[index3];
                  int e = 0;

                  for (; e < nc; e++)
                  {
                    target = a.Neighbours[index3];

                    if (target.Owner != Owner)
                      break;

                    index3++;
                    if (index3 == nc)
                      index3 = 0;
                  }

                  if (e != nc)
                  {
                    int index4 = Game.GameRandom.Next(0, nc);
                    Asteroid target2 = a.Neighbours[index4];

                    if (mArmies.Contains(a) && !mArmies.Contains(target2))
                    {
                      mArmies.Remove(a);
                      mArmies.Add(target2);
                    }

                    a.SendSeedlingsToTarget(Owner, 1000, target2);

                    Asteroid source = a;
                    Asteroid dest = target2;
                    DemoFocusOnAsteroids(source, dest);

                    break;
                  }
                }
              }
            }
            break;

          // Decisions 2 and 5: grow a defense or dyson structure from seedlings. The type is drawn
          // from LevelRandom, not GameRandom.
          case 5:
          case 2:
            {
              bool success = false;

              ColonyGame level = Game.Instance.ColonyGame;

              StructureType t = Game.LevelRandom.Next() % 2 == 0 ? StructureType.Defense : StructureType.Dyson;

              Structure created = null;
              // First pass: the first barren asteroid anywhere in the level, out of grace, on
              // which CreateStructureFromSeedlings succeeds. A null result means it failed and the
              // next asteroid is tried.
              for (int i = 0; i < level.Asteroids.Count; i++)
              {
                Asteroid candidate = level.Asteroids[i];

                float graceTimer = mGraceTimer;
                EnemyAIGraceTimer egt;
                if (mGraceTimers.TryGetValue(candidate, out egt))
                  graceTimer = egt.Time;

                if (graceTimer < 0 && candidate.IsBarren())
                {
                  created = candidate.CreateStructureFromSeedlings(Owner, t);
                  if (created != null)
                  {
                    success = true;
                    break;
                  }
                }
              }

              // Second pass: only if no barren asteroid worked, up to four random owned asteroids
              // are tried.
              if (!success)
              {
                int count = mOwnedAsteroids.Count;
                for (int index = 0; index < 4 && count > 0; index++)
                {
                  int index2 = Game.GameRandom.Next(0, count);
                  Asteroid a = mOwnedAsteroids[index2];

                  float graceTimer = mGraceTimer;
                  EnemyAIGraceTimer egt;
                  if (mGraceTimers.TryGetValue(a, out egt))
                    graceTimer = egt.Time;

                  if (graceTimer < 0)
                  {
                    created = a.CreateStructureFromSeedlings(Owner, t);
                    if (created != null)
                      break;
                  }
                }
              }

              if (created != null)
              {
                if (DemoFocus)
                {
                  ResetDemoFocusTimer();
                  mGame.Camera.SetFocus(created, new Vector3f(0, 0, 0), 2.0f + (float)Game.GameRandom.NextDouble() * 2.4f);
                }
              }

              break;
            }

          // Decision 3 runs the army logic. It checks only the shared grace timer here;
          // HandleArmies checks the chosen army's own timer.
          case 3:
            {
              if (mGraceTimer < 0)
                HandleArmies(time);

              break;
            }
        }


        
      }
    }

    /// <summary>
    /// Each call moves at most one random flower and one random mine, and may pluck one super
    /// seedling. Flower destinations are ranked among owned asteroids only. Mine destinations are
    /// ranked among owned asteroids plus all their neighbours.
    /// </summary>
    void HandleFlowers()
    {
      List<Asteroid> activeFlowerAsteroids = new List<Asteroid>();
      // Copied so the owned list can be extended with neighbours below without touching
      // mOwnedAsteroids.
      activeFlowerAsteroids.AddRange(mOwnedAsteroids);
      List<Flower> activeFlowerList = new List<Flower>();
      List<Mine> activeMineList = new List<Mine>();
      List<Asteroid> otherTargets = new List<Asteroid>();

      foreach (Asteroid a in activeFlowerAsteroids)
      {
        activeFlowerList.AddRange(a.Flowers(Owner));
        activeMineList.AddRange(a.Mines(Owner));
        foreach (Asteroid n in a.Neighbours)
        {
          if (!otherTargets.Contains(n))
            otherTargets.Add(n);
        }
      }

      List<AsteroidRank> flowerTargets = new List<AsteroidRank>();
      foreach (Asteroid a in activeFlowerAsteroids)
      {
        float score = GetFlowerTargetScore(a);
        flowerTargets.Add(new AsteroidRank(a, score));
      }
      // AsteroidRank sorts highest score first, so index 0 is the best target.
      flowerTargets.Sort();



      // Added only after the flower ranking is built, so flowers never target an unowned asteroid.
      activeFlowerAsteroids.AddRange(otherTargets);
      List<AsteroidRank> mineTargets = new List<AsteroidRank>();
      foreach (Asteroid a in activeFlowerAsteroids)
      {
        float score = GetMineTargetScore(a);
        mineTargets.Add(new AsteroidRank(a, score));
      }
      mineTargets.Sort();

      if (activeFlowerList.Count > 0)
      {
        // move random flower
        int randFlower = Game.GameRandom.Next(activeFlowerList.Count);
        // Only an idle flower is acted on. A busy pick does nothing this call.
        Flower f = activeFlowerList[randFlower];
        if (f.IsIdle)
        {
          Asteroid ast = f.CurrentAsteroid;
          // Position of the flower's asteroid in the ranking. If it is not present, rank ends
          // equal to the list length, which counts as "not top 5".
          int rank = 0;
          foreach (AsteroidRank ar in flowerTargets)
          {
            if (flowerTargets[rank].a == ast)
              break;
            rank++;
          }
          bool doFlower = false;

          // On a top-5 asteroid the flower tries to enhance a tree in place. It only travels when
          // nothing could be planted.
          if (rank < 5)
          {
            // try and plant.
            bool planted = false;

            // Defense enhancement is chosen when the empire has no mines, or on a 50% coin flip,
            // and only if that button is available.
            bool bGoForEnhancement = false;
            if (activeMineList.Count == 0)
            {
              // enhance things
              if (SelectionWindow.GetFlowerDefenseButtonAvailable())
                bGoForEnhancement = true;
            }
            if (Game.GameRandom.Next(2) == 0)
            {
              // enhance things
              if (SelectionWindow.GetFlowerDefenseButtonAvailable())
                bGoForEnhancement = true;
            }

            if (bGoForEnhancement && SelectionWindow.GetFlowerDefenseButtonAvailable() && ast.GetNumDefenseTrees()>0)
            {
              StructureDefense def = ast.GetOldestDefenseTree(false);
              if (def != null)
              {
                f.Plant(def);
                planted = true;
              }         
            }

            // A failed defense attempt falls back to enhancing the oldest dyson tree.
            if(!planted)
              bGoForEnhancement = false;

            if (!bGoForEnhancement && SelectionWindow.GetFlowerSeederButtonAvailable() && ast.GetNumDysonTrees()>0)
            {
              StructureSeeder seed = ast.GetOldestDysonTree(false);
              if (seed != null)
              {
                f.Plant(seed);
                planted = true;
              }             
            }

            if (!planted)
              doFlower = true;
          }
          else
            doFlower = true;

          if (doFlower)
          {
            // Picks uniformly among the top five targets, or fewer if the list is shorter. A path
            // with one entry means the flower is already there, so it does not travel.
            int ratio = Math.Min(5, flowerTargets.Count);
            int index = Game.GameRandom.Next(ratio);
            Asteroid dest = flowerTargets[index].a;

            List<Asteroid> path = mGame.Network.GetPath(f.CurrentAsteroid, dest, true, true, f.Owner);

            if (path != null && path.Count > 1)
            {
              // launch at destination
              f.Travel(path);
            }
          }
        }
      }

      if (activeMineList.Count > 0)
      {
        // move random mine
        int randMine = Game.GameRandom.Next(activeMineList.Count);
        // Only an idle mine is acted on. Odd indices go to armies and even indices go to mine
        // targets, so the same draw picks both the mine and its behaviour.
        Mine m = activeMineList[randMine];
        if (m.IsIdle)
        {
          if ((randMine & 1) == 1 && mArmies.Count > 0)
          {
            // move to an army
            List<AsteroidRank> armyNumbers = new List<AsteroidRank>();
            foreach (Asteroid a in mArmies)
            {
              armyNumbers.Add(new AsteroidRank(a, a.GetNumSeedlings(Owner)));
            }

            armyNumbers.Sort();

            // Chooses among the three biggest armies by seedling count. For example, randMine 7
            // with 5 armies gives (7/2) % 3 = 0, the biggest army.
            int index = (randMine / 2) % Math.Min(mArmies.Count, 3);

            List<Asteroid> path = mGame.Network.GetPath(m.CurrentAsteroid, armyNumbers[index].a, true, true, m.Owner);

            if (path != null && path.Count > 1)
            {
              // launch at destination
              m.Travel(path);
            }
          }
          else
          {
            // move mine to a target somewhere
            Asteroid ast = m.CurrentAsteroid;
            int rank = 0;
            foreach (AsteroidRank ar in mineTargets)
            {
              if (mineTargets[rank].a == ast)
                break;
              rank++;
            }
            bool doMove = false;

            // A mine already sitting on a top-5 target stays put. Otherwise it goes to a random
            // top-5 target.
            if (rank >= 5)
            {
              doMove = true;
            }

            if (doMove)
            {
              int ratio = Math.Min(5, mineTargets.Count);
              int index = Game.GameRandom.Next(ratio);
              Asteroid dest = mineTargets[index].a;

              List<Asteroid> path = mGame.Network.GetPath(m.CurrentAsteroid, dest, true, true, m.Owner);

              if (path != null && path.Count > 1)
              {
                // launch at destination
                m.Travel(path);
              }
            }
          }
        }
      }

      // move structure flowers occasionally
      int num = mOwnedAsteroids.Count;
      // Plucks at most one fully grown super seedling, from the first structure that has one on a
      // random owned asteroid out of grace.
      if (num > 0)
      {
        Asteroid randomAst = mOwnedAsteroids[Game.GameRandom.Next(num)];
        if (Grace(randomAst) < 0)
        {
          if (randomAst.Structures.Count > 0)
          {
            foreach (Structure s in randomAst.Structures)
            {
              SuperSeedling superseedling = s.GetSuperSeedling();
              if (superseedling != null)
              {
                if (superseedling.FullyGrown)
                {
                  superseedling.Pluck();
                  break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Base score is 100 per unit of energy, speed and strength. For example, 0.5/0.5/1.0 gives
    /// 200. An asteroid we do not own becomes 240, or 156 with one defense tree. Two or more
    /// defense trees apply both the 0.65 and the halving, giving 78.
    /// </summary>
    private float GetMineTargetScore(Asteroid a)
    {
      float score = 0;
      score += 100 * a.Attribs.Energy;
      score += 100 * a.Attribs.Speed;
      score += 100 * a.Attribs.Strength;

      if (a.Owner != Owner)
      {
        score *= 1.2f;

        if (a.GetNumDefenseTrees()>0)
          score *= 0.65f;

        if (a.GetNumDefenseTrees() > 1)
          score /= 2;

        // Undefended asteroids with dyson trees are scaled by the dyson tree count divided by two.
        if (a.GetNumDefenseTrees() == 0 && a.GetNumDysonTrees()>0)
          score *= a.GetNumDysonTrees() / 2; 
      }
      else
      {
        // On our own asteroids, each enhanced structure adds 25 and being an army position adds
        // 100, so mines gather where they add to existing strength.
        foreach (Structure s in a.Structures)
        {
          if (s.Enhanced)
          {
            score += 25;
          }
        }

        if (mArmies.Contains(a))
          score += 100;
      }
      
      return score;
    }

    /// <summary>
    /// Static: depends only on the asteroid and button availability. A zero score puts an asteroid
    /// at the bottom of the ranking.
    /// </summary>
    private static float GetFlowerTargetScore(Asteroid a)
    {
      float score = 0;
      score += 100 * a.Attribs.Energy;
      score += 100 * a.Attribs.Speed;
      score += 100 * a.Attribs.Strength;

      // No defense or dyson trees means nothing to enhance, so the base score is cleared.
      if (a.GetNumDefenseTrees() == 0 && a.GetNumDysonTrees() == 0)
      {
        score = 0;
      }

      int num = a.GetNumTrees();
      int enhanceables = 0;
      // Each unenhanced tree whose enhancement button is available multiplies the score by 1.2.
      // For example, 200 with two such trees gives 200 * 1.2 * 1.2 = 288.
      for (int i = 0; i < num; i++)
      {
        Structure s = a.GetTreeByIndex(i);
        if (s is StructureDefense && SelectionWindow.GetFlowerDefenseButtonAvailable() && !s.Enhanced)
        {
          score *= 1.2f;
          enhanceables++;
        }
        if (s is StructureSeeder && SelectionWindow.GetFlowerSeederButtonAvailable() && !s.Enhanced)
        {
          score *= 1.2f;
          enhanceables++;
        }

      }

      if (enhanceables == 0)
        score = 0;

      return score;
    }

    /// <summary>
    /// Pairs an asteroid with a score for List.Sort.
    /// </summary>
    class AsteroidRank : IComparable<AsteroidRank>
    {
      public AsteroidRank(Asteroid A, float SCORE)
      {
        a = A;
        score = SCORE;
      }

      public int CompareTo(AsteroidRank r)
      {
        if (r == this)
          return 1;
        if (r == null)
          return 1;
        // Compares in reverse (other against this), so an ascending sort puts the highest score
        // first.
        return r.score.CompareTo(score);
      }

      public Asteroid a;
      public float score;
    }

    /// <summary>
    /// Keeps between 1 and 4 armies, one per six owned asteroids; for example, 13 asteroids gives
    /// 2. One random army then advances, or is recycled if it is weak and away from home, and then
    /// several random owned asteroids feed armies.
    /// </summary>
    void HandleArmies(float time)
    {
      int index = 0;

      int desiredArmies = mOwnedAsteroids.Count / 6;
      desiredArmies = Math.Min(desiredArmies, 4);
      desiredArmies = Math.Max(desiredArmies, 1);

      if (desiredArmies < 1)
        return;

      if (mArmies.Count < desiredArmies)
      {
        // Rotating scan for an owned asteroid that is not yet an army, which is then added as a
        // new army.
        int rand = Game.GameRandom.Next(0, mOwnedAsteroids.Count);
        index = 0;
        for (; index < mOwnedAsteroids.Count; index++)
        {
          if (!mArmies.Contains(mOwnedAsteroids[rand]))
            break;
          rand++;
          if (rand == mOwnedAsteroids.Count)
            rand = 0;
        }

        mArmies.Add(mOwnedAsteroids[rand]);
      }

      int id = Game.GameRandom.Next(0, mArmies.Count);
      Asteroid a = mArmies[id];

      float graceTimer = mGraceTimer;
      EnemyAIGraceTimer egt;
      if (mGraceTimers.TryGetValue(a, out egt))
        graceTimer = egt.Time;

      // Later armies need more seedlings before they move. Army 0 moves above a draw of 100..299,
      // and army 1 above 200..529.
      if (graceTimer < 0 && a.GetNumSeedlings(Owner) > Game.GameRandom.Next(100 + id * 100, 300 + id * 230))
      {
        float distance = a.GetSendDistance();

        List<Asteroid> asts = new List<Asteroid>();
        // Targets are any non-owned active asteroids within the army's send distance, not just
        // direct neighbours.
        foreach (Asteroid a2 in mGame.Asteroids.Actives)
          if (a2.Owner != Owner && a2.DistanceTo(a) < distance)
            asts.Add(a2);

        if (asts.Count > 0)
        {
          int targetNum = Game.GameRandom.Next(asts.Count);
          Asteroid target = asts[targetNum];

          // The army entry moves to the target before the send, so the list follows the forces.
          // Idle mines there are routed along to the same target.
          mArmies.Remove(a);
          mArmies.Add(target);

          a.SendSeedlingsToTarget(Owner, 2000, target);

          foreach (Mine m in a.Mines(Owner))
          {
            List<Asteroid> path = mGame.Network.GetPath(m.CurrentAsteroid, target, true, true, m.Owner);

            if (path != null && path.Count > 1)
            {
              // launch at destination
              m.Travel(path);
            }
          }

          Asteroid source = a;
          Asteroid dest = target;
          DemoFocusOnAsteroids(source, dest);
        }
        else
        {
          // Nothing is in range, so up to count random draws look for an asteroid held by another
          // non-wildlife faction (owner above 0), anywhere on the map.
          int count = mGame.Asteroids.Count;
          index = 0;

          Asteroid candidate = null;

          for (; index < count; index++)
          {
            int rand = Game.GameRandom.Next(count);
            candidate = mGame.Asteroids[rand];
            if (candidate.Owner > 0 && candidate.Owner != Owner)
            {       
              mArmies.Remove(a);
              mArmies.Add(candidate);

              a.SendSeedlingsToTarget(Owner, 2000, candidate);

              foreach (Mine m in a.Mines(Owner))
              {
                List<Asteroid> path = mGame.Network.GetPath(m.CurrentAsteroid, candidate, true, true, m.Owner);

                if (path != null && path.Count > 1)
                {
                  // launch at destination
                  m.Travel(path);
                }
              }

              Asteroid source = a;
              Asteroid dest = candidate;
              DemoFocusOnAsteroids(source, dest);
              break;
            }
          }
        }
      }
      else if (a.GetNumSeedlings(Owner) < 100 && 
        a.Owner != Owner)
      {
        // A weak army (under 100) away from home drops a random army entry, not necessarily this
        // one, and replaces it with an owned non-army asteroid.
        int red = Game.GameRandom.Next(0, mArmies.Count);
        mArmies.Remove(mArmies[red]);
        
        int rand = Game.GameRandom.Next(0, mOwnedAsteroids.Count);
        index = 0;
        for (; index < mOwnedAsteroids.Count; index++)
        {
          if (!mArmies.Contains(mOwnedAsteroids[rand]))
            break;
          rand++;
          if (rand == mOwnedAsteroids.Count)
            rand = 0;
        }

        mArmies.Add(mOwnedAsteroids[rand]);
      }

      // random feed any armies nearby
      for (int num = Game.GameRandom.Next(1, Math.Max(1, mOwnedAsteroids.Count - mArmies.Count)), i = 0; i<num; i++)
      {
        // Feeding: num is drawn from 1 up to owned minus armies, exclusive. For example, 10 owned
        // and 2 armies gives 1..7 feeds. Each feed sends up to 1000 from a non-army asteroid that
        // has seedlings, plus its mines, to a random army.
        int argh = Game.GameRandom.Next(0, mArmies.Count);
        Asteroid target = mArmies[argh];

        float graceTimer2 = mGraceTimer;
        EnemyAIGraceTimer egt2;
        if (mGraceTimers.TryGetValue(target, out egt2))
          graceTimer2 = egt2.Time;

        if (graceTimer2 < 0)
        {
          // find another asteroid
          int rand2 = Game.GameRandom.Next(0, mOwnedAsteroids.Count);
          index = 0;
          for (; index < mOwnedAsteroids.Count; index++)
          {
            if (mArmies.Contains(mOwnedAsteroids[rand2]))
            {
              rand2++;
              if (rand2 == mOwnedAsteroids.Count)
                rand2 = 0;
            }
            else if (mOwnedAsteroids[rand2].GetNumSeedlings(Owner) > 0)
              break;
          }

          float graceTimer3 = mGraceTimer;
          EnemyAIGraceTimer egt3;
          if (mGraceTimers.TryGetValue(mOwnedAsteroids[rand2], out egt3))
            graceTimer3 = egt3.Time;

          if (graceTimer3 < 0)
          {
            mOwnedAsteroids[rand2].SendSeedlingsToTarget(Owner, 1000, target);

            foreach (Mine m in mOwnedAsteroids[rand2].Mines(Owner))
            {
              List<Asteroid> path = mGame.Network.GetPath(m.CurrentAsteroid, target, true, true, m.Owner);

              if (path != null && path.Count > 1)
              {
                // launch at destination
                m.Travel(path);
              }
            }

            // The camera arguments are swapped here, so the view focuses on the feeding asteroid
            // with an offset toward the army.
            Asteroid source = target;
            Asteroid dest = mOwnedAsteroids[rand2];
            DemoFocusOnAsteroids(source, dest);
          }
        }
      }
    }

    /// <summary>
    /// A 1-in-5 chance, and only when DemoFocus allows. The camera goes to a2 offset by half the
    /// distance toward a1, which centres the view between them.
    /// </summary>
    void DemoFocusOnAsteroids(Asteroid a1, Asteroid a2)
    {
      if (Game.GameRandom.Next(5)==0 && DemoFocus)
      {
        ResetDemoFocusTimer();
        Vector3f offset = (a1.Position - a2.Position) * 0.5f;

        float length = offset.Length;

        float delay = 5.0f;
        // Longer hops get longer shots: 5 seconds plus 0.001 per unit of offset beyond 1000. An
        // offset of 3000 gives 7 seconds, plus up to 1 random second.
        if (length > 1000)
        {
          delay += (length - 1000) * 0.001f;
        }

        mGame.Camera.SetFocus(a2, offset, delay + (float)Game.GameRandom.NextDouble() * 1.0f);
      }
    }

    /// <summary>
    /// Unlike DemoFocusOnAsteroids, this needs no 1-in-5 roll. It only needs DemoFocus.
    /// </summary>
    void DemoFocusOnAsteroid(Asteroid a1)
    {
      if (DemoFocus)
      {
        ResetDemoFocusTimer();

        float delay = 3;

        mGame.Camera.SetFocus(a1, new Vector3f(0,0,0), delay + (float)Game.GameRandom.NextDouble() * 1.0f);
      }
    }

    /// <summary>
    /// Sets or restarts an asteroid's own grace countdown. An existing entry is overwritten rather
    /// than added, so an asteroid never gets two entries.
    /// </summary>
    public void AddGraceTimer(float time, Asteroid asteroid)
    {
      EnemyAIGraceTimer egt;
      if (mGraceTimers.TryGetValue(asteroid, out egt))
      {
        egt.Time = time;
        return;
      }
      mGraceTimers.Add(asteroid, new EnemyAIGraceTimer(time, asteroid));
    }

    /// <summary>
    /// Computes the value this empire gives an asteroid, used by scouting, expansion and gathering:
    /// 50 per weighted attribute unit plus 100 per structure's age proportion. For example,
    /// attributes (1, 0.5, 0.5) with one half-grown structure gives 100 + 50 = 150.
    /// </summary>
    public override void ProcessAsteroid(Asteroid a)
    {
      base.ProcessAsteroid(a);

      float seedling = 50;
      float tree = 100;

      float score = 0;
      Vector3f attr = new Vector3f(a.Attribs.mData.X * mPreferences.X, 
        a.Attribs.mData.Y * mPreferences.Y, 
        a.Attribs.mData.Z * mPreferences.Z);
      score += attr.X * seedling + attr.Y * seedling + attr.Z * seedling;

      foreach (Structure structure in a.Structures)
      {
        float age = structure.AgeProportion;
        score += age * tree;
      }

      a.SetValue(Owner, score);
    }

    /// <summary>
    /// Plain accessors for the tuning fields. ReadGlobals writes all of them from Globals.AI.
    /// </summary>
    public float MinScoutTime
    {
      get { return mMinScoutTime; }
      set { mMinScoutTime = value; }
    }

    public float MaxScoutTime
    {
      get { return mMaxScoutTime; }
      set { mMaxScoutTime = value; }
    }

    public int MinScoutableArmy
    {
      get { return mMinScoutableArmy; }
      set { mMinScoutableArmy = value; }
    }

    public float MinBattleAnalysisTime
    {
      get { return mMinBattleAnalysisTime; }
      set { mMinBattleAnalysisTime = value; }
    }

    public float MaxBattleAnalysisTime
    {
      get { return mMaxBattleAnalysisTime; }
      set { mMaxBattleAnalysisTime = value; }
    }

    public float Cowardice
    {
      get { return mCowardice; }
      set { mCowardice = value; }
    }

    public float BattleSavvy
    {
      get { return mBattleSavvy; }
      set { mBattleSavvy = value; }
    }

    public float RecognisableThreatProportion
    {
      get { return mRecognisableThreatProportion; }
      set { mRecognisableThreatProportion = value; }
    }

    public float ReinforcementGreed
    {
      get { return mReinforcementGreed; }
      set { mReinforcementGreed = value; }
    }

    public float AidEnthusiasm
    {
      get { return mAidEnthusiasm; }
      set { mAidEnthusiasm = value; }
    }

    public float MinExpansionTime
    {
      get { return mMinExpansionTime; }
      set { mMinExpansionTime = value; }
    }

    public float MaxExpansionTime
    {
      get { return mMaxExpansionTime; }
      set { mMaxExpansionTime = value; }
    }

    public int MinExpansionForce
    {
      get { return mMinExpansionForce; }
      set { mMinExpansionForce = value; }
    }

    public float ExpandToValuableAsteroidChance
    {
      get { return mExpandToValuableAsteroidChance; }
      set { mExpandToValuableAsteroidChance = value; }
    }

    public float GreedyExpansion
    {
      get { return mGreedyExpansion; }
      set { mGreedyExpansion = value; }
    }

    public float ExpandBlind
    {
      get { return mExpandBlind; }
      set { mExpandBlind = value; }
    }

    public float MinAttackTime
    {
      get { return mMinAttackTime; }
      set { mMinAttackTime = value; }
    }

    public float MaxAttackTime
    {
      get { return mMaxAttackTime; }
      set { mMaxAttackTime = value; }
    }

    public float MinPlantTime
    {
      get { return mMinPlantTime; }
      set { mMinPlantTime = value; }
    }

    public float MaxPlantTime
    {
      get { return mMaxPlantTime; }
      set { mMaxPlantTime = value; }
    }

    public float MinFlowerTime
    {
      get { return mMinFlowerTime; }
      set { mMinFlowerTime = value; }
    }

    public float MaxFlowerTime
    {
      get { return mMaxFlowerTime; }
      set { mMaxFlowerTime = value; }
    }

    public float MinGatherTime
    {
      get { return mMinGatherTime; }
      set { mMinGatherTime = value; }
    }

    public float MaxGatherTime
    {
      get { return mMaxGatherTime; }
      set { mMaxGatherTime = value; }
    }

    public int MinTotalSeedlings
    {
      get { return mMinTotalSeedlings; }
      set { mMinTotalSeedlings = value; }
    }

    public int MinTotalAddPerAsteroid
    {
      get { return mMinTotalAddPerAsteroid; }
      set { mMinTotalAddPerAsteroid = value; }
    }

    /// <summary>
    /// A 50/50 coin flip, not used anywhere in this class.
    /// </summary>
    private bool DemoFocusCloseup()
    {
      return Game.GameRandom.NextDouble() < 0.5;
    }

    /// <summary>
    /// The live AI loop. Each job subtracts elapsed time and fires when its timer goes negative.
    /// Refills use += so overshoot is kept: -0.3 plus a new 5-second draw gives 4.7.
    /// </summary>
    void AITick(float time)
    {
      // * scouting

      mScoutTimer -= time;

      // Scouting: the first owned asteroid (from a random start) that has more than
      // mMinScoutableArmy seedlings and is out of grace sends one seedling. It goes to its most
      // valuable unseen sendable neighbour. Only neighbours valued above 0 qualify, and at most
      // one scout goes per firing.
      if (mScoutTimer < 0)
      {
        mScoutTimer += mMinScoutTime + (mMaxScoutTime - mMinScoutTime) * (float)Game.GameRandom.NextDouble();

        int ownedCount = OwnedAsteroids.Count;

        int num = Game.GameRandom.Next(ownedCount);

        for (int i = 0; i < ownedCount; i++)
        {
          Asteroid a = OwnedAsteroids[num];
          if (a.GetNumSeedlings(Owner) > mMinScoutableArmy && Grace(a) <= 0)
          {
            List<Asteroid> asts = a.GetSendableNeighbours(a);
            Asteroid target = null;
            float score = 0;
            foreach (Asteroid a2 in asts)
            {
              if (!a2.IsVisible(Owner) && a2.Value(Owner) > score)
              {
                score = a2.Value(Owner);
                target = a2;
              }
            }

            if (target != null)
            {
              a.SendSeedlingsToTarget(Owner, 1, target);

              DemoFocusOnAsteroids(a, target);

              break;
            }
          }
          num++;
          if (num == ownedCount)
            num = 0;
        }
      }

      // * battle analysis

      mBattleAnalysisTimer -= time;

      // Battle analysis: finds a visible contested asteroid out of grace where our strength is
      // more than mRecognisableThreatProportion of the combined enemy strength. We then evacuate
      // it or reinforce it.
      if (mBattleAnalysisTimer < 0)
      {
        mBattleAnalysisTimer += mMinBattleAnalysisTime + (mMaxBattleAnalysisTime - mMinBattleAnalysisTime) * (float)Game.GameRandom.NextDouble();

        // A maverick (chance mBattleSavvy) checks every visible asteroid and keeps the most
        // valuable qualifying one. Otherwise the first qualifying asteroid in scan order is taken.
        bool maverick = (float)Game.GameRandom.NextDouble() < mBattleSavvy;
        bool timid = (float)Game.GameRandom.NextDouble() < mCowardice;

        Asteroid target = null;

        float valueOfTarget = 0;

        float targetProportion = 0;
        float targetThreat = 0;

        int ownedCount = VisibleAsteroids.Count;

        int num = Game.GameRandom.Next(ownedCount);

        for (int i = 0; i < ownedCount; i++)
        {
          Asteroid a = VisibleAsteroids[num];
          if (Grace(a) <= 0)
          {
            // % of enemy power in enemy asteroid
            float enemyThreat = 0;
            for (int e = 0; e < Eufloria.ColonyGame.NumFactions; e++)
            {
              if (e != Owner)
              {
                enemyThreat += a.BattleRating(e);
                enemyThreat += a.DefenseRating(e);
              }
            }
            // Strength is battle rating plus defense rating. With ours at 30 and enemies at 60,
            // the proportion is 0.5, which clears the default 0.3 threshold.
            float myThreat = a.BattleRating(Owner) + a.DefenseRating(Owner);

            if (enemyThreat > 0)
            {
              float proportion = myThreat / enemyThreat;

              if (proportion > mRecognisableThreatProportion)
              {
                if (maverick)
                {
                  if (a.Value(Owner) > valueOfTarget)
                  {
                    valueOfTarget = a.Value(Owner);
                    target = a;
                    targetProportion = proportion;
                    targetThreat = enemyThreat;
                  }
                }
                else
                {
                  target = a;
                  valueOfTarget = a.Value(Owner);
                  targetProportion = proportion;
                  targetThreat = enemyThreat;
                  break;
                }
              }
            }
          }
          num++;
          if (num == ownedCount)
            num = 0;

          if (!maverick && target != null)
            break;
        }

        // target found
        if (target != null && Grace(target) <= 0)
        {
          // A proportion of 1 or more means we already match the enemy, so nothing more is done.
          // Below that, a timid roll (chance mCowardice) evacuates, and otherwise reinforcements
          // are called in.
          DemoFocusOnAsteroid(target);

          //  retreat or reinforce or call in planets
          if (!(targetProportion >= 1))
          {
            // running away
            if (timid)
            {
              // kill the way out
              List<Asteroid> ourAsteroidsImmediatelyNearBad = target.GetSendableNeighbours(Owner, target);

              // Evacuation: all of our seedlings on the target go to the first sendable neighbour
              // we own.
              foreach (Asteroid n2 in ourAsteroidsImmediatelyNearBad)
              {
                if (n2.Owner == Owner)
                {
                  target.SendSeedlingsToTarget(Owner, target.GetNumSeedlings(Owner), n2);

                  DemoFocusOnAsteroids(target, n2);

                  break;
                }
              }
            }
            else
            {
              // sacrifice an asteroid to save target
              float myPower = target.BattleRating(Owner);

              // find suitable bordering asteroid
              // must send enough power to neutralise enemy + extra proportion of "friendly nearby" defense bonus
              int count = OwnedAsteroids.Count;

              // Reinforcement scan over owned asteroids out of grace. An asteroid sends only if it
              // has a neighbour where some other faction outrates it, and a network path to the
              // target exists.
              int num2 = Game.GameRandom.Next(count);

              for (int i = 0; i < count; i++)
              {
                Asteroid o = OwnedAsteroids[num2];

                if (Grace(o) < 0 && o != target)
                {
                  List<Asteroid> allNs = o.Neighbours;
                  float myPower2 = o.BattleRating(Owner);

                  foreach (Asteroid n in allNs)
                  {
                    for (int f = 0; f < Eufloria.ColonyGame.NumFactions; f++)
                    {
                      if (f != Owner && n.BattleRating(f) > myPower2)
                      {
                        // This send runs once for every neighbour and faction pair that passes the
                        // test, so one asteroid may be asked to send several times in a pass.
                        List<Asteroid> path = mGame.Network.GetPath(o, target, true, true, Owner);
                        if (path != null)
                        {
                          // mReinforcementGreed is the fraction of the asteroid's seedlings sent.
                          // At 0.5, 40 seedlings sends 20.
                          int sendNum = (int)(mReinforcementGreed * o.GetNumSeedlings(Owner));
                          o.SendSeedlingsToTarget(Owner, sendNum, target);

                          DemoFocusOnAsteroids(o, target);

                          myPower += o.BattleRating(Owner) * mReinforcementGreed;
                        }
                      }
                    }
                  }
                }
                num2++;
                if (num2 == count)
                  num2 = 0;

                // Stops once the gathered power exceeds enemy strength times mAidEnthusiasm. For
                // example, a threat of 60 at 1.3 needs more than 78. The check runs only after
                // each owned asteroid is processed.
                if (myPower > targetThreat * mAidEnthusiasm)
                  break;
              }
            }
          }
        }
      }

      // check if we can afford to manage our asteroids at the moment
      int totalThreshholdAdd = mMinTotalAddPerAsteroid * GetNumOwnedAsteroids();
      // Reserve needed before expansion, planting or assisted attacks: for example, 10 + 4 * 5 =
      // 30 seedlings for five asteroids at the defaults.
      int totalNeeded = mMinTotalSeedlings + totalThreshholdAdd;
      bool notEnoughSeedlings = false;

      if (NumSeedlings < totalNeeded)
        notEnoughSeedlings = true;

      // * expansion
      if (Owner!=0) // cant expand wildlife
      {
        // Expansion, flowers, demo shots and planting all run only for non-wildlife empires.
        mExpansionTimer -= time;

        if (mExpansionTimer < 0)
        {
          mExpansionTimer += mMinExpansionTime + (mMaxExpansionTime - mMinExpansionTime) * (float)Game.GameRandom.NextDouble();

          if (!notEnoughSeedlings)
          {
            Asteroid corpAsteroidBundled = null;
            Asteroid target = null;

            float valueOfTarget = 0;

            // Uniform in [chance - R, chance + R]. With R at 0 this is exactly
            // mExpandToValuableAsteroidChance, 0.6 by default.
            float bundleChance = mExpandToValuableAsteroidChance + (float)Game.GameRandom.NextDouble() * 2.0f * RandomiseExpandToValuableChance - RandomiseExpandToValuableChance;
            bool clever = (float)Game.GameRandom.NextDouble() < bundleChance;

            bool blind = (float)Game.GameRandom.NextDouble() < mExpandBlind;

            int ownedCount = OwnedAsteroids.Count;
            int num = Game.GameRandom.Next(ownedCount);

            for (int i = 0; i < ownedCount; i++)
            {
              Asteroid a = OwnedAsteroids[num];

              // IsVisible is checked on our own asteroid here. A "blind" roll (chance
              // mExpandBlind) skips that check.
              if (a.IsVisible(Owner) || blind)
              {
                // The source needs more than mMinExpansionForce seedlings. A clever pass takes the
                // most valuable barren sendable neighbour across all sources; otherwise the first
                // barren one found is used.
                if (a.GetNumSeedlings(Owner) > mMinExpansionForce && Grace(a) <= 0)
                {
                  List<Asteroid> asts = a.GetSendableNeighbours(Owner, a);

                  foreach (Asteroid a2 in asts)
                  {
                    if (a2.IsBarren())
                    {
                      if (clever)
                      {
                        if (a2.Value(Owner) > valueOfTarget)
                        {                         
                          corpAsteroidBundled = a;
                          valueOfTarget = a2.Value(Owner);
                          target = a2;                         
                        }
                      }
                      else
                      {
                        corpAsteroidBundled = a;
                        valueOfTarget = a2.Value(Owner);
                        target = a2;
                        break;
                      }
                    }
                  }
                }
              }
              num++;
              if (num == ownedCount)
                num = 0;

              if (!clever && target != null)
                break;
            }

            if (target != null && Grace(target) <= 0)
            {
              bool splitForce = (float)Game.GameRandom.NextDouble() < mGreedyExpansion;

              float send = 0;

              float targetThreat = 0;
              for (int f = 0; f < ColonyGame.NumFactions; f++)
              {
                if (f != Owner)
                {
                  targetThreat += target.BattleRating(f);
                  targetThreat += target.DefenseRating(f);
                }
              }

              // Marker is the source's own battle rating. It is only compared against targets
              // whose threat is over 200.
              float marker = corpAsteroidBundled.BattleRating(Owner);

              // its heavily defended
              if (targetThreat > 200)
              {
                // Against a heavily defended target (threat over 200), the whole force goes only
                // if it outrates the threat; otherwise the expansion is skipped.
                if (targetThreat < marker)
                  send = 1;
                else
                  send = 0;
              }
              else
              {
                // Against a light target, greedy or clever expansions send 50..100% of the
                // source's seedlings, and others send 0..50%.
                if (splitForce || clever)
                  send = 0.5f + (float)Game.GameRandom.NextDouble() * 0.5f;
                else
                  send = (float)Game.GameRandom.NextDouble() * 0.5f;
              }

              if (send > 0)
              {
                // Never less than one tree's cost. For example, 40 seedlings at 0.3 would give 12,
                // which is raised to TreeCost if that is higher.
                int num3 = Math.Max(Globals.Structures.TreeCost, (int)(corpAsteroidBundled.GetNumSeedlings(Owner) * send));

                // creates a new structure in the future            
                corpAsteroidBundled.SendSeedlingsToTarget(Owner, num3, target);

                DemoFocusOnAsteroids(target, corpAsteroidBundled);
              }
            }
          }
        }

        mFlowerTimer -= time;

        if (mFlowerTimer < 0)
        {
          mFlowerTimer += mMinFlowerTime + (mMaxFlowerTime - mMinFlowerTime) * (float)(Game.GameRandom.NextDouble());

          HandleFlowers();
        }

        if (DemoFocus)
        {
          if (Game.GameRandom.NextDouble() < 0.008)
          {
            // pick a few more for good measure
            int count = mOwnedAsteroids.Count;
            // Demo-only extra camera shots, about 0.8% each per tick. The first picks a random
            // seedling; the second picks a random leaf on a random structure.
            if (count > 0)
            {
              Asteroid a = mOwnedAsteroids[Game.GameRandom.Next(count)];

              if (a.Seedlings(Owner).Count > 0)
              {
                Agent target = a.Seedlings(Owner)[Game.GameRandom.Next(a.Seedlings(Owner).Count)];
                mGame.Camera.SetFocus(target, new Vector3f(0, 0, 0), 2.0f + (float)Game.GameRandom.NextDouble() * 1.0f);
              }
            }
          }
          else if (Game.GameRandom.NextDouble() < 0.008)
          {
            // pick a few more for good measure
            ResetDemoFocusTimer();

            // The loop below always inspects the same asteroid, so the shot happens only if that
            // asteroid has structures.
            if (NumTrees > 0 && mOwnedAsteroids.Count > 0)
            {
              int rand = Game.GameRandom.Next(mOwnedAsteroids.Count);
              Asteroid a = mOwnedAsteroids[rand];

              Structure target = null;

              for (int i = 0; i < mOwnedAsteroids.Count; i++)
              {
                if (a.Structures.Count > 0)
                {
                  target = a.Structures[Game.GameRandom.Next(a.Structures.Count)];
                  break;
                }
              }

              if (target != null)
              {
                TreeWalkerLeafFinder finder = new TreeWalkerLeafFinder(target.Base);
                finder.Walk();

                List<TreeLeaf> leaves = finder.Result;

                if (leaves.Count > 0)
                {
                  // The offset from the structure's position to the leaf's start frames the chosen
                  // leaf.
                  mGame.Camera.SetFocus(target, leaves[Game.GameRandom.Next(leaves.Count)].Start - target.Position, 1.0f);
                }
              }
            }
          }
        }

        // * plantings
        mPlantTimer -= time;

        // Planting: any visible asteroid that is barren and empty, or ours with a free slot,
        // qualifies if we have a tree's cost of seedlings there and it is out of grace.
        if (mPlantTimer < 0)
        {
          mPlantTimer += mMinPlantTime + (mMaxPlantTime - mMinPlantTime) * (float)Game.GameRandom.NextDouble();

          if (!notEnoughSeedlings)
          {
            int visibleCount = VisibleAsteroids.Count;

            int num = Game.GameRandom.Next(visibleCount);

            for (int i = 0; i < visibleCount; i++)
            {
              Asteroid a = VisibleAsteroids[num];

              if ((a.IsBarren() && a.Structures.Count == 0) ||
                (a.Owner == Owner && a.FreeSlots() > 0))
              {
                if (a.GetNumSeedlings(Owner) >= Globals.Structures.TreeCost &&
                Grace(a) <= 0)
                {
                  // even out between plants
                  bool bDyson = (float)Game.GameRandom.NextDouble() < 0.66f;

                  // dont have the ability....
                  if (!mGame.GetDefenseTreeButtonAvailable())
                    bDyson = true;

                  // About two thirds of plantings are dyson trees, and all of them are when
                  // defense trees are not available.
                  if (bDyson)
                  {
                    Structure dysonPlanted = a.PlantDysonTree(Owner);
                    if (dysonPlanted != null)
                    {
                      if (DemoFocus)
                      {
                        ResetDemoFocusTimer();
                        mGame.Camera.SetFocus(dysonPlanted, new Vector3f(0, 0, 0), 2.0f + (float)Game.GameRandom.NextDouble() * 1.0f);
                        // The scan stops after planting only when the demo camera takes the shot.
                        // Otherwise it goes on and may plant on further asteroids in the same
                        // pass.
                        break;
                      }
                    }
                  }
                  else
                  {
                    Structure defensePlanted = a.PlantDefenseTree(Owner);
                    if (defensePlanted != null)
                    {
                      if (DemoFocus)
                      {
                        ResetDemoFocusTimer();
                        mGame.Camera.SetFocus(defensePlanted, new Vector3f(0, 0, 0), 2.0f + (float)Game.GameRandom.NextDouble() * 1.0f);
                        break;
                      }
                    }
                  }            
                }
              }
              num++;
              if (num == visibleCount)
                num = 0;
            }
          }
        }
      }

      // * army runners
      mAttackTimer -= time;

      // Attack: the first owned asteroid out of grace that has a visible foreign sendable
      // neighbour targets the strongest such neighbour. The starting value of -1 lets a neighbour
      // with zero strength be chosen.
      if (mAttackTimer < 0)
      {
        mAttackTimer += mMinAttackTime + (mMaxAttackTime - mMinAttackTime) * (float)Game.GameRandom.NextDouble();

        // this will make the AI move an "army" one asteroid forward to invade
        int ownedCount = OwnedAsteroids.Count;

        int num = Game.GameRandom.Next(ownedCount);

        for (int i = 0; i < ownedCount; i++)
        {
          Asteroid a = OwnedAsteroids[num];

          Asteroid target = null;

          float valueOfTarget = -1;

          if (Grace(a) < 0)
          {
            List<Asteroid> asts = a.GetSendableNeighbours(a);

            foreach (Asteroid a2 in asts)
            {
              if (a2.Owner != Owner && a2.IsVisible(Owner))
              {
                // The neighbour's strength is rated for its own owner, not summed over all
                // factions as in battle analysis.
                float enemyThreat = a2.DefenseRating(a2.Owner) + a2.BattleRating(a2.Owner);

                if (enemyThreat > valueOfTarget)
                {
                  valueOfTarget = enemyThreat;
                  target = a2;
                }
              }
            }

            if (target != null)
            {
              // how valuable is this mission?
              float willingToAssistProbability = 0.2f;   // 20% of all attack missions are "assisted" attack missions

              // check if we can afford to manage our asteroids at the moment
              bool assistedAttack = (float)Game.GameRandom.NextDouble() < willingToAssistProbability;

              // Assisted attacks (20%) are not allowed while the seedling reserve is short.
              if (notEnoughSeedlings)
                assistedAttack = false;

              // The enemy's strength is counted at 0.6 in an assisted attack. For example, our 50
              // against their 70 fails normally, but succeeds assisted because 70 * 0.6 = 42.
              float ourThreat = 1;

              float theirThreat = 1;

              // destroys any doubt if we're at large numerical advantages
              if (assistedAttack)
              {
                theirThreat = 0.6f;
              }

              if (a.BattleRating(Owner) * ourThreat > valueOfTarget * theirThreat)
              {
                a.SendSeedlingsToTarget(Owner, a.GetNumSeedlings(Owner), target);

                DemoFocusOnAsteroids(a, target);
              }

              // The pass ends at the first asteroid that has a target, whether or not it attacked.
              break;
            }
          }

          num++;
          if (num == ownedCount)
            num = 0;
        }
      }

      // * structure runners
      mGatherTimer -= time;

      // Gathering: HandleArmiesNew runs first. Then the first owned asteroid out of grace that has
      // a qualifying sendable neighbour pulls seedlings in from less valuable owned asteroids.
      if (mGatherTimer < 0)
      {
        mGatherTimer += mMinGatherTime + (mMaxGatherTime - mMinGatherTime) * (float)Game.GameRandom.NextDouble();

        HandleArmiesNew(time);
        // this will make the AI collect some overflow into gatherers.
        int ownedCount = OwnedAsteroids.Count;

        int num = Game.GameRandom.Next(ownedCount);

        for (int i = 0; i < ownedCount; i++)
        {
          Asteroid a = OwnedAsteroids[num];

          Asteroid target = null;

          float valueOfTarget = -1;

          if (Grace(a) < 0)
          {
            float currentThreat = a.DefenseRating(Owner) + a.BattleRating(Owner);

            List<Asteroid> asts = a.GetSendableNeighbours(a);

            foreach (Asteroid a2 in asts)
            {
              if (a2.Owner != Owner)
              {
                float enemyThreat = a2.DefenseRating(a2.Owner) + a2.BattleRating(a2.Owner);

                // A neighbour qualifies if it is stronger than any seen so far and stronger than
                // us, or more valuable than our asteroid, or barren. The recorded value is always
                // its strength, even when it qualifies only by value or barrenness.
                if ((enemyThreat > valueOfTarget && enemyThreat > currentThreat) ||
                  a2.Value(Owner)>a.Value(Owner) || a2.IsBarren())
                {
                  valueOfTarget = enemyThreat;
                  target = a2;
                }
              }
            }

            if (target != null)
            {
              // command as many surrounding bases as we need to gather on this one
              // how powerful are we here

              float excess = valueOfTarget - a.BattleRating(Owner);

              // Each donor sends all of its seedlings. Its rating is taken off the shortfall until
              // the shortfall is 0 or less. If the shortfall starts at 0 or less, nothing is
              // pulled.
              int num3 = Game.GameRandom.Next(ownedCount);

              for (int o = 0; o < ownedCount && excess > 0; o++)
              {
                Asteroid a3 = OwnedAsteroids[num3];

                if (Grace(a3) < 0 && a3.Value(Owner) < a.Value(Owner))
                {
                  a3.SendSeedlingsToTarget(Owner, a3.GetNumSeedlings(Owner), a);

                  excess -= a3.BattleRating(Owner);
                }

                num3++;
                if (num3 == ownedCount)
                  num3 = 0;
              }

              DemoFocusOnAsteroid(a);

              // Ends AITick; gathering is the last job, so no other job is skipped.
              return;
            }
          }

          num++;
          if (num == ownedCount)
            num = 0;
        }
      }
    }

    /// <summary>
    /// The live army routine, called from gathering. It keeps 1 to 4 armies, one per four owned
    /// asteroids. It advances, relocates or withdraws one random army, and then feeds armies from
    /// non-army asteroids.
    /// </summary>
    void HandleArmiesNew(float time)
    {
      int index = 0;

      int desiredArmies = mOwnedAsteroids.Count / 4;
      desiredArmies = Math.Min(desiredArmies, 4);
      desiredArmies = Math.Max(desiredArmies, 1);

      if (desiredArmies < 1)
        return;

      // Stops here when no asteroids are owned, before any random index into the empty list.
      if (mOwnedAsteroids.Count == 0)
        return;

      if (mArmies.Count < desiredArmies)
      {
        int rand = Game.GameRandom.Next(0, mOwnedAsteroids.Count);
        index = 0;
        for (; index < mOwnedAsteroids.Count; index++)
        {
          if (!mArmies.Contains(mOwnedAsteroids[rand]))
            break;
          rand++;
          if (rand == mOwnedAsteroids.Count)
            rand = 0;
        }

        mArmies.Add(mOwnedAsteroids[rand]);
      }

      int id = Game.GameRandom.Next(0, mArmies.Count);
      Asteroid a = mArmies[id];

      if (Grace(a) < 0)
      {
        // The thresholds are lower than in HandleArmies. Army 0 moves above a draw of 50..299, and
        // army 1 above 100..529.
        if (a.GetNumSeedlings(Owner) > Game.GameRandom.Next(50 + id * 50, 300 + id * 230))
        {
          // try and move it forward somewhere
          int rand = VisibleAsteroids.Count;
          // Rotating scan over visible asteroids for one we do not own that has a network path
          // from the army. The whole army request (2000) goes there.
          int start = Game.GameRandom.Next(rand);
          for (int i = 0; i < rand; i++)
          {
            Asteroid target = VisibleAsteroids[start];

            List<Asteroid> path = mGame.Network.GetPath(a, target, true, true, Owner);
            if (target.Owner != Owner && target.IsVisible(Owner) &&
                 path != null)
            {
              mArmies.Remove(a);
              mArmies.Add(target);

              a.SendSeedlingsToTarget(Owner, 2000, target);

              DemoFocusOnAsteroids(a, target);
              break;
            }
            start++;
            if (start == rand)
              start = 0;
          }
        }
        else if (Game.GameRandom.NextDouble() < 0.20f)
        {
          // Otherwise, 20% of the time the army relocates to a random owned asteroid. That may be
          // the one it is already on.
          int count = OwnedAsteroids.Count;
          if (count > 0)
          {
            int targeta = Game.GameRandom.Next(count);
            Asteroid target = OwnedAsteroids[targeta];

            mArmies.Remove(a);
            mArmies.Add(target);

            a.SendSeedlingsToTarget(Owner, 2000, target);

            DemoFocusOnAsteroids(a, target);
          }
        }
        else if (a.GetNumSeedlings(Owner) < 100 &&
       a.Owner != Owner)
        {
          // A weak army (under 100) on someone else's asteroid pulls back to a random owned
          // asteroid.
          int count = OwnedAsteroids.Count;
          if (count > 0)
          {
            int targeta = Game.GameRandom.Next(count);
            Asteroid target = OwnedAsteroids[targeta];
            mArmies.Remove(a);
            mArmies.Add(target);

            a.SendSeedlingsToTarget(Owner, 2000, target);

            DemoFocusOnAsteroids(a, target);
          }
        }
      }

      // random feed any armies nearby
      for (int num = Game.GameRandom.Next(Math.Max(1, (mOwnedAsteroids.Count - mArmies.Count)/2), Math.Max(1, mOwnedAsteroids.Count - mArmies.Count)), i = 0; i < num; i++)
      {
        // Feeding count is drawn from half the non-army asteroid count up to the full count,
        // exclusive. For example, 10 owned and 2 armies gives Next(4, 8), which is 4..7 feeds.
        int argh = Game.GameRandom.Next(0, mArmies.Count);
        Asteroid target = mArmies[argh];

        if (Grace(target) < 0)
        {
          // find another asteroid
          int rand2 = Game.GameRandom.Next(0, mOwnedAsteroids.Count);
          index = 0;
          for (; index < mOwnedAsteroids.Count; index++)
          {
            if (mArmies.Contains(mOwnedAsteroids[rand2]))
            {
              rand2++;
              if (rand2 == mOwnedAsteroids.Count)
                rand2 = 0;
            }
            else if (mOwnedAsteroids[rand2].GetNumSeedlings(Owner) > 0)
              break;
          }

          // The donor must also be out of grace. The source and destination are swapped for the
          // camera, as in HandleArmies.
          if (mOwnedAsteroids.Count > 0 && Grace(mOwnedAsteroids[rand2]) < 0)
          {
            mOwnedAsteroids[rand2].SendSeedlingsToTarget(Owner, 1000, target);

            DemoFocusOnAsteroids(target, mOwnedAsteroids[rand2]);
          }
        }
      }
    }

    /// <summary>
    /// Effective grace for an asteroid: its own countdown if it has one, otherwise the shared one.
    /// A negative value (or zero, where callers use &lt;= 0) means the asteroid may be acted on.
    /// </summary>
    float Grace(Asteroid a)
    {
      EnemyAIGraceTimer egt;
      if (mGraceTimers.TryGetValue(a, out egt))
        return egt.Time;
      return mGraceTimer;
    }
  }
}
