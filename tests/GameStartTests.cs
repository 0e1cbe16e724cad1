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
            string settings = Path.Combine(mGame.Folder, "Resources/user.settings");
            string stats = Path.Combine(mGame.Folder, "Resources/stats.bin");
            File.Delete(settings);
            File.Delete(stats);

            // Cancel returns to the main menu; OK ends the program.
            PlayerClicks(Game.GetString("Quit"));
            PlayerClicks(Game.GetString("Cancel"));
            mGame.Do(() => Assert.False(Game.Instance.FrontEnd.MainMenu.Hidden));
            PlayerClicks(Game.GetString("Quit"));
            PlayerClicks(Game.GetString("OK"));
            // Only waits: the game is already stopping.
            mGame.Quit();
            Assert.True(File.Exists(settings));
            Assert.True(File.Exists(stats));
        }
    }
}
