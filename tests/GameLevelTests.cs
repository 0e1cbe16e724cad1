using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Eufloria;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Input as a player gives it, below the game: keys are set in SDL's own key table, which the
    /// game's keyboard recorder copies every tick, and mouse events are put on the queue of SDL's
    /// X display connection, which SDL handles at its next event poll as if the X server had sent
    /// them. Run on the game's thread (in a step).
    /// </summary>
    static class LevelTestInput
    {
        const int MotionNotify = 6, ButtonPress = 4, ButtonRelease = 5;

        [DllImport("libSDL-1.2.so.0")]
        static extern IntPtr SDL_GetKeyState(out int count);

        [DllImport("libSDL-1.2.so.0")]
        static extern int SDL_GetWMInfo(byte[] info);

        [DllImport("libX11.so.6")]
        static extern int XPutBackEvent(IntPtr display, byte[] xevent);

        public static void Key(Key key, bool down)
        {
            int count;
            Marshal.WriteByte(SDL_GetKeyState(out count), (int)key, (byte)(down ? 1 : 0));
        }

        public static void Move(int x, int y) { Put(MotionNotify, x, y, 0); }

        /// <summary>Button 1 left, 2 middle, 3 right, 4 wheel up, 5 wheel down.</summary>
        public static void Press(int x, int y, int button) { Put(ButtonPress, x, y, button); }

        public static void Release(int x, int y, int button) { Put(ButtonRelease, x, y, button); }

        static void Put(int type, int x, int y, int button)
        {
            // SDL_SysWMinfo: the SDL version asked for, the subsystem, then the X display and
            // window. An XEvent is 24 longs; the button and motion events share this layout.
            byte[] info = new byte[64];
            info[0] = 1;
            info[1] = 2;
            info[2] = 15;
            Assert.Equal(1, SDL_GetWMInfo(info));
            byte[] xevent = new byte[192];
            BitConverter.GetBytes(type).CopyTo(xevent, 0);
            Array.Copy(info, 8, xevent, 24, 16);
            BitConverter.GetBytes(x).CopyTo(xevent, 64);
            BitConverter.GetBytes(y).CopyTo(xevent, 68);
            BitConverter.GetBytes(button).CopyTo(xevent, 84);
            BitConverter.GetBytes(1).CopyTo(xevent, 88);
            XPutBackEvent((IntPtr)BitConverter.ToInt64(info, 8), xevent);
        }
    }

    /// <summary>
    /// Plays levels in the running game as a player does: started as the menus start them
    /// (FadeToLevel each tick until the level is built), played with the mouse, the keys and the
    /// windows' buttons, and left through the pause menu's resign or the game's own end of level,
    /// back at the main menu.
    /// </summary>
    class LevelDriver
    {
        RunningGame mGame;

        public LevelDriver(RunningGame game)
        {
            mGame = game;
            // A test that failed halfway may have left its level running.
            if (Colony != null)
            {
                mGame.Do(() => Colony.PauseMenu.Pause());
                mGame.Do(() => Colony.Quit(false));
                BackToMainMenu();
            }
        }

        public static ColonyGame Colony { get { return Game.Instance.ColonyGame; } }

        /// <summary>
        /// Seconds to wait for what takes many game seconds, on a slow or busy machine.
        /// </summary>
        public const int Long = 300;

        /// <summary>
        /// Reads the game on its own thread, between two ticks.
        /// </summary>
        public T On<T>(Func<T> read)
        {
            T value = default(T);
            mGame.Do(() => value = read());
            return value;
        }

        public static object Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return f.GetValue(target);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Game seconds per tick, as the + and - keys set them with the debug menus on.
        /// </summary>
        public static void TimeSkip(ColonyGame game, int skip)
        {
            typeof(ColonyGame).GetField("mTimeSkip", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, skip);
        }

        public ColonyGame Start(Game.LevelType type, int index, string name, int timeSkip)
        {
            mGame.Until(() =>
            {
                // The same layout every run.
                Game.LevelRandom = new Random(index);
                Game.GameRandom = new Random(index);
                Game.Instance.FadeToLevel(type, index, name, type != Game.LevelType.Custom);
                return Colony != null;
            });
            TimeSkip(Colony, timeSkip);
            return Colony;
        }

        /// <summary>
        /// Writes a map into the running game's Resources/Maps, as a player makes one, and gives
        /// the name the custom level menu starts it by.
        /// </summary>
        public string WriteMap(string name, string level, string script)
        {
            string path = Path.Combine(mGame.Folder, "Resources/Maps", name);
            if (level != null)
            {
                File.WriteAllText(path + ".level", level);
            }
            File.WriteAllText(path + ".lua", script);
            return "Resources/Maps/" + name;
        }

        /// <summary>
        /// The open dialogs: level messages, the end of a level, confirmations.
        /// </summary>
        public static List<Dialog> Dialogs()
        {
            return ((List<Window>)Field(Game.UI, "mWindows")).OfType<Dialog>().Where(d => !d.Hidden && d.Result == Dialog.DialogResult.NotFinished).ToList();
        }

        public static bool Shows(string key)
        {
            return Dialogs().Any(d => (string)Field(d, "mSingleMessage") == Game.GetString(key));
        }

        /// <summary>
        /// Answers every open dialog with its OK button's message.
        /// </summary>
        public static bool AnswerDialogs()
        {
            List<Dialog> dialogs = Dialogs();
            foreach (Dialog d in dialogs)
            {
                d.ReceiveMessage(null, new DialogResultOK());
            }
            return dialogs.Count > 0;
        }

        /// <summary>
        /// Waits for the level to end and the game to go back to the menus, answering the end of
        /// level dialogs, then goes to the main menu as its button does.
        /// </summary>
        public void BackToMainMenu()
        {
            mGame.Until(() => { AnswerDialogs(); return Colony == null; });
            mGame.Do(() => Game.Instance.FrontEnd.ReceiveMessage(null, new FrontEndEvent(FrontEnd.State.MainMenu)));
            mGame.Until(() => !Game.Instance.FrontEnd.MainMenu.Hidden);
        }

        /// <summary>
        /// Resigns through the pause menu: Esc, its Quit button and OK on the confirmation.
        /// </summary>
        public void Resign()
        {
            HoldKey(Key.Escape, 1);
            mGame.Until(() => !Colony.PauseMenu.Hidden);
            mGame.Do(() => Colony.PauseMenu.ReceiveMessage(null, new PauseMenuQuit()));
            mGame.Until(() => AnswerDialogs());
            BackToMainMenu();
        }

        public void HoldKey(Key key, int ticks)
        {
            mGame.Do(() => LevelTestInput.Key(key, true));
            mGame.Ticks(ticks);
            mGame.Do(() => LevelTestInput.Key(key, false));
        }

        public void Click(Vector2f at, int button)
        {
            mGame.Do(() => LevelTestInput.Move((int)at.X, (int)at.Y));
            mGame.Do(() => LevelTestInput.Press((int)at.X, (int)at.Y, button));
            mGame.Do(() => LevelTestInput.Release((int)at.X, (int)at.Y, button));
            mGame.Ticks(1);
        }

        /// <summary>
        /// Clicks a button once its window has stopped moving it.
        /// </summary>
        public void Click(Widget widget)
        {
            System.Drawing.Rectangle last = System.Drawing.Rectangle.Empty;
            mGame.Until(() =>
            {
                System.Drawing.Rectangle now = widget.WorldRect;
                bool still = !widget.Hidden && now == last;
                last = now;
                return still;
            });
            Click(new Vector2f(last.X + last.Width / 2, last.Y + last.Height / 2), 1);
        }

        /// <summary>
        /// Presses, moves over in steps, waits there for hold ticks and lets go.
        /// </summary>
        public void Drag(Vector2f from, Vector2f to, int button, int hold)
        {
            mGame.Do(() => LevelTestInput.Move((int)from.X, (int)from.Y));
            mGame.Do(() => LevelTestInput.Press((int)from.X, (int)from.Y, button));
            for (int i = 1; i <= 4; i++)
            {
                Vector2f at = from + (to - from) * (i / 4.0f);
                mGame.Do(() => LevelTestInput.Move((int)at.X, (int)at.Y));
            }
            mGame.Ticks(hold);
            mGame.Do(() => LevelTestInput.Release((int)to.X, (int)to.Y, button));
            mGame.Ticks(1);
        }

        /// <summary>
        /// Drags a grown flower or mine off its tree or asteroid and drops it on the target, with
        /// the camera on both, then waits until it is there.
        /// </summary>
        public void Move(SuperSeedling moved, Asteroid target)
        {
            ColonyGame game = Colony;
            TimeSkip(game, 1);
            mGame.Do(() =>
            {
                game.SetCameraPosition((moved.Position.X + target.Position.X) / 2, (moved.Position.Y + target.Position.Y) / 2);
                game.SetCameraZoomNow(3.9f);
            });
            mGame.Ticks(2);
            Drag(game.GetScreenCoords(moved.Position), game.GetScreenCoords(target.Position), 1, 10);
            TimeSkip(game, 8);
            mGame.Until(() => moved.CurrentAsteroid == target && moved.IsIdle, LevelDriver.Long);
        }

        /// <summary>
        /// Every tree and seedling of the factions chosen is gone, as after a lost war.
        /// </summary>
        public static void WipeOut(ColonyGame game, Func<int, bool> faction)
        {
            foreach (Asteroid a in game.Asteroids.Actives.Where(a => faction(a.Owner)))
            {
                foreach (Structure tree in a.Structures.ToList())
                {
                    tree.Destroy();
                }
            }
            foreach (Agent seedling in game.Seedlings.Actives.Where(s => faction(s.Owner)).ToList())
            {
                seedling.Die();
            }
        }

        /// <summary>
        /// Every asteroid is the player's, as after a won war.
        /// </summary>
        public static void TakeAll(ColonyGame game)
        {
            foreach (Asteroid a in game.Asteroids.Actives)
            {
                a.ChangeOwner(1);
                a.Reveal(1);
            }
        }
    }

    /// <summary>
    /// The jobs of a level and the rules they rest on, in the running game.
    /// </summary>
    public partial class RunningGameTests
    {
        [Fact]
        public void CampaignLevelIsPlayedWithMouseAndKeys()
        {
            LevelDriver level = new LevelDriver(mGame);
            ColonyGame game = level.Start(Game.LevelType.Campaign, 1, "Level_01", 1);
            // The script greets the player and waits for the message to be read.
            mGame.Until(() => game.GetDialogActive());
            mGame.Do(() => LevelDriver.AnswerDialogs());

            Asteroid home = level.On(() => game.GetEmpire(1).OwnedAsteroids.Single());
            Assert.Equal(16, game.Asteroids.Count);
            Assert.Equal(20, level.On(() => home.GetNumSeedlings(1)));
            Assert.Equal(1, level.On(() => home.GetNumDysonTrees()));
            Assert.True(game.GetNumActiveEnemyAIs() >= 3);

            // A left click selects the asteroid under the mouse; its buttons plant trees with
            // the seedlings there (topped up as a level script can, to save waiting).
            level.Click(game.GetScreenCoords(home.Position), 1);
            Assert.Same(home, game.InfoBox.SelectedAsteroid);
            level.Click((Widget)LevelDriver.Field(game.InfoBox, "mButtonSeeder"));
            Assert.Equal(2, level.On(() => home.GetNumDysonTrees()));
            mGame.Do(() => home.AddSeedlings(15));
            mGame.Ticks(1);
            level.Click((Widget)LevelDriver.Field(game.InfoBox, "mButtonDefend"));
            Assert.Equal(1, level.On(() => home.GetNumDefenseTrees()));

            // The new trees grow, and Dyson trees spawn seedlings.
            int seedlings = level.On(() => home.GetNumSeedlings(1));
            LevelDriver.TimeSkip(game, 10);
            mGame.Until(() => home.GetNumSeedlings(1) > seedlings && home.Structures[1].TotalAge > 0 && home.Structures[2].TotalAge > 0, LevelDriver.Long);
            LevelDriver.TimeSkip(game, 1);

            // The wheel and the zoom keys zoom; the arrow keys and a middle drag move the camera.
            Vector2f middle = new Vector2f(Game.Instance.ScreenWidth / 2, Game.Instance.ScreenHeight / 2);
            float zoom = game.Camera.Zoom;
            level.Click(middle, 5);
            mGame.Ticks(30);
            Assert.True(game.Camera.Zoom > zoom);
            zoom = game.Camera.Zoom;
            level.HoldKey(Key.PageUp, 10);
            mGame.Ticks(30);
            Assert.True(game.Camera.Zoom < zoom);
            float x = game.Camera.Target.X;
            level.HoldKey(Key.RightArrow, 5);
            Assert.True(game.Camera.Target.X < x);
            x = game.Camera.Target.X;
            level.Drag(middle, middle + new Vector2f(100, 0), 2, 0);
            Assert.True(game.Camera.Target.X > x);

            // Tab shows every asteroid's tooltip.
            mGame.Do(() => LevelTestInput.Key(Key.Tab, true));
            mGame.Ticks(1);
            Assert.True(game.OverlayAsteroidTooltips);
            level.HoldKey(Key.Tab, 0);

            // Out as far as the camera goes, to an empty asteroid in reach.
            int notches = 60;
            mGame.Until(() =>
            {
                LevelTestInput.Press((int)middle.X, (int)middle.Y, 5);
                LevelTestInput.Release((int)middle.X, (int)middle.Y, 5);
                return --notches == 0;
            });
            Asteroid target = level.On(() => home.Neighbours.Where(a => home.CanSendTo(a) && a.GetNumSeedlings(0) == 0 && game.Camera.IsOnScreen(a.Position)).OrderBy(a => a.DistanceTo(home)).First());
            mGame.Do(() => home.AddSeedlings(20));
            mGame.Ticks(1);

            // The right button turns on the send mode, each right click adds a seedling, and a
            // left click on the target sends them.
            Func<int> heading = () => game.Seedlings.Actives.Count(a => a.Owner == 1 && a.TargetAsteroid == target);
            level.Click(game.GetScreenCoords(home.Position), 3);
            level.Click(game.GetScreenCoords(home.Position), 3);
            level.Click(game.GetScreenCoords(target.Position), 1);
            Assert.Equal(2, level.On(heading));

            // A drag from the selected asteroid to the target sends every seedling there.
            mGame.Ticks(40);
            level.Drag(game.GetScreenCoords(home.Position), game.GetScreenCoords(target.Position), 1, 0);
            Assert.True(level.On(heading) > 15);
            Assert.False(level.On(() => home.Seedlings(1).Any(a => a.TargetAsteroid == null && a.StateMachine.GetCurrentStateName() != Agent.State.Plant)));

            // They travel there; a Dyson tree planted with them takes the empty asteroid.
            LevelDriver.TimeSkip(game, 5);
            mGame.Until(() => target.GetNumSeedlings(1) >= 15, LevelDriver.Long);
            level.Click(game.GetScreenCoords(target.Position), 1);
            Assert.Same(target, game.InfoBox.SelectedAsteroid);
            level.Click((Widget)LevelDriver.Field(game.InfoBox, "mButtonSeeder"));
            mGame.Until(() => target.Owner == 1, LevelDriver.Long);

            level.Resign();
        }

        [Fact]
        public void CampaignEndsInLossOrWinAndTheWinIsSaved()
        {
            LevelDriver level = new LevelDriver(mGame);
            // Level 2 plays its level data: its rules end it once the player has no tree and no
            // seedling.
            ColonyGame game = level.Start(Game.LevelType.Campaign, 2, "Level_02", 1);
            mGame.Until(() => LevelDriver.AnswerDialogs());
            mGame.Do(() => LevelDriver.WipeOut(game, f => f == 1));
            mGame.Until(() => LevelDriver.Shows("CampaignLost"));
            level.BackToMainMenu();
            Assert.Equal(0, Globals.P.LevelCompleteMask & (1 << 1));

            // Level 24 plays the campaign script: it ends once the player owns every asteroid.
            game = level.Start(Game.LevelType.Campaign, 24, "Level_24", 1);
            mGame.Until(() => game.GetDialogActive());
            mGame.Do(() => LevelDriver.AnswerDialogs());
            mGame.Do(() => LevelDriver.TakeAll(game));
            mGame.Until(() => LevelDriver.Shows("CampaignWon"));
            level.BackToMainMenu();

            // The win moved the progress on, unlocked arena 8 and earned Safety (level 24 won
            // without losing a tree); settings, statistics and achievements are on disk.
            string resources = Path.Combine(mGame.Folder, "Resources");
            System.Xml.XmlDocument settings = new System.Xml.XmlDocument();
            settings.Load(Path.Combine(resources, "user.settings"));
            Func<string, int> saved = name => int.Parse(settings.SelectSingleNode("//*[@name='" + name + "']/@value").Value);
            Assert.NotEqual(0, saved("LEVELCOMPLETEMASK") & (1 << 23));
            Assert.Equal(24, saved("LEVELPROGRESS"));
            Assert.NotEqual(0, saved("ARENAUNLOCKMASK") & (1 << 7));
            GameDataRecorder stats = new GameDataRecorder();
            stats.Load(Path.Combine(resources, "stats.bin"));
            Assert.Equal(1, stats.Records.mLevelCompletedCounts[23]);
            Assert.True(stats.Records.mLevelTimeRecords[23] > 0);
            mGame.Do(() =>
            {
                Achievements achievements = new Achievements();
                Assert.True(achievements.Load());
                Assert.True(achievements.IsAchievementAwarded((int)Achievements.Awards.Safety));
            });
        }

        [Fact]
        public void ArenaAndDarkMatterLevelsEndByTheirOwnRules()
        {
            LevelDriver level = new LevelDriver(mGame);
            // Arena 1 plays its level data: won once every enemy faction is gone.
            ColonyGame game = level.Start(Game.LevelType.Arena, 1, "Level_Arena_1", 1);
            mGame.Until(() => LevelDriver.AnswerDialogs());
            Assert.True(game.GetNumActiveEnemyAIs() >= 3);
            mGame.Do(() => LevelDriver.WipeOut(game, f => f >= 2));
            mGame.Until(() => LevelDriver.Shows("ArenaWon"));
            level.BackToMainMenu();
            Assert.NotEqual(0, Globals.P.ArenaCompleteMask & 1);

            // Dark matter: no greeting, lost with no tree and no seedling...
            game = level.Start(Game.LevelType.DarkMode, 4, "Level_04", 1);
            mGame.Ticks(1);
            Assert.False(game.GetDialogActive());
            mGame.Do(() => LevelDriver.WipeOut(game, f => f == 1));
            mGame.Until(() => LevelDriver.Shows("LostDarkMode"));
            level.BackToMainMenu();
            Assert.Equal(0, Globals.P.LevelCompleteMask2 & (1 << 3));

            // ...and won by owning every asteroid.
            game = level.Start(Game.LevelType.DarkMode, 4, "Level_04", 1);
            mGame.Do(() => LevelDriver.TakeAll(game));
            mGame.Until(() => LevelDriver.Shows("WonDarkMode"));
            level.BackToMainMenu();
            Assert.NotEqual(0, Globals.P.LevelCompleteMask2 & (1 << 3));
        }

        [Fact]
        public void EachLevelStartsFromTheDefaultSettingsOrItsMapsOwn()
        {
            LevelDriver level = new LevelDriver(mGame);
            foreach (int classic in new[] { 0, 1 })
            {
                mGame.Do(() => Globals.P.ClassicSettings = classic);
                // Dark matter raises the flower chance and hurries the AIs on...
                level.Start(Game.LevelType.DarkMode, 4, "Level_04", 1);
                Assert.Equal(8, Globals.AI.MinAttackTime);
                level.Resign();
                // ...for its own level only.
                level.Start(Game.LevelType.Campaign, 1, "Level_01", 1);
                Assert.Equal(0.1f, Globals.Structures.FlowerProbability);
                Assert.Equal(15, Globals.AI.MinAttackTime);
                mGame.Until(() => LevelDriver.AnswerDialogs());
                level.Resign();
            }
            mGame.Do(() => Globals.P.ClassicSettings = 0);

            // A custom map's settings hold for that map, and only for it.
            string map = level.WriteMap("LevelTestSettings",
                "<DysonSettings version=\"0.3\"><dir name=\"AI\"><dir name=\"MinAttackTime\" type=\"float\" value=\"3\" /></dir>" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"1,0\" seedlings=\"20\" /></DysonSettings>",
                "function LevelSetup() end\nfunction LevelLogic() end\n");
            level.Start(Game.LevelType.Custom, -1, map, 1);
            Assert.Equal(3, Globals.AI.MinAttackTime);
            level.Resign();
            level.Start(Game.LevelType.Campaign, 1, "Level_01", 1);
            Assert.Equal(15, Globals.AI.MinAttackTime);
            mGame.Until(() => LevelDriver.AnswerDialogs());
            level.Resign();
        }

        [Fact]
        public void CustomMapPlaysWithItsScriptAndEvents()
        {
            LevelDriver level = new LevelDriver(mGame);
            // The player's home beside a small enemy asteroid; a rule that cannot be met, so only
            // the script ends the level; seedlings spawn every second. An empty ring keeps the
            // game from filling the belt up.
            string map = level.WriteMap("LevelTestCustom",
                "<DysonSettings version=\"0.3\">" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"1,0\" seedlings=\"20\" />" +
                "<asteroid pos=\"2500,0\" attribs=\"0.2,0.2,0.2\" owner=\"2\" trees=\"1,0\" seedlings=\"3\" />" +
                "<win if=\"Team 1 owns more 100 asteroids\" />" +
                "<event script=\"spawnseedlings every 1 team 1\" />" +
                "</DysonSettings>",
                "function LevelSetup() AddAsteroidRing(0, 0, 0, 0, 0) SetCameraPosition(1250, 0) end\n" +
                "function OnAsteroidTaken(id, owner) taken = id end\n" +
                "function LevelLogic()\n" +
                "  while taken == nil do coroutine.yield() end\n" +
                "  MessageBox(\"CampaignWon\")\n" +
                "  WaitDialog()\n" +
                "  Quit(true)\n" +
                "end\n");
            ColonyGame game = level.Start(Game.LevelType.Custom, -1, map, 6);
            Asteroid home = game.GetAsteroid(0);
            Asteroid enemy = game.GetAsteroid(1);
            Assert.Equal(2, game.Asteroids.Count);
            Assert.Equal(-1250, game.Camera.Position.X);

            // The level's event spawns the player's seedlings.
            int seedlings = level.On(() => home.GetNumSeedlings(1));
            mGame.Until(() => home.GetNumSeedlings(1) >= seedlings + 10, LevelDriver.Long);

            // Seedlings sent there fight for the asteroid and take it; the script sees it taken
            // and ends the level.
            mGame.Do(() => home.SendSeedlingsToTarget(1, 30, enemy));
            mGame.Until(() => LevelDriver.Shows("CampaignWon"), LevelDriver.Long);
            Assert.Equal(1, enemy.Owner);
            Assert.Equal(1.0, level.On(() => Game.Instance.Lua["taken"]));
            level.BackToMainMenu();
            Assert.True(game.Win);
        }

        [Fact]
        public void PauseMenuResumesShowsOptionsAndAchievementsAndResigns()
        {
            LevelDriver level = new LevelDriver(mGame);
            ColonyGame game = level.Start(Game.LevelType.Campaign, 1, "Level_01", 1);
            mGame.Until(() => game.GetDialogActive());
            mGame.Do(() => LevelDriver.AnswerDialogs());
            PauseMenuNew menu = game.PauseMenu;

            // Esc pauses the game under the menu.
            level.HoldKey(Key.Escape, 1);
            Assert.False(menu.Hidden);
            double time = game.Time;
            mGame.Ticks(5);
            Assert.Equal(time, game.Time);

            // Options and achievements open their windows over the game.
            mGame.Do(() => menu.ReceiveMessage(null, new PauseMenuOptions()));
            Assert.False(Game.Instance.OptionsWindow.Hidden);
            Assert.True(level.On(() => ((List<Window>)LevelDriver.Field(Game.UI, "mWindows")).Contains(Game.Instance.OptionsWindow)));
            mGame.Do(() => menu.ReceiveMessage(null, new PauseMenuAchieve()));
            Window viewer;
            Assert.True(Game.UI.GetWindow("AchievementsViewer", out viewer));
            mGame.Do(() => viewer.ReceiveMessage(null, new CloseEventArgs()));

            // Resume closes them and the game runs on.
            mGame.Do(() => menu.ReceiveMessage(null, new PauseMenuResume()));
            Assert.True(menu.Hidden);
            Assert.True(Game.Instance.OptionsWindow.Hidden);
            mGame.Ticks(5);
            Assert.True(game.Time > time);

            // The MENU button pauses too; resigning asks first, and Cancel plays on.
            mGame.Do(() => game.InfoBox.ReceiveMessage(null, new SelectionWindowArgs((int)StructButtons.Menu)));
            Assert.False(menu.Hidden);
            mGame.Do(() => menu.ReceiveMessage(null, new PauseMenuQuit()));
            mGame.Do(() => LevelDriver.Dialogs().Single().ReceiveMessage(null, new DialogResultCancel()));
            mGame.Ticks(5);
            Assert.Empty(level.On(LevelDriver.Dialogs));
            Assert.Same(game, LevelDriver.Colony);
            mGame.Do(() => menu.ReceiveMessage(null, new PauseMenuQuit()));
            mGame.Do(() => LevelDriver.AnswerDialogs());
            level.BackToMainMenu();
            Assert.False(game.Win);
        }

        [Fact]
        public void LevelScriptsReachEveryGameFunctionAndHook()
        {
            LevelDriver level = new LevelDriver(mGame);
            int arenas = Globals.P.ArenaUnlockMask;
            string map = level.WriteMap("LevelTestScript", null, @"
r = {}
function LevelSetup()
  local a = AddAsteroid(-1000, 0)
  local b = AddAsteroidWithAttribs(1000, 0, 1, 0.5, 0.25)
  AddAsteroidRing(6, 0, 0, 5000, 200)
  AddAsteroid(0, 30000)
  r.setup = a.ID .. ',' .. b.ID .. ',' .. b.Attribs.Energy .. ',' .. GetNumAsteroids()
  SetDysonTreeButtonAvailable(false)
  SetDefenseTreeButtonAvailable(false)
  SetFlowerSeederButtonAvailable(false)
  SetFlowerDefenseButtonAvailable(false)
  SetTreeInfoAvailable(false)
  SetEnemyInfoAvailable(false)
  SetCoreInfoAvailable(false)
  SetAttribsInfoAvailable(false)
  SetBackdropColor(0, 255, 0)
  SetBackdropColour(255, 0, 0)
  SetVignetteAlpha(51)
end
function LevelLogic()
  r.running = GameRunning()
  r.factions = GetNumFactions() .. ',' .. GetNumInactiveFactions() .. ',' .. GetFirstInactiveFactionID() .. ',' .. GetRandomInactiveFactionID()
  r.empires = GetEmpire(1):GetNumOwnedAsteroids() .. ',' .. GetAI(2).Owner
  r.asteroids = GetAsteroid(1).ID .. ',' .. GetRandomRangeAsteroid(2, 3).ID .. ',' .. GetRandomEmptyAsteroid().Owner .. ',' .. GetRandomRangeEmptyAsteroid(0, 9).Owner .. ',' .. tostring(GetRandomAsteroid().Active)
  RemoveAsteroid(GetRandomRangeEmptyAsteroid(2, 8).ID)
  SetCameraPosition(100, 200)
  r.camera = GetCameraX() .. ',' .. GetCameraY()
  SetCameraTarget(300, 400)
  SetCameraPositionToAsteroidID(0)
  SetCameraTargetToAsteroidID(0)
  coroutine.yield()
  r.onScreen = IsOnScreen(GetCameraX(), GetCameraY(), 10) and not IsOnScreen(GetCameraX() + 100000, 0, 10)
  SetCameraZoom(5)
  SetCameraZoomNow(3)
  r.zoom = GetCameraZoom()
  coroutine.yield()
  r.scale = GetCameraZoom() * GetCameraScale()
  r.lod = GetLODAlpha(0) + GetLODAlpha(1) + GetLODAlpha(2)
  RevealAll()
  PlayWinSound()
  PlayLoseSound()
  r.text = GetString('Paused') .. ',' .. Globals.Structures.TreeCost
  r.screen = GetScreenWidth() .. ',' .. GetScreenHeight() .. ',' .. GetMouseScreenX() .. ',' .. GetMouseScreenY()
  UnlockArenaLevel(3)
  SaveStats('Resources/LevelTestStats.bin')
  ClearStats()
  LoadStats('Resources/LevelTestStats.bin')
  ClearAllSteamAchievements()
  print('A level script prints to the console.')
  Pause()
  local t = GetGameTime()
  coroutine.yield()
  coroutine.yield()
  r.paused = GetGameTime() == t
  Unpause()
  MessageBox('Paused')
  r.dialog = GetDialogActive()
  WaitDialog()
  while r.taken == nil or r.rightClicked == nil do coroutine.yield() end
  Quit(false)
end
function LevelDraw()
  DrawLine(0, 0, 100, 100, 1, 0, 0, 1, 0, 1, 0, 1, 2)
  DrawTexLine(1, 0, 0, 100, 100, 1, 1, 1, 1, 1, 1, 1, 1, 1)
  DrawSprite(1, 0, 0, 1, 1, 1, 1, 10)
  r.levelDraw = true
end
function ScreenDraw()
  DrawText('script', 10, 10, 1, 1)
  DrawBox(5, 4, 10, 10, 50, 50, 1, 1, 1, 1)
  r.screenDraw = true
end
function OnAsteroidTaken(id, owner) r.taken = id .. ',' .. owner end
function OnAsteroidRevealed(id, faction) r.revealed = faction end
function OnAsteroidSelected(id) r.selected = id end
function OnAsteroidClicked(id) r.clicked = id end
function OnMouseLeftClicked(x, y) r.leftClicked = true end
function OnMouseRightClicked(x, y) r.rightClicked = true end
function OnMouseLeftDown(x, y) r.leftDown = true end
function OnMouseLeftUp(x, y) r.leftUp = true end
function OnMouseRightDown(x, y) r.rightDown = true end
function OnMouseRightUp(x, y) r.rightUp = true end
function OnMouseLeftDownScreen(x, y) r.leftDownScreen = x end
function OnMouseLeftUpScreen(x, y) r.leftUpScreen = x end
function OnMouseRightDownScreen(x, y) r.rightDownScreen = x end
function OnMouseRightUpScreen(x, y) r.rightUpScreen = x end
");
            Func<string, object> lua = name => level.On(() => Game.Instance.Lua[name]);
            ColonyGame game = level.Start(Game.LevelType.Custom, -1, map, 1);
            mGame.Until(() => game.GetDialogActive());
            mGame.Do(() => LevelDriver.AnswerDialogs());
            Assert.Equal("0,1,1.0,9", lua("r.setup"));
            Assert.False(SelectionWindow.GetDysonTreeButtonAvailable() || SelectionWindow.GetDefenseTreeButtonAvailable() || SelectionWindow.GetFlowerSeederButtonAvailable() || SelectionWindow.GetFlowerDefenseButtonAvailable());
            Assert.DoesNotContain(true, SelectionWindow.mShowInfo);
            Assert.Equal(new ColorF(1, 0, 0, 0.2f), Game.Instance.TargetBackdropColour);
            Assert.Equal(true, lua("r.running"));
            Assert.StartsWith("8," + game.GetNumInactiveFactions() + "," + game.GetFirstInactiveFactionID() + ",", (string)lua("r.factions"));
            Assert.Equal("1,2", lua("r.empires"));
            Assert.Equal("1,2,0,0,true", lua("r.asteroids"));
            Assert.Equal(8, game.GetNumAsteroids());
            Assert.Equal("100.0,200.0", lua("r.camera"));
            Assert.Equal(true, lua("r.onScreen"));
            Assert.Equal(0.95, (double)lua("r.zoom"), 3);
            Assert.Equal(1.0, (double)lua("r.scale"), 3);
            Assert.True(level.On(() => game.Asteroids.Actives.All(a => a.IsVisible(1))));
            Assert.Equal("Paused,15", lua("r.text"));
            Assert.StartsWith(Game.Instance.ScreenWidth + ".0," + Game.Instance.ScreenHeight + ".0,", (string)lua("r.screen"));
            Assert.NotEqual(0, Globals.P.ArenaUnlockMask & (1 << 2));
            Assert.True(File.Exists(Path.Combine(mGame.Folder, "Resources/LevelTestStats.bin")));
            Assert.Equal(true, lua("r.paused"));
            Assert.Equal(true, lua("r.dialog"));
            Assert.Equal(true, lua("r.levelDraw"));
            Assert.Equal(true, lua("r.screenDraw"));
            Assert.Equal(1.0, lua("r.revealed"));

            // Taking an asteroid and clicking with both buttons reach the script's hooks.
            Asteroid target = level.On(() => game.Asteroids.Actives.First(a => a.Owner != 1));
            mGame.Do(() => target.ChangeOwner(1));
            Vector2f at = game.GetScreenCoords(target.Position);
            level.Click(at, 1);
            level.Click(at + new Vector2f(0, -200), 3);
            level.BackToMainMenu();
            Assert.Equal(target.ID + ",1", lua("r.taken"));
            Assert.Equal((double)target.ID, lua("r.selected"));
            Assert.Equal((double)target.ID, lua("r.clicked"));
            foreach (string hook in new[] { "leftClicked", "rightClicked", "leftDown", "leftUp", "rightDown", "rightUp" })
            {
                Assert.Equal(true, lua("r." + hook));
            }
            Assert.Equal((double)(int)at.X, lua("r.leftDownScreen"));
            Assert.Equal((double)(int)at.X, lua("r.leftUpScreen"));
            Assert.Equal((double)(int)at.X, lua("r.rightDownScreen"));
            Assert.Equal((double)(int)at.X, lua("r.rightUpScreen"));
            Globals.P.ArenaUnlockMask = arenas;

            // The next level starts with none of this script's hooks.
            game = level.Start(Game.LevelType.Campaign, 1, "Level_01", 1);
            Assert.Null(lua("OnMouseLeftDown"));
            mGame.Until(() => game.GetDialogActive());
            mGame.Do(() => LevelDriver.AnswerDialogs());
            level.Resign();
        }

        [Fact]
        public void LeftCtrlHeldAtTheStartLetsTheAIPlayForThePlayer()
        {
            LevelDriver level = new LevelDriver(mGame);
            mGame.Do(() => LevelTestInput.Key(Key.LeftControl, true));
            ColonyGame game = level.Start(Game.LevelType.Campaign, 1, "Level_01", 5);
            mGame.Do(() => LevelTestInput.Key(Key.LeftControl, false));

            // No greeting: an AI holds the player's home and sends its seedlings out.
            Assert.True(game.DemoMode);
            Assert.False(game.GetDialogActive());
            Empire player = game.GetEmpire(1);
            Assert.IsType<EnemyAI>(player);
            Asteroid home = level.On(() => player.OwnedAsteroids.Single());
            // No waiting for the AIs' grace time, as a level script can choose.
            mGame.Do(() => game.GetAI(1).GraceTimer = 0);
            mGame.Until(() => game.Seedlings.Actives.Any(a => a.Owner == 1 && a.TargetAsteroid != null && a.TargetAsteroid != home), LevelDriver.Long);
            level.Resign();
        }

        [Fact]
        public void FlowersAndMinesGrowAndAreMovedToAnotherAsteroid()
        {
            LevelDriver level = new LevelDriver(mGame);
            // Two asteroids of the player (and a rule that cannot be met): a Dyson tree at home,
            // sure to flower, and a defense tree on the other, both grown up by the script.
            string map = level.WriteMap("LevelTestFlowers",
                "<DysonSettings version=\"0.3\">" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"1,0\" seedlings=\"10\" />" +
                "<asteroid pos=\"1200,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"0,1\" />" +
                "<win if=\"Team 1 owns more 100 asteroids\" />" +
                "</DysonSettings>",
                "function LevelSetup() AddAsteroidRing(0, 0, 0, 0, 0) end\n" +
                "function LevelLogic()\n" +
                "  GetAsteroid(0):SetFlowerProbability(1)\n" +
                "  for a = 0, 1 do for l = 1, 4 do GetAsteroid(a):GetTreeByIndex(0):LevelUp() end end\n" +
                "end\n");
            ColonyGame game = level.Start(Game.LevelType.Custom, -1, map, 30);
            Asteroid home = game.GetAsteroid(0);
            Asteroid other = game.GetAsteroid(1);

            // A flower grows on the Dyson tree and is dragged over to the other asteroid.
            mGame.Until(() => home.GetTreeByIndex(0).GetSuperSeedling() != null && home.GetTreeByIndex(0).GetSuperSeedling().FullyGrown, LevelDriver.Long);
            Flower flower = (Flower)home.GetTreeByIndex(0).GetSuperSeedling();
            level.Move(flower, other);
            Assert.True(level.On(() => other.Flowers(1).Contains(flower)));

            // There its button plants it on the defense tree, which then grows a mine; the mine
            // is dragged back home.
            level.Click(game.GetScreenCoords(other.Position), 1);
            Assert.Same(other, game.InfoBox.SelectedAsteroid);
            level.Click((Widget)LevelDriver.Field(game.InfoBox, "mButtonFlowerDefend"));
            Structure defense = other.GetTreeByIndex(0);
            LevelDriver.TimeSkip(game, 5);
            mGame.Until(() => defense.Enhanced, LevelDriver.Long);
            LevelDriver.TimeSkip(game, 30);
            mGame.Until(() => defense.GetSuperSeedling() != null && defense.GetSuperSeedling().FullyGrown, LevelDriver.Long);
            Mine mine = (Mine)defense.GetSuperSeedling();
            level.Move(mine, home);
            Assert.True(level.On(() => home.Mines(1).Contains(mine)));
            level.Resign();
        }

        [Fact]
        public void FullAsteroidRefusesATreeAndRemovingSeedlingsPassesOverPlantingOnes()
        {
            LevelDriver level = new LevelDriver(mGame);
            string map = level.WriteMap("LevelTestFull",
                "<DysonSettings version=\"0.3\">" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" seedlings=\"3\" />" +
                "<win if=\"Team 1 owns more 100 asteroids\" />" +
                "</DysonSettings>",
                "function LevelSetup() AddAsteroidRing(0, 0, 0, 0, 0) end\n" +
                "function LevelLogic() end\n");
            ColonyGame game = level.Start(Game.LevelType.Custom, -1, map, 1);
            Asteroid home = game.GetAsteroid(0);

            // A small asteroid has room for a few roots only: a tree past them is refused.
            Assert.Null(level.On(() =>
            {
                home.Radius = 20;
                home.TreeCap = 40;
                Structure tree = null;
                for (int i = 0; i < 40; i++)
                    tree = home.AddDysonTree();
                return tree;
            }));

            // A seedling that the pool hands out again after it was enhanced is a plain one.
            mGame.Until(() => home.GetNumSeedlings(1) == 3);
            Assert.True(level.On(() =>
            {
                Agent reused = home.Seedlings(1)[2];
                reused.Enhanced = true;
                reused.Activate(home.Attribs);
                return !reused.Enhanced && reused.AttackRange == home.Seedlings(1)[0].AttackRange;
            }));

            // Seedlings that are planting are passed over: the one that is not is removed.
            mGame.Do(() => { home.Seedlings(1)[0].Plant(home.Position); home.Seedlings(1)[1].Plant(home.Position); });
            Assert.Equal(new[] { Agent.State.Plant, Agent.State.Plant, Agent.State.Dead }, level.On(() =>
            {
                List<Agent> seedlings = home.Seedlings(1).ToList();
                home.RemoveSeedlings(1, 1);
                return seedlings.Select(s => s.StateMachine.GetCurrentStateName()).ToArray();
            }));
            level.Resign();
        }

        [Fact]
        public void EnemyAIExpandsToBarrenAsteroidsAndAttacks()
        {
            LevelDriver level = new LevelDriver(mGame);
            // An enemy with no grace time beside a barren asteroid held by a few greys, and the
            // player's asteroid across it with nothing but a tree; rules that cannot be met.
            string map = level.WriteMap("LevelTestAI",
                "<DysonSettings version=\"0.3\">" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"2\" trees=\"1,0\" seedlings=\"60\" />" +
                "<asteroid pos=\"1200,0\" attribs=\"0.5,0.5,0.5\" owner=\"0\" seedlings=\"3\" />" +
                "<asteroid pos=\"2400,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"1,0\" />" +
                "<empire team=\"2\" grace=\"0\" />" +
                "<win if=\"Team 1 owns more 100 asteroids\" />" +
                "<lose if=\"Team 1 owns more 100 asteroids\" />" +
                "</DysonSettings>",
                "function LevelSetup() AddAsteroidRing(0, 0, 0, 0, 0) end\n" +
                "function LevelLogic() end\n");
            ColonyGame game = level.Start(Game.LevelType.Custom, -1, map, 6);
            Asteroid barren = game.GetAsteroid(1);
            Asteroid player = game.GetAsteroid(2);

            // It takes the barren asteroid with a tree of its own, then goes on to the player's.
            mGame.Until(() => barren.Owner == 2 && barren.GetNumTrees() > 0, LevelDriver.Long);
            mGame.Until(() => player.GetNumSeedlings(2) > 0, LevelDriver.Long);
            level.Resign();
        }
    }

    /// <summary>
    /// The level data shipped with the game, as the game reads it.
    /// </summary>
    public class ShippedLevelDataTests
    {
        [Fact]
        public void EveryLevelHasItsScriptAndTheDataRulesReadAsMeant()
        {
            // Every level's script and data is in the game, and each script is good Lua.
            foreach (Type type in new[] { typeof(Eufloria.Levels.Levels), typeof(Eufloria.Levels.Levels2) })
            {
                foreach (PropertyInfo level in type.GetProperties(BindingFlags.Static | BindingFlags.Public))
                {
                    byte[] data = (byte[])level.GetValue(null);
                    if (!level.Name.EndsWith("l"))
                    {
                        new LuaInterface.Lua().DoString(System.Text.Encoding.ASCII.GetString(data));
                    }
                }
            }

            // The campaign data is won by owning every asteroid and lost with no Dyson tree and no
            // seedling; the arena data is won once every enemy team is destroyed.
            Func<byte[], string, List<Condition>> rules = (data, kind) =>
            {
                System.Xml.XmlDocument level = new System.Xml.XmlDocument();
                level.Load(new MemoryStream(data));
                return level.GetElementsByTagName(kind).Cast<System.Xml.XmlElement>().Select(e => new Condition(e.GetAttribute("if"))).ToList();
            };
            Condition win = rules(Eufloria.Levels.Levels2.Level_02l, "win").Single();
            Assert.Equal(new object[] { 1, Condition.eVerb.Own, Condition.eComparison.All, Condition.eNoun.Asteroids }, new object[] { win.Team, win.Verb, win.Comparison, win.Noun });
            List<Condition> lose = rules(Eufloria.Levels.Levels2.Level_02l, "lose");
            Assert.Equal(new[] { Condition.eNoun.DysonTrees, Condition.eNoun.Seedlings }, lose.Select(c => c.Noun).ToArray());
            Assert.All(lose, c => Assert.Equal(new object[] { 1, Condition.eVerb.Own, Condition.eComparison.Exactly, 0 }, new object[] { c.Team, c.Verb, c.Comparison, c.Number }));
            List<Condition> arena = rules(Eufloria.Levels.Levels2.Level_Arena_1l, "win");
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, arena.Select(c => c.Number).ToArray());
            Assert.All(arena, c => Assert.Equal(new object[] { 1, Condition.eVerb.Destroy, Condition.eNoun.Team }, new object[] { c.Team, c.Verb, c.Noun }));
        }
    }
}
