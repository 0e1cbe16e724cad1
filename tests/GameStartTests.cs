using System.IO;
using Eufloria;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests that drive the one running game. They form one class (its parts stand in the
    /// files of each job) so that QuitLast can put the test that quits the game after all others.
    /// </summary>
    [Collection("RunningGame")]
    [TestCaseOrderer("Tests.QuitLast", "Tests")]
    public partial class RunningGameTests
    {
        RunningGame mGame;

        public RunningGameTests(RunningGame game)
        {
            mGame = game;
        }

        [Fact]
        public void StartsToTheMainMenu()
        {
            // The fixture started the game as Main does: its loading ended on the main menu.
            Assert.NotNull(Game.Font);
            Assert.False(Game.Instance.FrontEnd.MainMenu.Hidden);
            mGame.Ticks(5);
        }

        [Fact]
        public void QuitSavesTheSettings()
        {
            mGame.Quit();
            Assert.True(File.Exists(Path.Combine(mGame.Folder, "Resources/user.settings")));
            Assert.True(File.Exists(Path.Combine(mGame.Folder, "Resources/stats.bin")));
        }
    }
}
