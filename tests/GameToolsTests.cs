using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Eufloria;
using Jalromex.UI;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The in-game tools: the Lua console, the debug keys and their windows, screenshots, full
    /// screen and the statistics calls of the scripting interface. The game's own OnTick starts by
    /// letting its keyboard recorder copy SDL's key table (which would overwrite a state set in the
    /// recorder), so keys are set in that table, and OnTick sees them just pressed.
    /// </summary>
    public partial class RunningGameTests
    {
        [DllImport("libSDL-1.2.so.0")]
        static extern IntPtr SDL_GetKeyState(out int count);

        [DllImport("libSDL-1.2.so.0")]
        static extern int SDL_GetWMInfo(byte[] info);

        [DllImport("libX11.so.6")]
        static extern int XResizeWindow(IntPtr display, IntPtr window, uint width, uint height);

        [DllImport("libX11.so.6")]
        static extern int XPutBackEvent(IntPtr display, byte[] xevent);

        [DllImport("libX11.so.6")]
        static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

        /// <summary>
        /// SDL_SysWMinfo: the version asked for, the subsystem, then for X11 the display (at 8),
        /// the drawing window (16), two lock calls, the full-screen and the top-level window (48).
        /// </summary>
        static byte[] WMInfo()
        {
            byte[] info = new byte[64];
            info[0] = 1;
            info[1] = 2;
            info[2] = 15;
            Assert.Equal(1, SDL_GetWMInfo(info));
            return info;
        }

        /// <summary>
        /// Types a letter: its key press and release go on the queue of SDL's X connection, as the
        /// X server sends them (an XKeyEvent: type, display and window at 24, keycode at 84).
        /// </summary>
        static void TypeLetter(char c)
        {
            byte[] info = WMInfo();
            IntPtr display = (IntPtr)BitConverter.ToInt64(info, 8);
            // Each event is put back in front of the queue, so the release goes first.
            foreach (int type in new[] { 3, 2 })
            {
                byte[] xevent = new byte[192];
                BitConverter.GetBytes(type).CopyTo(xevent, 0);
                Array.Copy(info, 8, xevent, 24, 16);
                BitConverter.GetBytes((int)XKeysymToKeycode(display, (IntPtr)c)).CopyTo(xevent, 84);
                XPutBackEvent(display, xevent);
            }
        }

        /// <summary>
        /// Holds the keys down for one tick, then lets them go.
        /// </summary>
        void Tap(params Key[] keys)
        {
            mGame.Do(() => SetKeys(keys, 1));
            mGame.Do(() => SetKeys(keys, 0));
        }

        static void SetKeys(Key[] keys, byte down)
        {
            int count;
            IntPtr table = SDL_GetKeyState(out count);
            foreach (Key key in keys)
            {
                Marshal.WriteByte(table, (int)key, down);
            }
        }

        static object Member(object target, string name)
        {
            Type t = target as Type ?? target.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                if (f != null)
                {
                    return f.GetValue(target is Type ? null : target);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Types a line into the console's entry and presses Return; answers the lines shown.
        /// </summary>
        List<string> ConsoleRun(string line)
        {
            mGame.Do(() => ((TextEntryWidget)Member(Game.Console, "mTextEntry")).Text = line);
            Tap(Key.Return);
            List<string> lines = null;
            mGame.Do(() => lines = new List<string>((List<string>)Member(Member(Game.Console, "mConsole"), "mText")));
            return lines;
        }

        [Fact]
        public void ConsoleRunsLuaShowsResultsErrorsAndTypesAndBlocksGameKeys()
        {
            // A letter typed for the game is not kept for the console.
            mGame.Do(() => TypeLetter('w'));
            mGame.Ticks(1);
            Tap(Key.BackQuote);
            Assert.False(Game.Console.Hidden);
            Assert.Null(((TextEntryWidget)Member(Game.Console, "mTextEntry")).Text);

            Assert.Equal("3", ConsoleRun("return 1 + 2").Last());
            Assert.Contains("unexpected symbol", ConsoleRun("return (").Last());
            // An imported type is listed by its members.
            Assert.Contains("{cbb99ff}Register{cFFFFFF}", ConsoleRun("Globals"));
            // The view follows the output: sixty values, one a line, end in view.
            List<string> lines = ConsoleRun("return (\".\"):rep(60):byte(1, -1)");
            TextWidget text = (TextWidget)Member(Game.Console, "mConsole");
            float line = Game.Font.LineHeight * text.TextScale;
            int first = (int)Math.Ceiling(text.ScrollBarY.StartY / line);
            Assert.True(first + (int)(text.Height / line) >= lines.Count);

            // The game's keys (A moves the camera left) are off while the console is open.
            bool held = true;
            mGame.Do(() => SetKeys(new[] { Key.A }, 1));
            mGame.Do(() => held = Game.Instance.TestKeyHeld(KeyConfig.Keys.Left2));
            Assert.False(held);
            Tap(Key.BackQuote);
            mGame.Do(() => held = Game.Instance.TestKeyHeld(KeyConfig.Keys.Left2));
            mGame.Do(() => SetKeys(new[] { Key.A }, 0));
            Assert.True(held);
            Assert.True(Game.Console.Hidden);
        }

        [Fact]
        public void EscapeTypesNothingIntoTheConsole()
        {
            // Escape, then a letter: only the letter is in the line.
            Tap(Key.BackQuote);
            mGame.Do(() => TypeLetter((char)0xff1b));
            mGame.Do(() => TypeLetter('x'));
            mGame.Ticks(1);
            Assert.Equal("x", ((TextEntryWidget)Member(Game.Console, "mTextEntry")).Text);
            Tap(Key.Return);
            Tap(Key.BackQuote);
        }

        [Fact]
        public void DebugKeysOpenTheSettingsEditorGraphPreviewAndDataWindows()
        {
            Tap(Key.LeftControl, Key.D);
            Assert.True(Game.Instance.DebugMenusEnabled);

            // F2: the settings editor opens program/backgroundfade; Return in its entry sets the value.
            NewVarDirWindow editor = (NewVarDirWindow)Member(typeof(Game), "mVarDirNew");
            Tap(Key.F2);
            Assert.False(editor.Hidden);
            float fade = Globals.P.BGFade;
            mGame.Do(() =>
            {
                VarDir dir = (VarDir)Member(editor, "mDir");
                editor.ReceiveMessage(null, new VarDirWindowArgs(Enumerable.Range(0, dir.Count).First(i => dir[i].Name == "PROGRAM")));
                dir = (VarDir)Member(editor, "mDir");
                editor.ReceiveMessage(null, new VarDirWindowArgs(Enumerable.Range(0, dir.Count).First(i => dir[i].Name == "BACKGROUNDFADE")));
                ((TextEntryWidget)Member(editor, "mEntry")).Text = "0.5";
            });
            Tap(Key.Return);
            Assert.Equal(0.5f, Globals.P.BGFade);
            mGame.Do(() => Globals.P.BGFade = fade);
            mGame.Do(() => editor.ReceiveMessage(null, new VarDirWindowArgs(-1)));
            Tap(Key.F2);
            Assert.True(editor.Hidden);

            // F3: the graph window plots the curve of the graph picked with its buttons.
            Tap(Key.F3);
            Assert.False(Game.GraphWindow.Hidden);
            mGame.Do(() => Game.GraphWindow.ReceiveMessage(null, new GraphWindowArgs(3)));
            mGame.Ticks(1);
            Assert.Equal("Dyson Tree Health", Member(Game.GraphWindow, "mGraphTitle"));
            Assert.Equal(Globals.Structures.MaxHealth, Member(Game.GraphWindow, "mYAxisMax"));
            mGame.Do(() => Game.GraphWindow.ReceiveMessage(null, new GraphWindowArgs(0)));
            Tap(Key.F3);
            Assert.True(Game.GraphWindow.Hidden);

            // F5: the entity preview draws with the attributes of its sliders.
            EntityRenderWindow preview = (EntityRenderWindow)Member(Game.Instance, "mEntityRenderWindow");
            Tap(Key.F5);
            Assert.False(preview.Hidden);
            ScrollBarX energy = ((ScrollBarX[])Member(preview, "mScrollbars"))[0];
            mGame.Do(() => energy.Scroll(1.0f));
            mGame.Ticks(1);
            Assert.Equal(energy.AbsoluteX / 1000f, ((Attributes)Member(preview, "mAttribs")).Energy);
            Assert.True(((Attributes)Member(preview, "mAttribs")).Energy > 0.9f);
            mGame.Do(() => energy.Scroll(0.0f));
            Tap(Key.F5);
            Assert.True(preview.Hidden);

            // F6: the data window shows the statistics; its close button removes it.
            Tap(Key.F6);
            Window data = null;
            mGame.Do(() => Game.UI.GetWindow("Data Window", out data));
            mGame.Ticks(1);
            string shown = null;
            mGame.Do(() => shown = ((List<string>)Member(Member(data, "mText"), "mText")).Single());
            Assert.Equal(Game.Instance.DataRecorder.ToString(), shown);
            mGame.Do(() => data.ReceiveMessage(null, new CloseEventArgs()));
            mGame.Until(() => !Game.UI.ContainsWindow("Data Window"));

            Tap(Key.LeftControl, Key.D);
            Assert.False(Game.Instance.DebugMenusEnabled);
        }

        [Fact]
        public void DebugKeysInALevelShowTheDebugWindowOverlayTimeSkipAndRevealAnAsteroid()
        {
            // Campaign level 1, started as the front end starts it; OK on its greeting.
            mGame.Until(() =>
            {
                Game.Instance.FadeToLevel(Game.LevelType.Campaign, 1, "Level_01", true);
                return Game.Instance.ColonyGame != null;
            });
            ColonyGame level = Game.Instance.ColonyGame;
            mGame.Until(() => level.GetDialogActive());
            mGame.Until(() => AnswerOpenDialogs() == 0 && !level.GetDialogActive());
            Tap(Key.LeftControl, Key.D);

            DebugWindow debug = (DebugWindow)Member(level, "mDebugWindow");
            Tap(Key.F4);
            Assert.False(debug.Hidden);
            // With it open, a middle click spies on the asteroid under the mouse, one that is
            // stored in a quad below the root.
            Asteroid spied = level.Asteroids.Actives.First(a => a.SpatialTreeNode != level.QuadTree);
            mGame.Do(() => { level.LimitCamera = false; level.SetCameraPosition(spied.Position.X, spied.Position.Y); });
            mGame.Ticks(2);
            Jalromex.Maths.Vector2f at = level.GetScreenCoords(spied.Position);
            mGame.Do(() => LevelTestInput.Move((int)at.X, (int)at.Y));
            mGame.Do(() => LevelTestInput.Press((int)at.X, (int)at.Y, 2));
            mGame.Do(() => LevelTestInput.Release((int)at.X, (int)at.Y, 2));
            mGame.Ticks(1);
            Assert.Same(spied, Member(debug, "mSpyEntity"));
            Tap(Key.F4);
            Assert.True(debug.Hidden);

            Tap(Key.F12);
            Assert.Equal(1, level.DebugInfo);
            Tap(Key.F12);
            Tap(Key.F12);
            Assert.Equal(0, level.DebugInfo);

            Tap(Key.Equals);
            Tap(Key.Equals);
            Tap(Key.Minus);
            Assert.Equal(2, Member(level, "mTimeSkip"));
            Tap(Key.Minus);
            Tap(Key.Minus);
            Assert.Equal(1, Member(level, "mTimeSkip"));

            Asteroid hidden = level.Asteroids.Actives.First(a => !a.IsVisible(Empire.HumanFaction));
            mGame.Do(() => level.InfoBox.GetType().GetField("mSelectedAsteroid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(level.InfoBox, hidden));
            Tap(Key.T);
            Assert.True(hidden.IsVisible(Empire.HumanFaction));
            Tap(Key.LeftControl, Key.D);

            // Back to the main menu the game's way: Esc, the pause menu's Quit, OK, Main menu.
            Tap(Key.Escape);
            Assert.False(level.PauseMenu.Hidden);
            mGame.Do(() => level.PauseMenu.ReceiveMessage(null, new PauseMenuQuit()));
            mGame.Until(() => { AnswerOpenDialogs(); return Game.Instance.ColonyGame == null; });
            mGame.Do(() => Game.Instance.FrontEnd.ReceiveMessage(null, new FrontEndEvent(FrontEnd.State.MainMenu)));
            mGame.Until(() => !Game.Instance.FrontEnd.MainMenu.Hidden);
        }

        /// <summary>
        /// Answers OK, as its button does, on each open dialog; answers how many there were.
        /// </summary>
        static int AnswerOpenDialogs()
        {
            List<Dialog> open = ((List<Window>)Member(Game.UI, "mWindows")).OfType<Dialog>().Where(d => !d.Hidden && d.Result == Dialog.DialogResult.NotFinished).ToList();
            foreach (Dialog d in open)
            {
                d.ReceiveMessage(null, new DialogResultOK());
            }
            return open.Count;
        }

        [Fact]
        public void ScreenshotsAreSavedAndFullScreenAndResizingRedrawAtTheNewSize()
        {
            string folder = Path.Combine(mGame.Folder, "Screenshots");
            int width = Game.Instance.ScreenWidth, height = Game.Instance.ScreenHeight;
            Tap(Key.F9);
            using (Bitmap shot = new Bitmap(Directory.GetFiles(folder).Single()))
            {
                Assert.Equal(new Size(width, height), shot.Size);
                // The menu's light backdrop.
                Assert.True(shot.GetPixel(width / 2, height - 1).GetBrightness() > 0.5f);
            }

            Tap(Key.LeftAlt, Key.Return);
            Assert.Equal(1, Globals.P.FullScreen);
            Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, new Size(Game.Instance.ScreenWidth, Game.Instance.ScreenHeight));
            Tap(Key.LeftAlt, Key.Return);
            Assert.Equal(0, Globals.P.FullScreen);
            Assert.Equal(new Size(width, height), new Size(Game.Instance.ScreenWidth, Game.Instance.ScreenHeight));

            // The window resized the way a window manager does; the next shot has its size.
            Resize(900, 650);
            Tap(Key.F9);
            using (Bitmap shot = new Bitmap(Directory.GetFiles(folder).OrderBy(f => f).Last()))
            {
                Assert.Equal(new Size(900, 650), shot.Size);
                Assert.True(shot.GetPixel(899, 649).GetBrightness() > 0.5f);
            }
            Assert.Equal(new Rectangle(0, 0, 900, 650), Game.UI.Rect);
            Resize(width, height);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Resizes SDL's top-level window through the X server and waits for the game to take the
        /// new size from SDL's resize event.
        /// </summary>
        void Resize(int width, int height)
        {
            mGame.Do(() =>
            {
                byte[] info = WMInfo();
                XResizeWindow((IntPtr)BitConverter.ToInt64(info, 8), (IntPtr)BitConverter.ToInt64(info, 48), (uint)width, (uint)height);
            });
            mGame.Until(() => Game.Instance.ScreenWidth == width && Game.Instance.ScreenHeight == height);
            mGame.Ticks(2);
        }

        [Fact]
        public void StatsCallsWriteReadAndClearTheStatisticsFile()
        {
            string file = Path.Combine(mGame.Folder, "Resources/test-stats.bin");
            string before = Game.Instance.DataRecorder.ToString();
            mGame.Do(() => Game.Instance.Lua.DoString("SaveStats(\"Resources/test-stats.bin\")"));
            Assert.True(File.Exists(file));

            mGame.Do(() => Game.Instance.DataRecorder.RecordSeedlingSpawned());
            mGame.Do(() => Game.Instance.Lua.DoString("ClearStats()"));
            Assert.Equal(0, Game.Instance.DataRecorder.Records.mSeedlingsSpawned);

            mGame.Do(() => Game.Instance.Lua.DoString("LoadStats(\"Resources/test-stats.bin\")"));
            Assert.Equal(before, Game.Instance.DataRecorder.ToString());
            File.Delete(file);
        }
    }
}
