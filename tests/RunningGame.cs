using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Eufloria;
using SdlDotNet.Core;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("Tests.QuitLast", "Tests")]

namespace Tests
{
    /// <summary>
    /// The real game, started once for the tests of the "RunningGame" collection as Main starts it
    /// (the constructor, then Go's loading and event loop), in a copy of 001_Eufloria/Resources so
    /// that it writes nothing in the tree. Go blocks in the event loop, so the game runs on a thread
    /// of its own, and tests hand it steps that run on that thread before the game's own tick.
    /// </summary>
    public class RunningGame : IDisposable
    {
        Thread mThread;
        Func<bool> mStep;
        Exception mError;
        readonly AutoResetEvent mStepDone = new AutoResetEvent(false);
        readonly ManualResetEvent mStopped = new ManualResetEvent(false);
        string mOldFolder;

        /// <summary>The folder the game runs in; its Resources/ is a copy of the game's.</summary>
        public string Folder { get; private set; }

        public RunningGame()
        {
            mOldFolder = Directory.GetCurrentDirectory();
            Folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_Eufloria/Resources"), Path.Combine(Folder, "Resources"));
            Directory.SetCurrentDirectory(Folder);
            // The main menu's update check downloads the version file: no test may reach the
            // network, so its requests go to a closed local port and fail, as offline.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9");

            mThread = new Thread(() =>
            {
                try
                {
                    Game.mInstance = new Game();
                    Events.Tick += OnTick;
                    typeof(Game).GetMethod("Go", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game.Instance, null);
                }
                catch (Exception e)
                {
                    mError = e is TargetInvocationException ? e.InnerException : e;
                }
                finally
                {
                    Events.Tick -= OnTick;
                    mStopped.Set();
                }
            });
            mThread.Start();

            // Loading ends with the front end entered: the main menu is showing.
            Until(() => Game.Instance.FrontEnd != null && !Game.Instance.FrontEnd.MainMenu.Hidden);
        }

        /// <summary>
        /// Runs step on the game's thread before each tick until it answers true.
        /// </summary>
        public void Until(Func<bool> step, int seconds = 60)
        {
            mStep = step;
            int which = WaitHandle.WaitAny(new WaitHandle[] { mStepDone, mStopped }, seconds * 1000);
            mStep = null;
            if (mError != null)
            {
                Exception e = mError;
                mError = null;
                throw new Exception("The game failed: " + e.Message, e);
            }
            Assert.True(which == 0, which == 1 ? "the game stopped" : "timed out");
        }

        /// <summary>
        /// Runs action once on the game's thread, before the next tick.
        /// </summary>
        public void Do(Action action)
        {
            Until(() => { action(); return true; });
        }

        /// <summary>
        /// Lets the game run the given number of ticks.
        /// </summary>
        public void Ticks(int count)
        {
            Until(() => --count < 0);
        }

        /// <summary>
        /// Quits as the game's own Quit does, and waits for Go to return (it saves the settings).
        /// </summary>
        public void Quit()
        {
            if (!mStopped.WaitOne(0))
            {
                mStep = () => { Game.Instance.Quit(); return true; };
                Assert.True(mStopped.WaitOne(60000), "the game did not stop");
                mStep = null;
            }
        }

        public void Dispose()
        {
            Quit();
            Directory.SetCurrentDirectory(mOldFolder);
            // The tests that run after this collection build their own games.
            typeof(Game).GetField("mUI", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Game.mInstance = null;
        }

        void OnTick(object sender, TickEventArgs args)
        {
            Func<bool> step = mStep;
            if (step == null)
            {
                return;
            }
            try
            {
                if (step())
                {
                    mStep = null;
                    mStepDone.Set();
                }
            }
            catch (Exception e)
            {
                mError = e;
                mStep = null;
                mStepDone.Set();
            }
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                // What the game writes as it runs is not part of its resources.
                string name = Path.GetFileName(file);
                if (name == "user.settings" || name == "stats.bin" || name == "achievements.bin")
                {
                    continue;
                }
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }

    /// <summary>
    /// The game can be started only once a run, and SDL cannot open its window again after the
    /// game has shut it down: so the running game's collection runs after all others, and in it
    /// a test whose name starts with "Quit" runs last.
    /// </summary>
    public class QuitLast : ITestCaseOrderer, ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains("RunningGame") ? 1 : 0);
        }


        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name.StartsWith("Quit") ? 1 : 0);
        }
    }

    [CollectionDefinition("RunningGame")]
    public class RunningGameCollection : ICollectionFixture<RunningGame>
    {
    }
}
