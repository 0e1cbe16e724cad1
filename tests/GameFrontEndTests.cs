/*
 * Clicks through the front end of the running game held in mGame, as a player would: the campaign,
 * arenas, dark matter, custom maps, unlocks, achievements, options, game mode, credits and the
 * update check. Game state is read and changed only through mGame's Do, Until and Ticks. A click
 * writes the game's mouse recorder and runs the UI's Update directly for both the press and the
 * release. PlayerClicks finds the top-most shown button by walking the UI's windows in order and
 * each widget's children through private members. Each test resets the Globals.P settings it
 * changed and deletes the files it made, so the next test starts at the main menu with no
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Eufloria;
using Jalromex.Input;
using Jalromex.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of the front end, each clicked through as a player does, in the running game; each
    /// test ends back at the main menu.
    /// </summary>
    public partial class RunningGameTests
    {
        /// <summary>
        /// Flags for reading the private instance members of the game's and the UI's types.
        /// </summary>
        const BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void PlayCampaignPicksAColourAndStartsALevel()
        {
            // Clearing the seen flag makes the campaign show its help first, which the OK click
            // then dismisses.
            mGame.Do(() => Globals.P.SeenCampaignIntro = 0);
            PlayerClicks(Game.GetString("PlayCampaign"));
            // The first visit shows the campaign's help.
            mGame.Do(() => Assert.True(Game.UI.ContainsWindow("HelpDescription")));
            PlayerClicks(Game.GetString("OK"));

            // The picker's spot 3 is row 2 of teams.png.
            mGame.Do(() =>
            {
                ColourPickerWindow picker = Shown<ColourPickerWindow>();
                // The picker's spots are spread evenly round a circle, with one more spot than
                // there are static team colours. Spot 3 sits at three times that angle, 95 pixels
                // out from the picker's position offset by (12, -12).
                double angle = Math.PI * 2 / (ColonyGame.GetNumStaticTeamColours() + 1);
                Click(new Point(picker.X + 12 + (int)(Math.Cos(3 * angle) * 95), picker.Y - 12 + (int)(Math.Sin(3 * angle) * 95)));
                Assert.Equal(2, Globals.P.PlayerColour);
                // Once colour 2 is picked, faction 1 uses the red component of static colour 2.
                Assert.Equal(ColonyGame.GetStaticTeamColour(2, 0).R, ColonyGame.GetFactionColour(1, 0).R);
                // With no progress, the first chapter offers only level "1".
                Assert.Equal(new[] { "1" }, LevelButtons(Shown<ChapterPanel>()));
            });

            PlayerClicks("1");
            PlayerClicks(Game.GetString("Play"));
            ResignTheLevel(Game.LevelType.Campaign, 1);
            PlayerClicks(Game.GetString("MainMenu"));
            // Puts the player's colour back to -1.
            mGame.Do(() => Globals.P.PlayerColour = -1);
        }

        [Fact]
        public void PlayArenaOffersTheUnlockedArenas()
        {
            // Mask bit 2 unlocks only the third arena, listed as "Arena 3". The intro flag is
            // cleared, so the OK click dismisses its help.
            mGame.Do(() => { Globals.P.ArenaUnlockMask = 1 << 2; Globals.P.SeenArenaIntro = 0; });
            PlayerClicks(Game.GetString("PlayArena"));
            PlayerClicks(Game.GetString("OK"));
            mGame.Do(() => Assert.Equal(new[] { "Arena 3", Game.GetString("MainMenu") }, ShownButtonTexts(Shown<FrontEndArenaMenu>())));

            PlayerClicks("Arena 3");
            ResignTheLevel(Game.LevelType.Arena, 3);
            PlayerClicks(Game.GetString("MainMenu"));
            mGame.Do(() => Globals.P.ArenaUnlockMask = 0);
        }

        [Fact]
        public void DarkMatterOpensOnlyOnceUnlocked()
        {
            // Locked, its button shows "?" and does nothing.
            PlayerClicks("?");
            // Two frames let the click take effect; the main menu is still shown.
            mGame.Ticks(2);
            mGame.Do(() => Assert.False(Game.Instance.FrontEnd.MainMenu.Hidden));

            // The main menu reads the unlock each time it is shown again.
            mGame.Do(() =>
            {
                Globals.P.UnlockDarkMode = 1;
                // The dark matter intro is marked as seen, so the next click opens the chapter
                // panel directly.
                Globals.P.SeenDarkIntro = 1;
                // Showing the main menu again makes it read the unlock and relabel the button.
                Game.Instance.FrontEnd.ReceiveMessage(null, new FrontEndEvent(FrontEnd.State.MainMenu));
            });
            PlayerClicks(Game.GetString("DarkMatterMode"));
            // Levels 1 and 2 have no dark matter version; progress starts at level 3.
            mGame.Do(() => Assert.Equal(new[] { "3" }, LevelButtons(Shown<ChapterPanel>())));
            PlayerClicks("3");
            PlayerClicks(Game.GetString("Play"));
            ResignTheLevel(Game.LevelType.DarkMode, 3);
            PlayerClicks(Game.GetString("MainMenu"));
            mGame.Do(() =>
            {
                Globals.P.UnlockDarkMode = 0;
                Game.Instance.FrontEnd.ReceiveMessage(null, new FrontEndEvent(FrontEnd.State.MainMenu));
            });
        }

        [Fact]
        public void CustomMapListsFoldersAndMapsAndStartsOne()
        {
            string maps = Path.Combine(mGame.Folder, "Resources/Maps");
            Directory.CreateDirectory(Path.Combine(maps, "Mine"));
            // A copy of Sample.level goes in a subfolder, and an empty .lua file sits beside it.
            // Folders are listed first with a leading '/', then maps by name without their
            // extension.
            File.Copy(Path.Combine(maps, "Sample.level"), Path.Combine(maps, "Mine/Other.level"));
            File.WriteAllText(Path.Combine(maps, "Dune.lua"), "");

            PlayerClicks(Game.GetString("CustomMap"));
            // The list follows the folder: the new files show on its next scan.
            string[] top = { "/Mine", "Dune", "Sample", Game.GetString("MainMenu") };
            // The list is only refreshed when the folder is scanned again, so the test waits for
            // the expected list rather than checking straight away.
            mGame.Until(() => ShownButtonTexts(Shown<FrontEndCustomLevelMenu>()).SequenceEqual(top));
            PlayerClicks("/Mine");
            // Inside a folder, "back" comes first and leads up to the top list.
            mGame.Do(() => Assert.Equal(new[] { Game.GetString("back"), "Other", Game.GetString("MainMenu") }, ShownButtonTexts(Shown<FrontEndCustomLevelMenu>())));
            PlayerClicks(Game.GetString("back"));
            mGame.Do(() => Assert.Equal(top, ShownButtonTexts(Shown<FrontEndCustomLevelMenu>())));
            PlayerClicks("/Mine");
            PlayerClicks("Other");
            // Custom maps are started with index -1.
            ResignTheLevel(Game.LevelType.Custom, -1);
            PlayerClicks(Game.GetString("MainMenu"));

            Directory.Delete(Path.Combine(maps, "Mine"), true);
            File.Delete(Path.Combine(maps, "Dune.lua"));
        }

        [Fact]
        public void BrokenOrVanishedCustomMapShowsItsErrorOverTheMenu()
        {
            string maps = Path.Combine(mGame.Folder, "Resources/Maps");
            PlayerClicks(Game.GetString("CustomMap"));
            // The level text stops in the middle of an element, so the file cannot be read as a
            // level.
            File.WriteAllText(Path.Combine(maps, "Broken.level"), "<DysonSettings version=\"0.3\">" +
                "<asteroid pos=\"0,0\" attribs=\"0.5,0.5,0.5\" owner=\"1\" trees=\"1,0\" seedlings=\"20\" /><asteroid pos=\"2500,0\"");
            File.WriteAllText(Path.Combine(maps, "Gone.lua"), "");
            // Listed, then deleted before the list is read again.
            mGame.Until(() => ShownButtonTexts(Shown<FrontEndCustomLevelMenu>()).Contains("Gone"));
            File.Delete(Path.Combine(maps, "Gone.lua"));
            foreach (string map in new[] { "Gone", "Broken" })
            {
                PlayerClicks(map);
                // The error is seen once the fade to the level is undone, and the game goes on.
                mGame.Until(() => LevelDriver.Dialogs().Count > 0 && Game.Instance.Fader.Ready && (float)LevelDriver.Field(Game.Instance.Fader, "mAlpha") == 0);
                mGame.Ticks(5);
                // Dismissing the dialogs lets the next map be tried.
                mGame.Do(() => LevelDriver.AnswerDialogs());
            }
            // The broken level had left the menus: they show again from the main menu.
            mGame.Until(() => !Game.Instance.FrontEnd.MainMenu.Hidden);
            File.Delete(Path.Combine(maps, "Broken.level"));
        }

        [Fact]
        public void UnlockFeaturesTogglesTheUnlocksAndTheMenusFollow()
        {
            mGame.Do(() => Globals.P.SeenArenaIntro = 1);
            // The first pass turns every unlock on and the second turns them off with the same
            // clicks.
            foreach (int on in new[] { 1, 0 })
            {
                PlayerClicks(Game.GetString("UnlockFeatures"));
                PlayerClicks("5");
                PlayerClicks(Game.GetString("UnlockAll"));
                PlayerClicks(Game.GetString("Unlock"));
                mGame.Do(() =>
                {
                    Assert.Equal(on, Globals.P.UnlockChapter5);
                    Assert.Equal(on, Globals.P.UnlockArenas);
                    Assert.Equal(on, Globals.P.UnlockDarkMode);
                });

                PlayerClicks(Game.GetString("MainMenu"));
                // The locked dark matter button reads "?".
                mGame.Do(() => Assert.Contains(on == 1 ? Game.GetString("DarkMatterMode") : "?", ShownButtonTexts(Game.Instance.FrontEnd.MainMenu)));
                PlayerClicks(Game.GetString("PlayArena"));
                // The count includes the main menu button: 8 arenas plus it when unlocked, and
                // just it otherwise.
                mGame.Do(() => Assert.Equal(on == 1 ? 9 : 1, ShownButtonTexts(Shown<FrontEndArenaMenu>()).Count));
                PlayerClicks(Game.GetString("MainMenu"));
            }
        }

        [Fact]
        public void AchievementsShowsEveryRowAndTheWonOnesInColour()
        {
            // Losing more than 300 seedlings in one battle wins Martyrdom (row 7).
            mGame.Do(() => Game.Instance.Achievements.CheckAsteroidStats(false, 0, 301, 0, 0, 0));
            PlayerClicks(Game.GetString("AchievementsViewer"));
            mGame.Ticks(2);
            mGame.Do(() =>
            {
                Window viewer;
                Assert.True(Game.UI.GetWindow("AchievementsViewer", out viewer));
                List<Widget> shown = ShownIn(viewer).ToList();
                List<Label> labels = shown.OfType<Label>().ToList();
                // Every achievement has a label, won or not.
                for (int i = 0; i < Achievements.NumAchievements; i++)
                {
                    Assert.Contains(labels, l => l.Text == Game.GetString("Achievement" + i));
                }
                // A won achievement's text is drawn at full alpha and the others at half.
                Assert.Equal(1.0f, labels.First(l => l.Text == Game.GetString("Achievement7")).TextColour.A);
                Assert.Equal(0.5f, labels.First(l => l.Text == Game.GetString("Achievement0")).TextColour.A);
                // Of all the achievement icons, only the icon for the won achievement is shown.
                Assert.Equal(new[] { Achievements.Icons[7] }, shown.OfType<Jalromex.UI.Icon>().Select(icon => icon.Sprite).Intersect(Achievements.Icons));
            });
            PlayerClicks("X");
            // Closing takes effect over later frames, so the test waits for the window to go.
            mGame.Until(() => !Game.UI.ContainsWindow("AchievementsViewer"));
        }

        [Fact]
        public void OptionsSlidersKeepTheSettingsFromStartToStart()
        {
            PlayerClicks(Game.GetString("Options"));
            // At each start the window's first update sets the sliders from the settings, and
            // each update writes them back.
            float[][] starts = new float[2][];
            for (int start = 0; start < 2; start++)
            {
                // Setting the private first-frame flag makes the next update behave like a fresh
                // start. The two snapshots must match, so reading the settings into the sliders
                // and writing them back changes nothing.
                mGame.Do(() => typeof(OptionsWindow).GetField("mFirstFrame", NonPublic).SetValue(Game.Instance.OptionsWindow, true));
                mGame.Ticks(1);
                mGame.Do(() => starts[start] = new[] { Globals.P.ToolTipWait, Globals.P.ToolTipWaitUI, Globals.P.MusicVolume, Globals.P.SoundEffectVolume, Globals.P.AsteroidVolume });
            }
            Assert.Equal(starts[0], starts[1]);
            PlayerClicks(Game.GetString("Done"));
            mGame.Until(() => !Game.Instance.FrontEnd.MainMenu.Hidden);
        }

        [Fact]
        public void OptionsChangeTheSettingsAndDoneSavesThem()
        {
            string file = Path.Combine(mGame.Folder, "Resources/user.settings");
            PlayerClicks(Game.GetString("Options"));

            // Each check box sets its setting, and sets it back when clicked again.
            Dictionary<OptionsWindow.OptionsWindowButton, Func<int>> boxes = new Dictionary<OptionsWindow.OptionsWindowButton, Func<int>>
            {
                { OptionsWindow.OptionsWindowButton.MusicOnOff, () => Globals.P.MusicOn.Int },
                { OptionsWindow.OptionsWindowButton.AutoHide, () => Globals.P.AutoHide },
                { OptionsWindow.OptionsWindowButton.FullScreen, () => Globals.P.FullScreen },
                { OptionsWindow.OptionsWindowButton.Symbols, () => Globals.P.DrawSymbols },
                { OptionsWindow.OptionsWindowButton.AccessibleColours, () => Globals.P.AccessibleColours },
                { OptionsWindow.OptionsWindowButton.UpdateCheck, () => Globals.P.UpdateCheck },
                { OptionsWindow.OptionsWindowButton.CameraLock, () => Globals.P.CameraLock },
            };
            foreach (KeyValuePair<OptionsWindow.OptionsWindowButton, Func<int>> box in boxes)
            {
                int before = 0;
                mGame.Do(() => before = box.Value());
                // Each check box is found by the option its pressed message carries, not by its
                // text.
                Predicate<Button> isBox = b => b.OnPressedMessage is OptionsWindowArgs && ((OptionsWindowArgs)b.OnPressedMessage).Result == box.Key;
                PlayerClicks(isBox);
                // These settings hold 0 or 1, so one click gives 1 - before and a second click
                // restores the old value.
                mGame.Do(() => Assert.Equal(1 - before, box.Value()));
                PlayerClicks(isBox);
                mGame.Do(() => Assert.Equal(before, box.Value()));
            }

            // Each slider's right arrow raises its setting.
            Dictionary<string, Func<float>> sliders = new Dictionary<string, Func<float>>
            {
                { "mToolTipTimeScroller", () => Globals.P.ToolTipWait },
                { "mToolTipTimeScroller2", () => Globals.P.ToolTipWaitUI },
                { "mMusicVolumeScroller", () => Globals.P.MusicVolume },
                { "mSoundEffectVolumeScroller", () => Globals.P.SoundEffectVolume },
                { "mAsteroidVolumeScroller", () => Globals.P.AsteroidVolume },
            };
            foreach (KeyValuePair<string, Func<float>> slider in sliders)
            {
                float before = 0;
                mGame.Do(() =>
                {
                    before = slider.Value();
                    // The slider is a private field. The click lands half the bar's height in from
                    // its right end, where the raising arrow sits.
                    Rectangle bar = ((Widget)typeof(OptionsWindow).GetField(slider.Key, NonPublic).GetValue(Game.Instance.OptionsWindow)).WorldRect;
                    Click(new Point(bar.Right - bar.Height / 2, bar.Y + bar.Height / 2));
                });
                mGame.Ticks(1);
                mGame.Do(() => Assert.True(slider.Value() > before, slider.Key));
            }

            // The language menu lists the languages of lang.csv; choosing one sets and saves it.
            PlayerClicks(Game.GetString("SetLanguage"));
            mGame.Do(() => Assert.Equal(new[] { "English", Game.GetString("Done") }, ShownButtonTexts(Game.Instance.LanguageMenu)));
            // Setting the language to 3 first means choosing English visibly sets it to 0.
            mGame.Do(() => Globals.P.Language = 3);
            PlayerClicks("English");
            mGame.Do(() => Assert.Equal(0, Globals.P.Language));
            // The choice is already saved in the settings file before Done is clicked.
            Assert.Contains("name=\"LANGUAGE\" type=\"int\" value=\"0\"", File.ReadAllText(file));
            PlayerClicks(Game.GetString("OK"));
            PlayerClicks(Game.GetString("Done"));

            // The settings file is deleted, so the MUSIC entry found later can only have been
            // written by this Done.
            File.Delete(file);
            mGame.Do(() => Globals.P.MusicOn.Set(0));
            PlayerClicks(Game.GetString("Done"));
            mGame.Until(() => !Game.Instance.FrontEnd.MainMenu.Hidden);
            Assert.Contains("name=\"MUSIC\" type=\"int\" value=\"0\"", File.ReadAllText(file));
            mGame.Do(() => Globals.P.MusicOn.Set(1));
        }

        [Fact]
        public void GameModeSwitchesBetweenClassicAndNewAndSaves()
        {
            string file = Path.Combine(mGame.Folder, "Resources/user.settings");
            PlayerClicks(Game.GetString("GameMode"));
            foreach (int classic in new[] { 1, 0 })
            {
                // GameMode3 gives classic settings (1) and GameMode4 gives the new ones (0); each
                // choice is confirmed and saved.
                PlayerClicks(Game.GetString(classic == 1 ? "GameMode3" : "GameMode4"));
                PlayerClicks(Game.GetString("GameModeConfirm3"));
                PlayerClicks(Game.GetString("OK"));
                mGame.Ticks(2);
                mGame.Do(() => Assert.Equal(classic, Globals.P.ClassicSettings));
                Assert.Contains("name=\"CLASSICSETTINGS\" type=\"int\" value=\"" + classic + "\"", File.ReadAllText(file));
            }
            PlayerClicks(Game.GetString("Done"));
            mGame.Do(() => Assert.False(Game.Instance.FrontEnd.MainMenu.Hidden));
        }

        [Fact]
        public void AboutShowsTheCredits()
        {
            PlayerClicks(Game.GetString("About"));
            mGame.Do(() =>
            {
                FrontEndInformationScreen info = Shown<FrontEndInformationScreen>();
                // The information screen keeps its text in a private field, which must be the
                // credits string.
                Assert.Equal(Game.GetString("Credits"), typeof(FrontEndInformationScreen).GetField("mMessage", NonPublic).GetValue(info));
            });
            PlayerClicks(Game.GetString("OK"));
            mGame.Do(() => Assert.False(Game.Instance.FrontEnd.MainMenu.Hidden));
        }

        [Fact]
        public void UpdateCheckOfflineLeavesTheMenuAsItIs()
        {
            // The running game's download cannot reach its address (see RunningGame).
            FieldInfo state = typeof(FrontEndMainMenu).GetField("mUpdateState", NonPublic);
            // Waits for the private update state to finish. With no newer version found,
            // UpdateString stays null.
            mGame.Until(() => (FrontEndMainMenu.UpdateState)state.GetValue(Game.Instance.FrontEnd.MainMenu) == FrontEndMainMenu.UpdateState.Complete);
            Assert.Null(FrontEndMainMenu.UpdateString);
        }

        [Fact]
        public void VersionFileNamesOnlyANewerVersion()
        {
            // The private static handler that reads the downloaded file's bytes. The helper clears
            // UpdateString, calls the handler and returns what it set.
            MethodInfo read = typeof(FrontEndMainMenu).GetMethod("DownloadComplete", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, string> update = text =>
            {
                FrontEndMainMenu.UpdateString = null;
                read.Invoke(null, new object[] { Encoding.ASCII.GetBytes(text) });
                return FrontEndMainMenu.UpdateString;
            };
            // The game is version 2.07; the file reads "M.NN".
            mGame.Do(() =>
            {
                Assert.Equal(string.Format(Game.GetString("UpdateVersion"), 2, "08"), update("2.08"));
                Assert.Equal(string.Format(Game.GetString("UpdateVersion"), 3, "00"), update("3.00"));
                Assert.Null(update("2.07"));
                Assert.Null(update("1.99"));
                // "2.9" gives no update message.
                Assert.Null(update("2.9"));
                // UpdateString is static, so it is cleared here before any other test reads it.
                FrontEndMainMenu.UpdateString = null;
            });
        }

        [Fact]
        public void OfferedLevelsFollowProgressAndUnlocks()
        {
            mGame.Do(() =>
            {
                // Progress 6 offers levels 1 to 7 across the first two chapters. Mask bit 12 adds
                // level 13, and the chapter 4 unlock offers levels 16 to 20.
                Globals.P.LevelProgress = 6;
                Globals.P.LevelCompleteMask = 1 << 12;
                Globals.P.UnlockChapter4 = 1;
                FrontEnd frontEnd = Game.Instance.FrontEnd;
                string[] chapter4 = { "16", "17", "18", "19", "20" };

                Assert.Equal(new[] { new[] { "1", "2", "3", "4", "5" }, new[] { "6", "7" }, new[] { "13" }, chapter4, new string[0] }, LevelsOffered(frontEnd, "mSPMenu"));
                // Dark matter has its own progress (from level 3) and mask, and the same chapter unlocks.
                Assert.Equal(new[] { new[] { "3" }, new string[0], new string[0], chapter4, new string[0] }, LevelsOffered(frontEnd, "mDMMenu"));

                FrontEndArenaMenu arenas = (FrontEndArenaMenu)typeof(FrontEnd).GetField("mArenaMenu", NonPublic).GetValue(frontEnd);
                Globals.P.SeenArenaIntro = 1;
                // A mask of 5 has bits 0 and 2 set, so Arena 1 and Arena 3 are offered.
                Globals.P.ArenaUnlockMask = 5;
                arenas.Show();
                Assert.Equal(new[] { "Arena 1", "Arena 3", Game.GetString("MainMenu") }, ShownButtonTexts(arenas));
                Globals.P.UnlockArenas = 1;
                arenas.Show();
                // Unlocking every arena offers 8 arenas plus the main menu button.
                Assert.Equal(9, ShownButtonTexts(arenas).Count);
                arenas.Hide();

                // Dark matter opens at progress 25.
                Globals.P.LevelProgress = 25;
                frontEnd.MainMenu.Show();
                Assert.Contains(Game.GetString("DarkMatterMode"), ShownButtonTexts(frontEnd.MainMenu));

                // Every setting changed above is put back, and the main menu is shown again so it
                // reflects them.
                Globals.P.LevelProgress = 0;
                Globals.P.LevelCompleteMask = 0;
                Globals.P.UnlockChapter4 = 0;
                Globals.P.ArenaUnlockMask = 0;
                Globals.P.UnlockArenas = 0;
                frontEnd.MainMenu.Show();
            });
        }

        /// <summary>
        /// The level numbers each chapter panel of the campaign or dark matter menu offers.
        /// </summary>
        static List<string[]> LevelsOffered(FrontEnd frontEnd, string menu)
        {
            // Reads the named menu's private field, then that menu's private list of chapter
            // panels.
            object chapters = typeof(FrontEndSinglePlayerMenu).GetField("mChapters", NonPublic).GetValue(typeof(FrontEnd).GetField(menu, NonPublic).GetValue(frontEnd));
            List<string[]> offered = new List<string[]>();
            foreach (ChapterPanel panel in (List<ChapterPanel>)chapters)
            {
                // Each panel is shown before it is read, because ShownIn only follows shown
                // widgets.
                panel.Show();
                offered.Add(LevelButtons(panel));
            }
            return offered;
        }

        /// <summary>
        /// The level numbers a chapter panel shows, without its chapter arrows.
        /// </summary>
        static string[] LevelButtons(ChapterPanel panel)
        {
            return ShownButtonTexts(panel).Where(t => t != "<" && t != ">").ToArray();
        }

        /// <summary>
        /// Waits for the level chosen in the front end, checks it, and leaves it as the pause
        /// menu's resign does; the front end comes back on the menu it was started from.
        /// </summary>
        void ResignTheLevel(Game.LevelType type, int index)
        {
            // Waits for the chosen level to start before checking its type and index.
            mGame.Until(() => Game.Instance.ColonyGame != null);
            mGame.Do(() =>
            {
                Assert.Equal(type, Game.Instance.ColonyGame.LevelType);
                Assert.Equal(index, Game.Instance.ColonyGame.LevelIndex);
                // The level is paused and then quit with false.
                Game.Instance.ColonyGame.PauseMenu.Pause();
                Game.Instance.ColonyGame.Quit(false);
            });
            // Returns only once the level has gone.
            mGame.Until(() => Game.Instance.ColonyGame == null);
        }

        /// <summary>
        /// Clicks the top-most shown button with this text.
        /// </summary>
        void PlayerClicks(string text)
        {
            PlayerClicks(b => b.Text == text);
        }

        void PlayerClicks(Predicate<Button> which)
        {
            mGame.Do(() =>
            {
                // LastOrDefault picks the top-most button, because ShownWidgets lists the bottom
                // window first and each parent before its children.
                Button button = ShownWidgets().OfType<Button>().LastOrDefault(b => which(b));
                Assert.True(button != null, "no such button shown");
                Rectangle r = button.WorldRect;
                // Clicks the centre of the button's world rectangle.
                Click(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
            });
        }

        /// <summary>
        /// The left button goes down and comes up at the point, as the game's mouse recorder tells
        /// the game's UI manager (the colour picker reads that recorder too).
        /// </summary>
        static void Click(Point point)
        {
            FieldInfo field = typeof(MouseStateRecorder).GetField("mState", NonPublic);
            foreach (bool down in new[] { true, false })
            {
                MouseStateSlice state = (MouseStateSlice)field.GetValue(Game.Mouse);
                // Moving current into previous lets the UI see the press and then the release as
                // changes.
                state.Previous = state.Current;
                state.Current.X = point.X;
                state.Current.Y = point.Y;
                state.Current.LButtonDown = down;
                field.SetValue(Game.Mouse, state);
                // The UI is updated once for the press and once for the release, without waiting
                // for game frames.
                Game.UI.Update(Game.Keys, Game.Mouse);
            }
        }

        static T Shown<T>() where T : Widget
        {
            // Single throws unless exactly one shown widget has this type.
            return ShownWidgets().OfType<T>().Single();
        }

        static List<string> ShownButtonTexts(Widget root)
        {
            return ShownIn(root).OfType<Button>().Select(b => b.Text).ToList();
        }

        /// <summary>
        /// The shown widgets of the shown windows, from the bottom window up.
        /// </summary>
        static List<Widget> ShownWidgets()
        {
            List<Widget> shown = new List<Widget>();
            // Windows come from the UI's private WindowsInOrder method, and hidden windows are
            // skipped along with everything in them.
            foreach (Window window in (List<Window>)typeof(UI).GetMethod("WindowsInOrder", NonPublic).Invoke(Game.UI, null))
            {
                if (!window.Hidden)
                {
                    shown.AddRange(ShownIn(window));
                }
            }
            return shown;
        }

        static IEnumerable<Widget> ShownIn(Widget widget)
        {
            // The widget itself is always included. Hidden children are skipped together with
            // everything under them, so a hidden pane hides its buttons.
            List<Widget> shown = new List<Widget> { widget };
            foreach (Widget child in (List<Widget>)typeof(Widget).GetField("mWidgets", NonPublic).GetValue(widget))
            {
                if (!child.Hidden)
                {
                    shown.AddRange(ShownIn(child));
                }
            }
            return shown;
        }
    }
}
