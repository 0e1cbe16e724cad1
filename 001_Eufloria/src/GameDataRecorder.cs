using System;
using System.IO;
using System.Text;

namespace Eufloria
{
    /// <summary>
    /// Keeps the statistics of the player's games: per-level bests, lifetime counts and the
    /// largest single events. The game records into it as it is played, and it is saved to and
    /// loaded from a binary file; the achievements and the level blurbs read it through Records.
    /// </summary>
    class GameDataRecorder
    {
        /// <summary>
        /// Campaign levels 1 to 25 are kept at indices 0 to 24 of every per-level array.
        /// </summary>
        public const int NumLevels = 25;

        /// <summary>
        /// The recorded values. Per-level arrays hold the best result of any win of that level:
        /// the shortest time, the fewest friendly trees lost, the fewest enemy defense trees
        /// destroyed and the most hidden seedlings found. A level never won holds 0 everywhere.
        /// </summary>
        public class GameRecords
        {
            public double[] mLevelTimeRecords = new double[NumLevels];
            public double[] mDMMLevelTimeRecords = new double[NumLevels];
            public int[] mFriendlyTreesDiedRecords = new int[NumLevels];
            public int[] mEnemyDefenseTreesDestroyedRecords = new int[NumLevels];
            public int[] mHiddenSeedlingsFoundRecords = new int[NumLevels];
            public int[] mLevelCompletedCounts = new int[NumLevels];
            public int[] mDMMLevelCompletedCounts = new int[NumLevels];

            public bool mGameCompleted;
            public bool mDMMCompleted;

            public int mAsteroidsDiscoveredBySS;
            public int mAsteroidsDiscoveredBySeedlings;
            public int mMaxSeedlingsOnOneAsteroid;
            public int mMaxSuperSeedlingTravelDistance;
            public int mEnemiesKilledInOneMineBlast;

            public long mMaxBattleDeathsAttack;
            public long mMaxBattleDeathsDefense;
            public float mMaxBattleTimeEnemyAsteroid;
            public float mMaxBattleTimePlayerAsteroid;

            public int mSeedlingsSpawned;
            public int mPlayerSeedlingsDied;
            public int mEnemySeedlingsDied;
            public int mDysonTreesPlanted;
            public int mDefenseTreesPlanted;
            public int mTreesGrownToFull;
            public int mPlayerTreesDestroyed;
            public int mEnemyTreesDestroyed;
            public int mEnemyDefenseTreesDestroyed;
            public int mFlowersGrown;
            public int mMinesGrown;
        }

        private GameRecords mRecords = new GameRecords();

        /// <summary>
        /// Counts for the level being played. ClearLevelSpecificData zeroes them when a level
        /// starts, and RecordLevelCompleted stores them against the level that was won.
        /// </summary>
        private int mLevelFriendlyTreesDied;
        private int mLevelEnemyDefenseTreesDestroyed;
        private int mLevelHiddenSeedlingsFound;

        public GameRecords Records
        {
            get { return mRecords; }
        }

        public void ClearLevelSpecificData()
        {
            mLevelFriendlyTreesDied = 0;
            mLevelEnemyDefenseTreesDestroyed = 0;
            mLevelHiddenSeedlingsFound = 0;
        }

        /// <summary>
        /// Stores the current level's counts as that level's records. The first win of a level
        /// sets them outright; later wins keep whichever result is better. Only campaign wins
        /// carry these counts; a dark matter win is only counted.
        /// </summary>
        /// <param name="level">Level index from 0</param>
        /// <param name="dmm">True for the dark matter mode</param>
        public void RecordLevelCompleted(int level, bool dmm)
        {
            if (dmm)
            {
                mRecords.mDMMLevelCompletedCounts[level]++;
                return;
            }

            if (mRecords.mLevelCompletedCounts[level] == 0)
            {
                mRecords.mFriendlyTreesDiedRecords[level] = mLevelFriendlyTreesDied;
                mRecords.mEnemyDefenseTreesDestroyedRecords[level] = mLevelEnemyDefenseTreesDestroyed;
                mRecords.mHiddenSeedlingsFoundRecords[level] = mLevelHiddenSeedlingsFound;
            }
            else
            {
                mRecords.mFriendlyTreesDiedRecords[level] = Math.Min(mRecords.mFriendlyTreesDiedRecords[level], mLevelFriendlyTreesDied);
                mRecords.mEnemyDefenseTreesDestroyedRecords[level] = Math.Min(mRecords.mEnemyDefenseTreesDestroyedRecords[level], mLevelEnemyDefenseTreesDestroyed);
                mRecords.mHiddenSeedlingsFoundRecords[level] = Math.Max(mRecords.mHiddenSeedlingsFoundRecords[level], mLevelHiddenSeedlingsFound);
            }
            mRecords.mLevelCompletedCounts[level]++;
        }

        /// <summary>
        /// Keeps the shortest winning time of the level; 0 means no time yet.
        /// </summary>
        public void RecordLevelTime(int level, bool dmm, double time)
        {
            double[] times = dmm ? mRecords.mDMMLevelTimeRecords : mRecords.mLevelTimeRecords;
            if (times[level] == 0 || time < times[level])
            {
                times[level] = time;
            }
        }

        public void RecordGameCompleted()
        {
            mRecords.mGameCompleted = true;
        }

        public void RecordDMMCompleted()
        {
            mRecords.mDMMCompleted = true;
        }

        /// <summary>
        /// Counts an asteroid first revealed to the player, by a super seedling (flower or mine)
        /// or by an ordinary seedling.
        /// </summary>
        public void RecordAsteroidDiscovered(bool bySuperSeedling)
        {
            if (bySuperSeedling)
            {
                mRecords.mAsteroidsDiscoveredBySS++;
            }
            else
            {
                mRecords.mAsteroidsDiscoveredBySeedlings++;
            }
        }

        public void RecordMaxSeedlingsOnAsteroid(int num)
        {
            mRecords.mMaxSeedlingsOnOneAsteroid = Math.Max(mRecords.mMaxSeedlingsOnOneAsteroid, num);
        }

        public void RecordSuperSeedlingTravelDistance(float distance)
        {
            mRecords.mMaxSuperSeedlingTravelDistance = Math.Max(mRecords.mMaxSuperSeedlingTravelDistance, (int)distance);
        }

        public void RecordEnemiesKilledInMineBlast(int num)
        {
            mRecords.mEnemiesKilledInOneMineBlast = Math.Max(mRecords.mEnemiesKilledInOneMineBlast, num);
        }

        /// <summary>
        /// Seedlings found on an asteroid when the player first sees it; they count towards the
        /// current level.
        /// </summary>
        public void RecordHiddenSeedlingsFound(int num)
        {
            mLevelHiddenSeedlingsFound += num;
        }

        /// <summary>
        /// Deaths so far in a battle on an asteroid the player does not own; the largest is kept.
        /// </summary>
        public void RecordBattleDeathAttack(long deaths)
        {
            mRecords.mMaxBattleDeathsAttack = Math.Max(mRecords.mMaxBattleDeathsAttack, deaths);
        }

        /// <summary>
        /// Deaths so far in a battle on the player's own asteroid; the largest is kept.
        /// </summary>
        public void RecordBattleDeathDefense(long deaths)
        {
            mRecords.mMaxBattleDeathsDefense = Math.Max(mRecords.mMaxBattleDeathsDefense, deaths);
        }

        public void RecordBattleTimeEnemyAsteroid(float time)
        {
            mRecords.mMaxBattleTimeEnemyAsteroid = Math.Max(mRecords.mMaxBattleTimeEnemyAsteroid, time);
        }

        public void RecordBattleTimePlayerAsteroid(float time)
        {
            mRecords.mMaxBattleTimePlayerAsteroid = Math.Max(mRecords.mMaxBattleTimePlayerAsteroid, time);
        }

        public void RecordSeedlingSpawned()
        {
            mRecords.mSeedlingsSpawned++;
        }

        public void RecordPlayerSeedlingDied()
        {
            mRecords.mPlayerSeedlingsDied++;
        }

        public void RecordEnemySeedlingDied()
        {
            mRecords.mEnemySeedlingsDied++;
        }

        public void RecordDysonTreePlanted()
        {
            mRecords.mDysonTreesPlanted++;
        }

        public void RecordDefenseTreePlanted()
        {
            mRecords.mDefenseTreesPlanted++;
        }

        public void RecordTreeGrownToFull()
        {
            mRecords.mTreesGrownToFull++;
        }

        public void RecordPlayerTreeDestroyed()
        {
            mRecords.mPlayerTreesDestroyed++;
            mLevelFriendlyTreesDied++;
        }

        public void RecordEnemyTreeDestroyed()
        {
            mRecords.mEnemyTreesDestroyed++;
        }

        /// <summary>
        /// An enemy defense tree destroyed.
        /// </summary>
        public void RecordDefenseTreeDestroyed()
        {
            mRecords.mEnemyDefenseTreesDestroyed++;
            mLevelEnemyDefenseTreesDestroyed++;
        }

        public void RecordFlowerGrown()
        {
            mRecords.mFlowersGrown++;
        }

        public void RecordMineGrown()
        {
            mRecords.mMinesGrown++;
        }

        /// <summary>
        /// Writes the records in a fixed order: each per-level array as NumLevels values, then the
        /// single values.
        /// </summary>
        public void Save(string filename)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                GameRecords r = mRecords;
                for (int i = 0; i < NumLevels; ++i)
                {
                    writer.Write(r.mLevelTimeRecords[i]);
                    writer.Write(r.mDMMLevelTimeRecords[i]);
                    writer.Write(r.mFriendlyTreesDiedRecords[i]);
                    writer.Write(r.mEnemyDefenseTreesDestroyedRecords[i]);
                    writer.Write(r.mHiddenSeedlingsFoundRecords[i]);
                    writer.Write(r.mLevelCompletedCounts[i]);
                    writer.Write(r.mDMMLevelCompletedCounts[i]);
                }
                writer.Write(r.mGameCompleted);
                writer.Write(r.mDMMCompleted);
                writer.Write(r.mAsteroidsDiscoveredBySS);
                writer.Write(r.mAsteroidsDiscoveredBySeedlings);
                writer.Write(r.mMaxSeedlingsOnOneAsteroid);
                writer.Write(r.mMaxSuperSeedlingTravelDistance);
                writer.Write(r.mEnemiesKilledInOneMineBlast);
                writer.Write(r.mMaxBattleDeathsAttack);
                writer.Write(r.mMaxBattleDeathsDefense);
                writer.Write(r.mMaxBattleTimeEnemyAsteroid);
                writer.Write(r.mMaxBattleTimePlayerAsteroid);
                writer.Write(r.mSeedlingsSpawned);
                writer.Write(r.mPlayerSeedlingsDied);
                writer.Write(r.mEnemySeedlingsDied);
                writer.Write(r.mDysonTreesPlanted);
                writer.Write(r.mDefenseTreesPlanted);
                writer.Write(r.mTreesGrownToFull);
                writer.Write(r.mPlayerTreesDestroyed);
                writer.Write(r.mEnemyTreesDestroyed);
                writer.Write(r.mEnemyDefenseTreesDestroyed);
                writer.Write(r.mFlowersGrown);
                writer.Write(r.mMinesGrown);
            }
        }

        /// <summary>
        /// Reads records written by Save. With no file, the records start fresh.
        /// </summary>
        public void Load(string filename)
        {
            GameRecords r = new GameRecords();
            if (File.Exists(filename))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
                {
                    for (int i = 0; i < NumLevels; ++i)
                    {
                        r.mLevelTimeRecords[i] = reader.ReadDouble();
                        r.mDMMLevelTimeRecords[i] = reader.ReadDouble();
                        r.mFriendlyTreesDiedRecords[i] = reader.ReadInt32();
                        r.mEnemyDefenseTreesDestroyedRecords[i] = reader.ReadInt32();
                        r.mHiddenSeedlingsFoundRecords[i] = reader.ReadInt32();
                        r.mLevelCompletedCounts[i] = reader.ReadInt32();
                        r.mDMMLevelCompletedCounts[i] = reader.ReadInt32();
                    }
                    r.mGameCompleted = reader.ReadBoolean();
                    r.mDMMCompleted = reader.ReadBoolean();
                    r.mAsteroidsDiscoveredBySS = reader.ReadInt32();
                    r.mAsteroidsDiscoveredBySeedlings = reader.ReadInt32();
                    r.mMaxSeedlingsOnOneAsteroid = reader.ReadInt32();
                    r.mMaxSuperSeedlingTravelDistance = reader.ReadInt32();
                    r.mEnemiesKilledInOneMineBlast = reader.ReadInt32();
                    r.mMaxBattleDeathsAttack = reader.ReadInt64();
                    r.mMaxBattleDeathsDefense = reader.ReadInt64();
                    r.mMaxBattleTimeEnemyAsteroid = reader.ReadSingle();
                    r.mMaxBattleTimePlayerAsteroid = reader.ReadSingle();
                    r.mSeedlingsSpawned = reader.ReadInt32();
                    r.mPlayerSeedlingsDied = reader.ReadInt32();
                    r.mEnemySeedlingsDied = reader.ReadInt32();
                    r.mDysonTreesPlanted = reader.ReadInt32();
                    r.mDefenseTreesPlanted = reader.ReadInt32();
                    r.mTreesGrownToFull = reader.ReadInt32();
                    r.mPlayerTreesDestroyed = reader.ReadInt32();
                    r.mEnemyTreesDestroyed = reader.ReadInt32();
                    r.mEnemyDefenseTreesDestroyed = reader.ReadInt32();
                    r.mFlowersGrown = reader.ReadInt32();
                    r.mMinesGrown = reader.ReadInt32();
                }
            }
            mRecords = r;
        }

        /// <summary>
        /// One line per statistic, and one per level won, as the data window shows them.
        /// </summary>
        public override string ToString()
        {
            GameRecords r = mRecords;
            StringBuilder sb = new StringBuilder();
            sb.Append("Game completed: " + r.mGameCompleted + "\n");
            sb.Append("Dark matter completed: " + r.mDMMCompleted + "\n");
            sb.Append("Seedlings spawned: " + r.mSeedlingsSpawned + "\n");
            sb.Append("Seedlings lost: " + r.mPlayerSeedlingsDied + "\n");
            sb.Append("Enemy seedlings killed: " + r.mEnemySeedlingsDied + "\n");
            sb.Append("Dyson trees planted: " + r.mDysonTreesPlanted + "\n");
            sb.Append("Defense trees planted: " + r.mDefenseTreesPlanted + "\n");
            sb.Append("Trees grown to full: " + r.mTreesGrownToFull + "\n");
            sb.Append("Trees lost: " + r.mPlayerTreesDestroyed + "\n");
            sb.Append("Enemy trees destroyed: " + r.mEnemyTreesDestroyed + "\n");
            sb.Append("Enemy defense trees destroyed: " + r.mEnemyDefenseTreesDestroyed + "\n");
            sb.Append("Flowers grown: " + r.mFlowersGrown + "\n");
            sb.Append("Mines grown: " + r.mMinesGrown + "\n");
            sb.Append("Asteroids found by seedlings: " + r.mAsteroidsDiscoveredBySeedlings + "\n");
            sb.Append("Asteroids found by flowers and mines: " + r.mAsteroidsDiscoveredBySS + "\n");
            sb.Append("Most seedlings on one asteroid: " + r.mMaxSeedlingsOnOneAsteroid + "\n");
            sb.Append("Longest flower or mine journey: " + r.mMaxSuperSeedlingTravelDistance + "\n");
            sb.Append("Most enemies killed by one mine blast: " + r.mEnemiesKilledInOneMineBlast + "\n");
            sb.Append("Longest battle on own asteroid: " + r.mMaxBattleTimePlayerAsteroid.ToString("0.0") + " s, most deaths " + r.mMaxBattleDeathsDefense + "\n");
            sb.Append("Longest battle on other asteroid: " + r.mMaxBattleTimeEnemyAsteroid.ToString("0.0") + " s, most deaths " + r.mMaxBattleDeathsAttack + "\n");
            sb.Append("This level: trees lost " + mLevelFriendlyTreesDied + ", enemy defense trees destroyed " + mLevelEnemyDefenseTreesDestroyed + ", hidden seedlings found " + mLevelHiddenSeedlingsFound + "\n");
            for (int i = 0; i < NumLevels; ++i)
            {
                if (r.mLevelCompletedCounts[i] == 0 && r.mDMMLevelCompletedCounts[i] == 0)
                {
                    continue;
                }
                sb.Append("Level " + (i + 1) + ": won " + r.mLevelCompletedCounts[i]
                    + ", best time " + r.mLevelTimeRecords[i].ToString("0.0")
                    + ", dark matter won " + r.mDMMLevelCompletedCounts[i]
                    + ", best time " + r.mDMMLevelTimeRecords[i].ToString("0.0")
                    + ", trees lost " + r.mFriendlyTreesDiedRecords[i]
                    + ", enemy defense trees destroyed " + r.mEnemyDefenseTreesDestroyedRecords[i]
                    + ", hidden seedlings found " + r.mHiddenSeedlingsFoundRecords[i] + "\n");
            }
            return sb.ToString();
        }
    }
}
