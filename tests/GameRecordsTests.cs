/*
 * Builds a windowless game and checks the stats recorder and the achievement rules that read it.
 * GameWorld.Start seeds both random sources, registers the global settings and installs a
 * constructor-less Game as the shared instance, so it must run before anything reads Game.Instance
 * or Globals. Blank and Set make other objects the same way and fill their private fields through
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Eufloria;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game with no window: the settings registered and a Game whose constructor never ran,
    /// so the classes that read Game.Instance, Globals or Game.Vada work.
    /// </summary>
    static class GameWorld
    {
        public static Game Start()
        {
            // Seed 1 for both sources makes every run draw the same numbers.
            Game.GameRandom = new Random(1);
            Game.LevelRandom = new Random(1);
            Globals.Register();
            Game game = (Game)FormatterServices.GetUninitializedObject(typeof(Game));
            Game.mInstance = game;
            game.ClearStats();
            return game;
        }

        public static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        /// <summary>
        /// Walks from the runtime type up through each base type, because GetField with these flags
        /// does not return private fields inherited from a base. The nearest declaration wins. A
        /// name found nowhere throws MissingFieldException, so a renamed field fails the test at
        /// once.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(field);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one at a time, which these need because they share the
    /// static game instance, Globals and random sources.
    /// </summary>
    [Collection("Game")]
    public class GameRecordsTests
    {
        [Fact]
        public void RecordsSurviveSaveAndLoad()
        {
            string file = Path.GetTempFileName();
            GameDataRecorder recorder = new GameDataRecorder();
            recorder.RecordPlayerTreeDestroyed();
            recorder.RecordLevelCompleted(4, false);
            recorder.RecordLevelTime(4, false, 321.5);
            recorder.RecordLevelTime(2, true, 99.0);
            recorder.RecordGameCompleted();
            recorder.RecordAsteroidDiscovered(true);
            // Five billion is beyond int range, so this checks the value is stored and reloaded as
            // a long.
            recorder.RecordBattleDeathAttack(5000000000L);
            recorder.Save(file);

            GameDataRecorder loaded = new GameDataRecorder();
            loaded.Load(file);
            File.Delete(file);

            // The one tree lost before level 4 was completed is expected in slot 4, so completing
            // a level files the level-specific counters under its index.
            Assert.Equal(1, loaded.Records.mFriendlyTreesDiedRecords[4]);
            Assert.Equal(321.5, loaded.Records.mLevelTimeRecords[4]);
            // Passing true sends the time to the separate DMM table.
            Assert.Equal(99.0, loaded.Records.mDMMLevelTimeRecords[2]);
            Assert.True(loaded.Records.mGameCompleted);
            Assert.Equal(1, loaded.Records.mAsteroidsDiscoveredBySS);
            Assert.Equal(5000000000L, loaded.Records.mMaxBattleDeathsAttack);
        }

        [Fact]
        public void MissingFileStartsFresh()
        {
            GameDataRecorder recorder = new GameDataRecorder();
            recorder.RecordGameCompleted();
            // Loading a file that does not exist is expected to discard the completed flag set
            // above and leave fresh tables of NumLevels entries.
            recorder.Load(Path.Combine(Path.GetTempPath(), "no-such-stats.bin"));

            Assert.False(recorder.Records.mGameCompleted);
            Assert.Equal(GameDataRecorder.NumLevels, recorder.Records.mLevelTimeRecords.Length);
        }

        [Fact]
        public void EachLevelKeepsItsBestWin()
        {
            GameDataRecorder recorder = new GameDataRecorder();
            // Runs with lost 2, then lost 0. These give 2 trees, 8 seedlings and 102 seconds, then
            // 0 trees, 10 seedlings and 100 seconds. A third run below adds 1 tree and 500
            // seconds. The expected 0, 10 and 100 show that the fewest losses, the most seedlings
            // and the shortest time are each kept.
            for (int lost = 2; lost >= 0; lost -= 2)
            {
                recorder.ClearLevelSpecificData();
                for (int i = 0; i < lost; i++) recorder.RecordPlayerTreeDestroyed();
                recorder.RecordHiddenSeedlingsFound(10 - lost);
                recorder.RecordLevelCompleted(7, false);
                recorder.RecordLevelTime(7, false, 100 + lost);
            }
            recorder.ClearLevelSpecificData();
            recorder.RecordPlayerTreeDestroyed();
            recorder.RecordLevelCompleted(7, false);
            recorder.RecordLevelTime(7, false, 500);

            Assert.Equal(0, recorder.Records.mFriendlyTreesDiedRecords[7]);
            Assert.Equal(10, recorder.Records.mHiddenSeedlingsFoundRecords[7]);
            Assert.Equal(100.0, recorder.Records.mLevelTimeRecords[7]);
        }

        [Fact]
        public void AchievementsFollowTheRecords()
        {
            Game game = GameWorld.Start();
            Achievements achievements = GameWorld.Blank<Achievements>();
            Type data = typeof(Achievements).GetNestedType("Data", BindingFlags.NonPublic);
            // Data is a private nested type, so it is built through its non-public constructor and
            // stored in mData by hand, as the Achievements constructor never ran.
            GameWorld.Set(achievements, "mData", Activator.CreateInstance(data, true));
            MethodInfo check = typeof(Achievements).GetMethod("CheckAchievement", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<Achievements.Awards, bool> earned = award => (bool)check.Invoke(achievements, new object[] { (int)award });

            game.DataRecorder.ClearLevelSpecificData();
            game.DataRecorder.RecordLevelCompleted(23, false);
            Assert.False(earned(Achievements.Awards.Safety));
            // The record alone does not earn Safety; bit 23 of the completion mask, matching level
            // 23, must also be set.
            Globals.P.LevelCompleteMask = 1 << 23;
            Assert.True(earned(Achievements.Awards.Safety));

            game.DataRecorder.RecordEnemiesKilledInMineBlast(9);
            // A blast record of 9 is expected to fall short of Banzai and one of 10 to reach it.
            Assert.False(earned(Achievements.Awards.Banzai));
            game.DataRecorder.RecordEnemiesKilledInMineBlast(10);
            Assert.True(earned(Achievements.Awards.Banzai));
        }
    }
}
