/*
 * Runs the game's shell around the per-level simulation. The constructor sets the culture,
 * optional Steam and the SDL/OpenGL window; Go then loads textures, fonts, settings, strings,
 * stats and sound banks, drawing a dotted loading bar between steps, and hands control to the SDL
 * event loop until quit. Each OnTick updates input, audio, Lua mouse hooks, backdrop fading and
 * debug toggles, then runs a three-state machine: Pregen spreads texture generation over frames,
 * Menu draws the front-end backdrop, and Game updates the current ColonyGame and records progress
 * when a level is won. PostPregenerationInit runs once, when the last generator finishes, and
 * builds the sprites, UI skins, tool windows and Lua bindings that later code relies on. The
 * static Draw helpers turn lines, boxes, paths and polygons into textured quads for the shared
 * batcher, all through one set of scratch arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Eufloria.Generation;
using LuaInterface;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Tao.OpenGl;
using Jalromex.Audio;
using Jalromex.Core;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Filing;
using Jalromex.Input;
using Jalromex.Maths;
using Jalromex.UI;
using SteamManaged;

namespace Eufloria{
    /// <summary>
    /// Main creates a single instance, reachable through Instance. Many members are static so that
    /// drawing, input and texture helpers can be called from anywhere without a reference to it.
    /// </summary>
    class Game : Program{
        public Game()
        {
            // With the invariant culture, floats are formatted with a '.' decimal point.
            // LuaMouseUpdate relies on this when it pastes coordinates into Lua source: under a
            // comma culture, 1.5 would become "1,5", which Lua reads as two separate arguments.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // On both platform branches RootDocsDirectory ends up as "Resources/", and
            // SaveSettings prefixes that to the user settings file name.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                RootDocsDirectory = "";
                if(RootDocsDirectory == "")
                {
                    RootDocsDirectory = "Resources/";
                }
                else
                {
                    RootDocsDirectory.Replace('\\', '/');
                    if (!RootDocsDirectory.EndsWith("/"))
                    {
                        RootDocsDirectory += "/";
                    }
                    RootDocsDirectory += "Users";
                    if (!Directory.Exists(RootDocsDirectory))
                    {
                        Directory.CreateDirectory(RootDocsDirectory);

                        mUsers.AddRange(Directory.GetDirectories(RootDocsDirectory, "*.*", SearchOption.TopDirectoryOnly));
                    }

                }
            }
            else
            {
                RootDocsDirectory = "Resources/";
            }

            // Steam support is switched on purely by the presence of steam_api.dll in the working
            // directory. A failed first Init is not fatal, because OnTick keeps retrying while
            // mSteamInitialised is false.
            SteamMode = File.Exists("steam_api.dll");

            if (SteamMode)
            {
                mSteam = new ManagedSteam();
                mSteamInitialised = mSteam.Init();
            }

            // Do some mathsish stuff
            LUT.Init();
            // Sets up the key bindings that TestKeyHeld and TestKeyJustPressed look up by command.
            KeyConfig.Init();

            // Two separate generators are used, so values drawn from GameRandom never advance the
            // LevelRandom sequence, and the reverse also holds.
            GameRandom = new Random();
            LevelRandom = new Random();

            // GL attributes take effect when the video mode creates the context, so the 8-bit
            // stencil request must come before SetVideoMode. DrawAsteroidRock and the DrawEmpire
            // phases write stencil values 1 and 2 into it.
            Video.GLSetAttribute(OpenGLAttr.StencilSize, 8);

            // Lets make sure teh window can't be set to be bigger than the desktop - doesn't seem to work wel
            // even with resizeable windows
            mScreenWidth = Math.Min(mScreenWidth, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width);
            // Keeps the starting window within the desktop working area. For example, the default
            // 1280x720 on a 1024x768 work area becomes 1024x720.
            mScreenHeight = Math.Min(mScreenHeight, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);

            // OnResize passes its resizable flag fourth and its fullscreen flag sixth, so this
            // first mode is windowed and not resizable. Resizing is only allowed once
            // pregeneration sets mReadyToResize.
            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, false, true, false, true, true);
            Video.WindowCaption = Title;
        }

        [STAThread]
        static void Main()
        {
            // The instance is stored before Go runs, because Go and everything it calls reach the
            // game through Game.Instance.
            mInstance = new Game();
            mInstance.Go();
        }

        /// <summary>
        /// Lua's print is bound to this method in PostPregenerationInit, so script output goes to
        /// the in-game console window rather than stdout.
        /// </summary>
        public void Output(object output)
        {
            mConsole.Output(output.ToString());
        }

        /// <summary>
        /// Loads every resource in a fixed order, then blocks inside Events.Run for the game's
        /// whole lifetime. Settings and stats are saved once the loop returns.
        /// </summary>
        private void Go()
        {
            mAchievements = new Achievements();
            mAchievements.Load();

            // Create Textures
            mTextures = new TextureResource[(int)TextureIndex.NumTextures];
            // Creates one placeholder resource per TextureIndex entry, named after the enum
            // member. BuildSprite later hashes that name into the texture handle's CRC, and the
            // CRC is the key the batcher uses.
            for (int i = 0; i < (int)TextureIndex.NumTextures; i++)
            {
                TextureResource res = new TextureResource(((TextureIndex)i).ToString(), 64, 64);
                mTextures[i] = res;
            }

            const int sp_size   = 64;
            const int sp_size_2 = 128;
            const int sp_size_3 = 256;

            // Generators are listed in TextureIndex order, 0 through 12. This matters because the
            // Pregen state labels its progress with (TextureIndex)mGeneratorIndex. Each generator
            // receives its texture slot by ref and fills it over several Iterate calls.
            mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Point], sp_size, sp_size, 255, 1.0f, 1.0f, true, 1.0f, 0.0f));
            mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Spot], sp_size, sp_size, 255, 0.0f, 1.0f, false, 1.0f, 1.0f));
            mPregeneratedAssets.Add(new FilledCircleGenerator(ref mTextures[(int)TextureIndex.Wing], sp_size, sp_size, 23f, 32f, 0.5f, 1f));
            mPregeneratedAssets.Add(new BackgroundGenerator(ref mTextures[(int)TextureIndex.Background], 512, 512));
            mPregeneratedAssets.Add(new PerlinNoiseGenerator(ref mTextures[(int)TextureIndex.Noise], sp_size_3, sp_size_3, 0.3f, 0.7f));
            mPregeneratedAssets.Add(new FilledCircleGenerator(ref mTextures[(int)TextureIndex.CircleFill], sp_size_2, sp_size_2, 56f, sp_size_2 / 2, 1.0f, 1.0f));
            mPregeneratedAssets.Add(new RingGenerator(ref mTextures[(int)TextureIndex.Ring], sp_size_2, sp_size_2, 60f, 4f, 1f, 1f));
            mPregeneratedAssets.Add(new RingGenerator(ref mTextures[(int)TextureIndex.ThickRing], sp_size, sp_size, 23f, 10f, 1f, 1f));
            mPregeneratedAssets.Add(new GlowGenerator(ref mTextures[(int)TextureIndex.Atmosphere], sp_size_3, sp_size_3, 255, 1.0f, 1.0f, false, 1.0f, 1f, 26f));

            const int ui_size_1 = 32;
            const int ui_size_2 = 32;
            const int ui_size_3 = 8;

            // These four rounded-rectangle surfaces become the UI window and button skins in
            // PostPregenerationInit. They differ only in the fifth argument and in colour.
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIWindow], ui_size_1, ui_size_2, ui_size_3, 6, 8, new ColorF(0.15f, 0.15f, 0.15f, 0.95f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButton], ui_size_1, ui_size_2, ui_size_3, 6, 8, new ColorF(1f, 1f, 1f, 0.8f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButtonPressed], ui_size_1, ui_size_2, ui_size_3, 2, 8, new ColorF(1f, 1f, 1f, 1.0f)));
            mPregeneratedAssets.Add(new CurvedRectGenerator(ref mTextures[(int)TextureIndex.UIButtonHighlight], ui_size_1, ui_size_2, ui_size_3, 6, 8, new ColorF(1f, 1f, 1f, 0.9f)));

            // Allow per-frame access to a preallocated pixel texture
            mTextures[(int)TextureIndex.Pixel].Surface = new Surface(3, 1, 32, 255, 255 << 8, 255 << 16, -16777216);
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new System.Drawing.Point(0,0), Color.FromArgb(0, 255, 255, 255));
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new System.Drawing.Point(1,0), Color.FromArgb(255, 255, 255, 255));
            mTextures[(int)TextureIndex.Pixel].Surface.Draw(new System.Drawing.Point(2, 0), Color.FromArgb(0, 255, 255, 255));

            GLSurface.Mode2D = true;

            Font = new BitmapFont(KnownResourceFilename);
            // Every font page blitter, and the batcher's plain and alpha blitters sharing its
            // texture CRC, gets linear filtering with no depth or alpha test. Batched text
            // therefore draws with the same state as direct font prints.
            for (int b = 0; b < Font.NumBlitters; b++)
            {
                TextureHandle handle = Font.GetBlitter(b).TextureHandle;
                Font.GetBlitter(b).GlMagFilter = Gl.GL_LINEAR;
                Font.GetBlitter(b).GlMinFilter = Gl.GL_LINEAR;
                Font.GetBlitter(b).GlDepthTest = false;
                Font.GetBlitter(b).GlAlphaTest = false;
                Font.GetBlitter(b).GlWriteToDepthBuffer = false;

                Batcher.Instance.Blitter(handle.crc).GlMagFilter = Gl.GL_LINEAR;
                Batcher.Instance.Blitter(handle.crc).GlMinFilter = Gl.GL_LINEAR;
                Batcher.Instance.Blitter(handle.crc).GlDepthTest = false;
                Batcher.Instance.Blitter(handle.crc).GlAlphaTest = false;
                Batcher.Instance.Blitter(handle.crc).GlWriteToDepthBuffer = false;
                Batcher.Instance.AlphaBlitter(handle.crc).GlMagFilter = Gl.GL_LINEAR;
                Batcher.Instance.AlphaBlitter(handle.crc).GlMinFilter = Gl.GL_LINEAR;
                Batcher.Instance.AlphaBlitter(handle.crc).GlDepthTest = false;
                Batcher.Instance.AlphaBlitter(handle.crc).GlAlphaTest = false;
            }

            // Registration has to happen before Globals.P is read for the font size just below.
            Globals.Register();
            Font.SetPixelFont(false);
            Font.NormalScale = Globals.P.FontSize;

            // User settings are applied only if the file exists; otherwise the registered values
            // stand.
            if (File.Exists("Resources/user.settings"))
            {
                Vada.Load("Resources/user.settings");
            }

            // The string table must be loaded before the first DrawLoadingScreen, because that
            // method calls GetString("Loading").
            mStrings = new Localisation("Resources/lang.csv");

            mDataRecorder = new GameDataRecorder();
            // The same stats file is written back by SaveSettings on exit.
            mDataRecorder.Load("Resources/stats.bin");

            // Go calls this twelve times in all, which matches the twelve dots DrawLoadingScreen
            // draws. Each call lights one more dot.
            DrawLoadingScreen();

            // ReloadDefaults reads Globals.P.ClassicSettings. Loading user.settings first lets the
            // user's choice pick which defaults file is used.
            ReloadDefaults();

            DrawLoadingScreen();

            mToolTipDelay = Globals.P.ToolTipWait;
            mSoundManager.Volume = 1.0f;

            // The mixer is initialised before the music player and the sound banks that play
            // through it.
            Mixer.Initialize();

            DrawLoadingScreen();


            mMusicPlayer = new EufloriaMusicPlayer();
            DrawLoadingScreen();

            // Load in Satellite loop sounds
            int numloops = 0;
            while (File.Exists("Resources/Asteroid_" + numloops.ToString("00") + ".ogg"))
            {
                numloops++;
            }

            // The bank is created with the counted size. The second pass then adds the same files
            // under the keys loop0 to loop(count-1).
            mSatelliteLoopsBank = mSoundManager.CreateNewSoundBank("sats", numloops);
            numloops = 0;
            while (File.Exists("Resources/Asteroid_" + numloops.ToString("00") + ".ogg"))
            {
                mSatelliteLoopsBank.AddSound("Resources/Asteroid_" + numloops.ToString("00") + ".ogg", "loop" + numloops);
                numloops++;
            }
            mSatelliteLoopsBank.Load();

            DrawLoadingScreen();


            // Load in tree sounds
            mTreeSounds = mSoundManager.CreateNewSoundBank("trees", 20);
            mTreeSounds.AddSound("Resources/tree grow 1.ogg", "tree0");
            mTreeSounds.AddSound("Resources/tree grow 2.ogg", "tree1");
            mTreeSounds.AddSound("Resources/tree grow 3.ogg", "tree2");
            mTreeSounds.AddSound("Resources/tree grow 4.ogg", "tree3");
            mTreeSounds.AddSound("Resources/tree grow 5.ogg", "tree4");
            mTreeSounds.AddSound("Resources/growing_sound_norm_low.ogg", "plant");
            mTreeSounds.AddSound("Resources/tree loss.ogg", "lose");
            mTreeSounds.AddSound("Resources/b010_Enhance_DefenseTrees.ogg", "enhdef");
            mTreeSounds.AddSound("Resources/b010_Enhance_DysonTrees.ogg", "enhdys");
            mTreeSounds.AddSound("Resources/021_TreeDeath_01.ogg", "death1");
            mTreeSounds.AddSound("Resources/021_TreeDeath_02.ogg", "death2");
            mTreeSounds.AddSound("Resources/b002_Seedling_Dive0.ogg", "plant0");
            mTreeSounds.AddSound("Resources/b002_Seedling_Dive1.ogg", "plant1");
            mTreeSounds.AddSound("Resources/b002_Seedling_Dive2.ogg", "plant2");
            mTreeSounds.AddSound("Resources/b002_Seedling_Dive3.ogg", "plant3");
            mTreeSounds.Load();

            DrawLoadingScreen();

            // Load in Fight sounds
            mFightSounds = mSoundManager.CreateNewSoundBank("fight", 20);
            mFightSounds.AddSound("Resources/enemyimpact1.ogg", "fight0");
            mFightSounds.AddSound("Resources/enemyimpact2.ogg", "fight1");
            mFightSounds.AddSound("Resources/enemyimpact3.ogg", "fight2");
            mFightSounds.AddSound("Resources/Enhanced_enemyimpact1.ogg", "efight0");
            mFightSounds.AddSound("Resources/Enhanced_enemyimpact2.ogg", "efight1");
            mFightSounds.AddSound("Resources/Enhanced_enemyimpact3.ogg", "efight2");
            mFightSounds.AddSound("Resources/seed impact.ogg", "death");
            mFightSounds.AddSound("Resources/012_CoreSap.ogg", "core1");
            mFightSounds.AddSound("Resources/040_CoreSap.ogg", "core2");
            mFightSounds.Load();

            DrawLoadingScreen();

            // Load in launch sounds
            mLaunchSounds = mSoundManager.CreateNewSoundBank("launch", 20);
            mLaunchSounds.AddSound("Resources/Explode_1.ogg", "missile_explode");
            mLaunchSounds.AddSound("Resources/Launch_1.ogg", "missile_launch");
            mLaunchSounds.AddSound("Resources/LaserMine_Explode.ogg", "mine_explode");
            mLaunchSounds.Load();

            DrawLoadingScreen();

            // Load send sound
            mSendSounds = mSoundManager.CreateNewSoundBank("send", 1);
            mSendSounds.AddSound("Resources/send.ogg", "send");
            mSendSounds.Load();

            // Load hum sound
            mHumSound = mSoundManager.CreateNewSoundBank("hum", 1);
            mHumSound.AddSound("Resources/Galactic_Humm.ogg", "hum");
            mHumSound.Load();

            DrawLoadingScreen();

            mFlowerSounds = mSoundManager.CreateNewSoundBank("flowers", 20);
            mFlowerSounds.AddSound("Resources/travelling flower (loop).ogg", "flower");
            mFlowerSounds.AddSound("Resources/travelling_Enemy_flower (loop).ogg", "eflower");
            mFlowerSounds.AddSound("Resources/travelling_enemy_mine.ogg", "emine");
            mFlowerSounds.AddSound("Resources/travelling_mine.ogg", "mine");
            mFlowerSounds.AddSound("Resources/MineAttackLoop.ogg", "minelaser");
            mFlowerSounds.AddSound("Resources/029_Pluck_LaserPod.ogg", "pluckmine");
            mFlowerSounds.AddSound("Resources/b002_Pluck_Flower.ogg", "pluckflower");
            mFlowerSounds.Load();

            DrawLoadingScreen();

            mMiscSounds = mSoundManager.CreateNewSoundBank("misc", 10);
            mMiscSounds.AddSound("Resources/049_Level_Lose.ogg", "lose");
            mMiscSounds.AddSound("Resources/049_Level_Win.ogg", "win");
            mMiscSounds.AddSound("Resources/049_LevelWin_DarkMatterMode.ogg", "windark");
            mMiscSounds.AddSound("Resources/b002_LevelWin_SkirmishMode.ogg", "winarena");
            mMiscSounds.AddSound("Resources/b006_PlaySkirmishMode.ogg", "playarena");
            mMiscSounds.AddSound("Resources/b007_Play_DarkMatter.ogg", "playdark");
            mMiscSounds.AddSound("Resources/b008_LevelWin_StoryMode.ogg", "winstory");
            mMiscSounds.AddSound("Resources/b008_Close_Application.ogg", "quit");
            mMiscSounds.AddSound("Resources/b009_PlayStoryMode.ogg", "playstory");
            mMiscSounds.Load();

            DrawLoadingScreen();


            // Caches the batcher singleton in the static field the Draw helpers use. They must not
            // run before this assignment.
            mBatcher = Batcher.Instance;

            Window.TitleBarSize = 24;

            // The root UI covers the whole window. OnSetVideoMode keeps its rectangle matching the
            // screen after each mode change.
            mUI = new Jalromex.UI.UI(new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight), Font);
            mUI.GeneralElementSize = 16;

            UI.SoundManager = mSoundManager;

            DrawLoadingScreen();

            // Hooks the SDL events. OnTick does all per-frame work, and Quit ends the loop that
            // Events.Run starts.
            Events.Quit += new EventHandler<QuitEventArgs>(Quit);
            Events.Tick += new EventHandler<TickEventArgs>(OnTick);
            Events.VideoResize += this.OnResize;
            Events.KeyboardDown += this.OnKeyboardDown;
            Events.KeyboardUp += this.OnKeyboardUp;

            // Both the reported and the target frame rate are set to 60.
            Events.Fps = 60;
            Events.TargetFps = 60;

            // Blocks here, dispatching ticks, until Quit calls Events.QuitApplication.
            Events.Run();

            // Reached on every exit through the event loop, so settings and stats are written even
            // when the player quits from a dialog.
            SaveSettings();

            Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        }

        /// <summary>
        /// Loads DefaultClassic.xml when ClassicSettings is 1, otherwise Default.xml, each only if
        /// the file exists. In classic mode with no classic file, nothing is loaded; it does not
        /// fall back to Default.xml. LoadAndPlayLevel calls this before every level.
        /// </summary>
        public void ReloadDefaults()
        {
            if (Globals.P.ClassicSettings == 1)
            {
                if (File.Exists("Resources/DefaultClassic.xml"))
                {
                    Vada.Load("Resources/DefaultClassic.xml");
                }
            }
            else if (File.Exists("Resources/Default.xml"))
            {
                Vada.Load("Resources/Default.xml");
            }
        }

        /// <summary>
        /// The settings path is built from RootDocsDirectory, which the constructor sets to
        /// "Resources/". That makes it the same user.settings file Go loads at start; stats go to
        /// the fixed stats.bin path.
        /// </summary>
        public void SaveSettings()
        {
            string user = RootDocsDirectory + "user.settings";
            Vada.Save(Globals.P.Dir, user);
            mDataRecorder.Save("Resources/stats.bin");
        }

        /// <summary>
        /// Exposed to Lua as SaveStats; the script chooses the file name.
        /// </summary>
        public void SaveStats(string filename)
        {
            mDataRecorder.Save(filename);
        }

        /// <summary>
        /// Exposed to Lua as LoadStats; this replaces the recorder's data with the file's contents.
        /// </summary>
        public void LoadStats(string filename)
        {
            mDataRecorder.Load(filename);
        }

        /// <summary>
        /// Replaces the recorder with an empty one. The old data still remains on disk until the
        /// next SaveSettings overwrites stats.bin.
        /// </summary>
        public void ClearStats()
        {
            mDataRecorder = new GameDataRecorder();
        }

        /// <summary>
        /// Draws one frame of the loading screen and swaps buffers straight away, since the event
        /// loop is not running yet. The second line holds twelve dots: the first mLoadCounter are
        /// printed in light blue, and the rest follow an inline colour-formatting token. On the
        /// third call, for example, two dots are lit and ten follow the token.
        /// </summary>
        private void DrawLoadingScreen()
        {
            ColorF col = Game.Instance.BackdropColour;
            Gl.glClearColor(col.R, col.G, col.B, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            string m = GetString("Loading");

            float scale = 2.0f;
            int w = Font.GetStringWidth(m, scale);

            // Centred horizontally: the x position is half the width left over after the string.
            Font.PrintString(m, (mScreenWidth - w) / 2, mScreenHeight / 2, Color.Black, false, scale, false);

            m = "";
            for (int i = 0; i < mLoadCounter; i++)
            {
                m += ".";
            }
            m += "{c000000}";
            for (int i = mLoadCounter; i < 12; i++)
            {
                m += ".";
            }

            scale = 2.0f;
            // The width is measured without formatting, so the colour token does not count towards
            // the centring.
            w = Font.GetStringWidthNoFormatting(m, scale);
            Font.PrintString(m, (mScreenWidth - w) / 2, (int)(mScreenHeight / 2 + (Font.LineHeight * scale)), Color.LightBlue, false, scale, false);

            // Advances the bar for the next call; it is never reset.
            mLoadCounter++;

            Video.GLSwapBuffers();
        }

        private void OnKeyboardDown(object sender, KeyboardEventArgs args)
        {
        }

        private void OnKeyboardUp(object sender, KeyboardEventArgs args)
        {
        }

        /// <summary>
        /// Clamps the new size to at least 800x600 and at most the desktop working area, then
        /// rebuilds the video mode. In fullscreen the window cannot be resizable; in windowed mode
        /// it is resizable only after pregeneration.
        /// </summary>
        public void OnResize(object sender, VideoResizeEventArgs args)
        {
            mScreenWidth = Math.Max(MinScreenWidth, args.Width);
            mScreenHeight = Math.Max(MinScreenHeight, args.Height);

            // Clamp to screen at max - couldn't get this to work
            mScreenWidth = Math.Min(mScreenWidth, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width);
            mScreenHeight = Math.Min(mScreenHeight, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);

            bool fs = Globals.P.FullScreen != 0;
            bool rz = mReadyToResize;

            if (fs)
            {
                rz = false;
            }
            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, rz, true, fs, true, true);

            // In fullscreen the driver may choose a different size, so the actual surface size
            // replaces the requested one.
            if (fs)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }

            Video.WindowCaption = Title;
            Jalromex.Drawing.GLSurface.Mode2D = true;

            // The base class reacts to the new mode first; then this class re-lays out the UI and
            // the open windows.
            Program.OnVideoResize();

            OnSetVideoMode();
        }

        /// <summary>
        /// Resizes the root UI to the screen and centres the options window. For example, a 400x300
        /// window on a 1280x720 screen goes to (440, 210). The level's info box is updated with a
        /// zero time step so it re-lays out without advancing time.
        /// </summary>
        public void OnSetVideoMode()
        {
            mUI.Rect = new Rectangle(0, 0, mScreenWidth, mScreenHeight);

            if (Game.Instance.OptionsWindow != null)
            {
                Game.Instance.OptionsWindow.X = mScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
                Game.Instance.OptionsWindow.Y = mScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
            }

            if (Game.Instance.ColonyGame != null)
            {
                Game.Instance.ColonyGame.InfoBox.Update(0.0f);
            }
        }

        /// <summary>
        /// Console here is the static ConsoleWindow property, not System.Console. While the console
        /// is shown, every command reports not held, so typing never triggers game keys. Because
        /// Console.Hidden is read, callers must wait until PostPregenerationInit has created the
        /// console.
        /// </summary>
        public bool TestKeyHeld(KeyConfig.Keys command)
        {
            if (!Console.Hidden) return false;
            return Keys.KeyHeld(KeyConfig.GetKey(command));
        }

        public bool TestKeyJustPressed(KeyConfig.Keys command)
        {
            if (!Console.Hidden) return false;
            return Keys.KeyJustPressed(KeyConfig.GetKey(command));
        }

        /// <summary>
        /// mQuit is set first so any later OnTick returns at once. Music, the main menu and Steam
        /// are shut down, Steam's reference is cleared so a second call skips it, and finally
        /// QuitApplication ends Events.Run.
        /// </summary>
        public void Quit()
        {
            mQuit = true;

            mMusicPlayer.Kill();
            if (mFrontEnd != null && mFrontEnd.MainMenu != null)
            {
                mFrontEnd.MainMenu.Kill();
            }

            if (SteamMode && mSteam != null)
            {
                mSteam.Shutdown();
                mSteam = null;
            }

            Events.QuitApplication();
        }

        /// <summary>
        /// Handler for the window's close event; it takes the same path as a quit from inside the
        /// game.
        /// </summary>
        private void Quit(object sender, QuitEventArgs e)
        {
            Quit();
        }

        public static string Title
        {
            get
            {
                return "Eufloria";
            }
        }

        public bool Quitting
        {
            get { return mQuit; }
        }

        /// <summary>
        /// Steam is null when steam_api.dll is absent or after Quit has shut it down.
        /// </summary>
        public SteamManaged.ManagedSteam Steam
        {
            get
            {
                return mSteam;
            }
            set
            {
                mSteam = value;
            }
        }

        /// <summary>
        /// The per-frame driver. It updates input, runs shared per-frame systems, handles debug and
        /// dialog state, draws the current state, and finally draws UI, tooltip and fader on top
        /// before swapping buffers. Its step order matters, because later steps read the input and
        /// UI results of earlier ones.
        /// </summary>
        private void OnTick(object sender, TickEventArgs args)
        {
            // After Quit, no further ticks update or render anything.
            if (mQuit)
            {
                return;
            }

            // Stored so other code can read this tick's timing through the static TickArgs
            // property.
            mTickArgs = args;

            // The input recorders are updated before anything else, so every just-pressed and
            // just-released check later in this tick sees the same frame's state.
            mMouse.Update();
            mKeyboard.Update();

            HandleScreenshots();

            AudioUpdate();

            LuaMouseUpdate();

            // BGFade is the fraction of the remaining gap closed each tick. With 0.1, current 0
            // and target 1, the backdrop goes 0.1, 0.19, 0.271 and so on, easing towards the
            // target.
            float fadeScale = Globals.P.BGFade;
            ColorF cs = TargetBackdropColour;

            if (ColonyGame != null)
            {
                // Dark-mode levels override the target RGB with a fixed dark red, (30/255, 0, 0),
                // and keep the target's alpha.
                if (ColonyGame.LevelType == LevelType.DarkMode)
                {
                    cs.R = 30.0f / 255;
                    cs.G = 0.0f;
                    cs.B = 0.0f;
                }
            }

            BackdropColour += (cs - BackdropColour) * fadeScale;

            // secs is this tick's length in seconds; time is the same in milliseconds, used as the
            // Pregen work budget.
            float secs = args.SecondsElapsed;
            float time = secs * 1000.0f;

            // Until Steam initialises, Init is retried every 5 seconds, counted down by tick time.
            // After that, RunFrame is pumped once per tick.
            if (SteamMode)
            {
                if (!mSteamInitialised)
                {
                    mSteamInitTimer -= secs;
                    if (mSteamInitTimer < 0.0f)
                    {
                        mSteamInitTimer = 5.0f;
                        mSteamInitialised = mSteam.Init();
                    }
                }
                else
                {
                    mSteam.RunFrame();
                }
            }

            if(mAchievements != null)
            {
                mAchievements.Update();
            }

            // Alt+Enter works only after pregeneration. It only flips the stored FullScreen
            // setting; this method does not call SetFullScreen.
            if (mReadyToResize)
            {
                if (mKeyboard.KeyHeld(Key.RightAlt) || mKeyboard.KeyHeld(Key.LeftAlt))
                {
                    if (mKeyboard.KeyJustPressed(Key.Return))
                    {
                        ToggleFullScreen();
                    }
                }
            }

            mFader.Update(secs);

            // Ctrl+D toggles DebugMenusEnabled, which gates the F2, F3, F5, F6 and F11 keys below.
            if (Keys.KeyHeld(Key.LeftControl) || Keys.KeyHeld(Key.RightControl))
            {
                if (Keys.KeyJustPressed(Key.D))
                {
                    DebugMenusEnabled = !DebugMenusEnabled;
                }
            }

            // The backquote key toggles the console and brings it to the front when shown. The
            // null check covers ticks before PostPregenerationInit has created it.
            if (Keys.KeyJustPressed(Key.BackQuote))
            {
                if (mConsole != null)
                {
                    if (mConsole.Hidden)
                    {
                        mConsole.Show();
                        mUI.MoveWindowToTop(mConsole);
                    }
                    else
                    {
                        mConsole.Hide();
                    }
                }
            }

            if (DebugMenusEnabled)
            {
                if (Keys.KeyJustPressed(Key.F2))
                {
                    // F2, F3 and F5 each toggle a debug window created in PostPregenerationInit.
                    // Showing one also moves it above the other windows.
                    if (mVarDirNew.Hidden)
                    {
                        mVarDirNew.Show();
                        mUI.MoveWindowToTop(mVarDirNew);
                    }
                    else
                    {
                        mVarDirNew.Hide();
                    }
                }

                if (Keys.KeyJustPressed(Key.F3))
                {
                    if (mGraphWindow.Hidden)
                    {
                        mGraphWindow.Show();
                        mUI.MoveWindowToTop(mGraphWindow);
                    }
                    else
                    {
                        mGraphWindow.Hide();
                    }
                }

                if (Keys.KeyJustPressed(Key.F5))
                {
                    if (mEntityRenderWindow.Hidden)
                    {
                        mEntityRenderWindow.Show();
                        mUI.MoveWindowToTop(mEntityRenderWindow);
                    }
                    else
                    {
                        mEntityRenderWindow.Hide();
                    }
                }

                if (Keys.KeyJustPressed(Key.F6))
                {
                    // Only one Data Window is added: the UI is searched by that window name before
                    // another is created.
                    if (!mUI.ContainsWindow("Data Window"))
                    {
                        mUI.AddWindow(new DataWindow(mUI, null, new Rectangle(100, 100, 500, 500)));
                    }
                }

                if (Keys.KeyJustPressed(Key.F11))
                {
                    // F11 flips the profiler flag.
                    mUseProfiler = !mUseProfiler;
                }
            }

            UIInput = false;
            bool clickedOnUI = false;
            // A true result means the UI took this frame's input. UIInput tells game code to
            // ignore the mouse, and clickedOnUI pauses the menu's attract countdown.
            if (mUI.Update(Keys, Mouse))
            {
                UIInput = true;
                clickedOnUI = true;
            }

            // The tooltip delay is re-read from Globals every tick, so a value set through
            // UIToolTipDelay lasts only until the next tick.
            mToolTipDelay = Globals.P.ToolTipWait;

            if (mReallyQuit != null)
            {
                if (mReallyQuit.Result == Dialog.DialogResult.OK)
                {
                    // On OK the game quits and the tick returns at once, so this frame is neither
                    // rendered nor swapped.
                    this.Quit();
                    UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                    return;
                }
                else if (mReallyQuit.Result == Dialog.DialogResult.Cancel)
                {
                    UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
            }

            if (mGeneralDialog != null)
            {
                // Any finished result, OK or Cancel, removes the general dialog.
                if (mGeneralDialog.Result != Dialog.DialogResult.NotFinished)
                {
                    UI.RemoveWindow(mGeneralDialog);
                    mGeneralDialog = null;
                }
            }

            // Pregen, Menu and Game each clear and draw their own frame. UI, tooltip and fader are
            // drawn after the switch for every state.
            switch (mState)
            {
                case State.Pregen:
                    {
                        ColorF col = Game.Instance.BackdropColour;
                        Gl.glClearColor(col.R, col.G, col.B, 1);
                        Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                        Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

                        // Sets a pixel-space projection with (0,0) at the top left and y growing
                        // downward: bottom is the screen height and top is 0. It is pushed so it
                        // can be popped at the end of this case.
                        Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
                        Gl.glMatrixMode(Gl.GL_MODELVIEW);    // Select The Modelview Matrix
                        Gl.glLoadIdentity();                    // Reset The Modelview Matrix

                        Gl.glMatrixMode(Gl.GL_PROJECTION);                // Select The Projection Matrix
                        Gl.glPushMatrix();
                        Gl.glLoadIdentity();                // Reset The Projection Matrix
                        Gl.glOrtho(0.0, (double)Game.Instance.ScreenWidth, (double)Game.Instance.ScreenHeight, 0.0, 100, -100);

                        // Iterates the current generator until it finishes or the time spent
                        // exceeds the budget. The timer's duration divided by 1,000,000 is
                        // compared with time, the last frame's length in milliseconds. At 60 fps
                        // that is about 16.7, and at least one Iterate runs per tick.
                        PrecisionTimer pr = new PrecisionTimer();
                        pr.Start();

                        bool goOn = true;
                        Generator g = mPregeneratedAssets[mGeneratorIndex];
                        while (goOn)
                        {
                            g.Iterate();
                            if (g.Completed)
                            {
                                break;
                            }
                            pr.Stop();
                            double duration = pr.Duration(1);
                            double ms = duration / 1000000d;
                            if (ms > time)
                            {
                                break;
                            }
                        }
                        // Moves to the next generator only when this one has completed. An
                        // unfinished generator resumes on the next tick.
                        if (g.Completed == true)
                        {
                            mGeneratorIndex++;
                        }

                        if (mGeneratorIndex >= mPregeneratedAssets.Count)
                        {
                            goOn = false;
                            // Runs once, after the last generator. Sprites, windows and Lua
                            // bindings are built before the FrontEnd exists, and mFrontEnd is
                            // assigned before GoToMainMenu calls Enter on it.
                            PostPregenerationInit();

                            mFrontEnd = new FrontEnd();
                            GoToMainMenu();

                            // GoToMainMenu has already switched state to Menu. The index is pulled
                            // back onto the last generator so the progress label just below still
                            // names a valid entry.
                            mGeneratorIndex = mPregeneratedAssets.Count - 1;
                        }

                        int prog = (int)(g.ProportionDone * 100f);

                        // The message arguments are the percentage, the quoted texture name, the
                        // 1-based index and the total. For example, working on Noise (index 4)
                        // gives "5" of "13".
                        string n = String.Format(GetString("GenerateAsset"), prog, "\"" + ((TextureIndex)mGeneratorIndex).ToString() + '"', mGeneratorIndex + 1, mPregeneratedAssets.Count);
                        int w = Font.GetStringWidth(n, 1.0f);
                        Font.PrintString(n, (mScreenWidth - w) / 2, mScreenHeight / 2, Color.Black, false, 1.0f, true);

                        mBatcher.Flush();
                        Jalromex.Debugging.VectorRenderer.Render();

                        // Pops the projection pushed at the start of this case.
                        Gl.glPopMatrix();
                    }
                    break;


                case State.Menu:
                    {
                        ColorF col = Game.Instance.BackdropColour;
                        
                        Gl.glClearColor(col.R, col.G, col.B, 1);
                        Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                        Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

                        Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
                        Gl.glMatrixMode(Gl.GL_MODELVIEW);    // Select The Modelview Matrix
                        Gl.glLoadIdentity();                    // Reset The Modelview Matrix

                        Gl.glMatrixMode(Gl.GL_PROJECTION);                // Select The Projection Matrix
                        Gl.glLoadIdentity();                // Reset The Projection Matrix
                        Gl.glOrtho(0.0, (double)Game.Instance.ScreenWidth, (double)Game.Instance.ScreenHeight, 0.0, 100, -100);

                        // Any mouse click restarts the attract-mode countdown and leaves attract
                        // mode.
                        if (mMouse.LButtonJustPressed || mMouse.RButtonJustPressed)
                        {
                            mAttractModeTimer = mAttractModeTimerDelay;
                            mAttractMode = false;
                        }

                        // The countdown runs only when the UI did not take the click, attract mode
                        // is off, time remains, and UseAttractMode allows it.
                        if (!clickedOnUI && !mAttractMode && mAttractModeTimer > 0.0f && UseAttractMode)
                        {
                            mAttractModeTimer -= secs;
                            if (mAttractModeTimer < 0.0f)
                            {
                                mAttractMode = true;

                                // the show must go on
                                int l = GameRandom.Next(25) + 1;
                                LoadAndPlayLevel(LevelType.Campaign, l, "Level_" + l.ToString("00"), true);
                            }
                        }

                        Jalromex.Drawing.GLSprite backSprite = Game.GetSprite(TextureIndex.Background);
                        if (backSprite != null)
                        {
                            Gl.glDisable(Gl.GL_ALPHA_TEST);
                            // The 512x512 background texture is stretched over the whole screen.
                            // Its alpha comes from the backdrop colour's alpha byte, so
                            // SetVignetteAlpha controls its strength.
                            backSprite.Draw(new Rectangle(0, 0, 512, 512), new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight), Color.FromArgb(Game.Instance.VignetteAlphaAsByte, 255, 255, 255));
                        }
                        Jalromex.Drawing.Batcher.Instance.Flush();
                    }
                    break;

                case State.Game:
                    // A true return means the level has ended, won or lost. A losing level skips
                    // the progress block and goes straight to shutdown.
                    if (mGame.Update(secs))
                    {
                        if (mGame.Win)
                        {

                            switch (mGame.LevelType)
                            {
                                case LevelType.Arena:
                                    {
                                        // Level indices are 1-based, so level N sets bit N-1.
                                        // Winning arena 3, for example, ORs in 4.
                                        int mask = Globals.P.ArenaCompleteMask;
                                        mask |= 1 << (mGame.LevelIndex - 1);
                                        Globals.P.ArenaCompleteMask = mask;
                                    }

                                    break;

                                case LevelType.DarkMode:
                                    {
                                        // Dark-mode levels use their own mask and progress value,
                                        // and their stats are recorded with the dark-mode flag set
                                        // to true.
                                        int mask = Globals.P.LevelCompleteMask2;
                                        mask |= 1 << (mGame.LevelIndex - 1);
                                        Globals.P.LevelCompleteMask2 = mask;

                                        if (mGame.LevelIndex > Globals.P.LevelProgress2)
                                        {
                                            Globals.P.LevelProgress2 = mGame.LevelIndex;
                                        }

                                        Instance.DataRecorder.RecordLevelCompleted(mGame.LevelIndex - 1, true);
                                        Instance.DataRecorder.RecordLevelTime(mGame.LevelIndex - 1, true, mGame.Time);

                                        // Check all done...
                                        bool done = true;
                                        // The dark-mode set counts as complete when bits 3 to 24
                                        // (levels 4 to 25) are all set. Bits 0 to 2 are not
                                        // checked.
                                        for (int i = 0; i < 25; i++)
                                        {
                                            if (i > 2 && (Globals.P.LevelCompleteMask2 & (1 << i)) == 0)
                                            {
                                                done = false;
                                            }
                                        }

                                        if (done)
                                        {
                                            Instance.DataRecorder.RecordDMMCompleted();
                                        }
                                    }

                                    break;

                                case LevelType.Campaign:
                                    {
                                        // Campaign win: sets bit LevelIndex-1 and raises
                                        // LevelProgress to the highest level won. Level 14, for
                                        // example, sets bit 13 (8192).
                                        int mask = Globals.P.LevelCompleteMask;
                                        mask |= 1 << (mGame.LevelIndex - 1);
                                        Globals.P.LevelCompleteMask = mask;

                                        if (mGame.LevelIndex > Globals.P.LevelProgress)
                                        {
                                            Globals.P.LevelProgress = mGame.LevelIndex;
                                        }
                                    }

                                    Instance.DataRecorder.RecordLevelCompleted(mGame.LevelIndex - 1, false);
                                    Instance.DataRecorder.RecordLevelTime(mGame.LevelIndex - 1, false, mGame.Time);

                                    // Check all done...
                                    bool done2 = true;
                                    // The campaign counts as complete only when all 25 bits, 0 to
                                    // 24, are set.
                                    for (int i = 0; i < 25; i++)
                                    {
                                        if ((Globals.P.LevelCompleteMask & (1 << i)) == 0)
                                        {
                                            done2 = false;
                                        }
                                    }

                                    if (done2)
                                    {
                                        Instance.DataRecorder.RecordGameCompleted();
                                    }

                                    // Winning certain campaign levels unlocks arena maps. Levels
                                    // 14, 16, 17, 20, 21, 22, 23 and 24 unlock arenas 1 to 8 in
                                    // that order.
                                    switch (mGame.LevelIndex)
                                    {
                                        case 14:
                                            UnlockArenaLevel(1);
                                            break;
                                        case 16:
                                            UnlockArenaLevel(2);
                                            break;
                                        case 17:
                                            UnlockArenaLevel(3);
                                            break;
                                        case 20:
                                            UnlockArenaLevel(4);
                                            break;
                                        case 21:
                                            UnlockArenaLevel(5);
                                            break;
                                        case 22:
                                            UnlockArenaLevel(6);
                                            break;
                                        case 23:
                                            UnlockArenaLevel(7);
                                            break;
                                        case 24:
                                            UnlockArenaLevel(8);
                                            break;
                                    }


                                    break;

                                default:
                                    break;
                            }

                        }

                        // Progress is saved before the level shuts down. GoToMainMenu runs before
                        // mGame is cleared, and the looping level sounds then fade out with an
                        // argument of 1000.
                        SaveSettings();
                        mGame.Shutdown();
                        GoToMainMenu();
                        mGame = null;

                        mSatelliteLoopsBank.FadeOutAll(1000);
                        mFlowerSounds.FadeOutAll(1000);
                        mHumSound.FadeOutAll(1000);
                    }
                    else
                    {
                        // The game renders only on ticks where it has not ended. On the ending
                        // tick the frame shows only the UI pass below.
                        mGame.Render();
                    }
                    break;
            }

            // Common overlay pass for every state. It sets the same top-left pixel projection
            // again, pushed here and popped before the swap.
            Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);    // Select The Modelview Matrix
            Gl.glLoadIdentity();                    // Reset The Modelview Matrix

            Gl.glMatrixMode(Gl.GL_PROJECTION);                // Select The Projection Matrix
            Gl.glPushMatrix();
            Gl.glLoadIdentity();                // Reset The Projection Matrix
            Gl.glOrtho(0.0, (double)Game.Instance.ScreenWidth, (double)Game.Instance.ScreenHeight, 0.0, 100, -100);

            mUI.Draw();

            // tool tips
            mToolTipTimer += secs;
            Vector2i e = Mouse.Movement;
            if ((e.X != 0 || Mouse.Movement.Y != 0))
            {
                mToolTipTimer = 0.0f;
            }
            if (UI.Tooltip != null && UI.Tooltip != "")
            {
                if (mToolTipTimer > mToolTipDelay && mToolTipDelay > 0.0f)
                {
                    string s = UI.Tooltip;
                    // Placed 5 pixels left of and 15 above the pointer, and shifted left if the
                    // box would pass the right edge. Width is the text width plus 8.
                    int mx = Mouse.X - 5;
                    int my = Mouse.Y - 15;
                    float scale = 1.5f;
                    int w = Font.GetStringWidth(s, scale) + 8;

                    if (mx + w > Game.Instance.ScreenWidth)
                    {
                        mx = Game.Instance.ScreenWidth - w;
                    }

                    // The box is flushed before the text is printed, so the text draws on top of
                    // it.
                    Game.DrawBox(Game.TextureIndex.UIWindow, 4, new RectangleF(mx, my, w, Font.LineHeight * scale), new ColorF(1.0f, 1.0f, 1.0f, 1.0f));
                    Jalromex.Drawing.Batcher.Instance.Flush();

                    Font.PrintString(s, mx, my, Color.White, true, scale);
                }
            }

            // Flush all the sprites
            Jalromex.Drawing.Batcher.Instance.Flush();

            Jalromex.Drawing.Batcher.Instance.Flush();

            // The fader draws after the UI, so fades cover the whole frame including windows.
            mFader.Render();

            // Pops the projection pushed for this overlay pass.
            Gl.glPopMatrix();

            Video.GLSwapBuffers();
        }

        /// <summary>
        /// Forwards mouse button edges to optional Lua globals. The Screen handlers get screen
        /// pixels every time; the world handlers are called only while a level is initialised, with
        /// the camera's mouse world position. The "~= nil" guards make every handler optional for a
        /// script.
        /// </summary>
        private void LuaMouseUpdate()
        {
            if (Lua == null)
            {
                return;
            }

            Vector3f pos = new Vector3f();
            bool picked = false;
            if (mGame != null && mGame.Initialised)
            {
                pos = mGame.Camera.GetMouseWorldPos();
                picked = true;
            }

            if (mMouse.LButtonJustPressed)
            {
                Lua.DoString("if OnMouseLeftDownScreen ~= nil then OnMouseLeftDownScreen(" + Mouse.X + "," + Mouse.Y + ") end");
                if (picked)
                {
                    Lua.DoString("if OnMouseLeftDown ~= nil then OnMouseLeftDown(" + pos.X + "," + pos.Y + ") end");

                }
            }
            if (mMouse.RButtonJustPressed)
            {
                Lua.DoString("if OnMouseRightDownScreen ~= nil then OnMouseRightDownScreen(" + Mouse.X + "," + Mouse.Y + ") end");
                if (picked)
                {
                    Lua.DoString("if OnMouseRightDown ~= nil then OnMouseRightDown(" + pos.X + "," + pos.Y + ") end");
                }
            }
            if (mMouse.LButtonJustReleased)
            {
                Lua.DoString("if OnMouseLeftUpScreen ~= nil then OnMouseLeftUpScreen(" + Mouse.X + "," + Mouse.Y + ") end");
                if (picked)
                {
                    Lua.DoString("if OnMouseLeftUp ~= nil then OnMouseLeftUp(" + pos.X + "," + pos.Y + ") end");
                }
            }
            if (mMouse.RButtonJustReleased)
            {
                Lua.DoString("if OnMouseRightUpScreen ~= nil then OnMouseRightUpScreen(" + Mouse.X + "," + Mouse.Y + ") end");
                if (picked)
                {
                    Lua.DoString("if OnMouseRightUp ~= nil then OnMouseRightUp(" + pos.X + "," + pos.Y + ") end");
                }
            }
        }

        private void HandleScreenshots()
        {
            if (Keys.KeyJustPressed(Key.F9))
            {
                // Screenshots are named year-month-day followed by a four-digit counter, one more
                // than the number of files already matching that day. With no files, the counter
                // is 0001; with two files, it is 0003.
                string date = DateTime.Today.Year.ToString() + "-" + DateTime.Today.Month.ToString("00") + "-" + DateTime.Today.Day.ToString("00");

                if (!Directory.Exists("Screenshots"))
                {
                    Directory.CreateDirectory("Screenshots");
                }

                string[] files = Directory.GetFiles("Screenshots", date + "*.*");
                int d = 0;
                if (files != null)
                {
                    d = files.Length + 1;
                }

                date = date + "-" + d.ToString("0000");

                // take a screenshot
                Surface s = new Surface(Video.Screen.Width, Video.Screen.Height);
                s.Lock();
                // Reads the back buffer as BGRA bytes straight into the locked surface. GL rows
                // start at the bottom, so the image is then flipped vertically before saving.
                Gl.glReadPixels(0, 0, Video.Screen.Width, Video.Screen.Height, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, s.Pixels);
                s.Unlock();
                s = s.CreateFlippedVerticalSurface();
                Bitmap image = s.Bitmap;

                // Saves a quality-100 JPEG when a JPEG codec is found; otherwise the surface is
                // written as a BMP.
                System.Drawing.Imaging.ImageCodecInfo jpgEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
                if (jpgEncoder != null)
                {
                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    System.Drawing.Imaging.Encoder myEncoder =
                        System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one
                    // EncoderParameter object in the array.
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters =
                        new System.Drawing.Imaging.EncoderParameters(1);

                    // Save the bitmap as a JPEG file with quality level 100.
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter =
                        new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    image.Save("Screenshots/" + date + ".jpg", jpgEncoder, myEncoderParameters);

                }
                else
                {
                    s.SaveBmp("Screenshots/" + date + ".bmp");
                }
            }
        }

        /// <summary>
        /// Returns the first codec in the list whose FormatID matches the format's GUID, or null
        /// when none does.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private void AudioUpdate()
        {
            mMusicPlayer.Update();
        }

        /// <summary>
        /// Called repeatedly until the level loads. The first call starts a one-second fade-out,
        /// and holding Left Ctrl at that moment turns on attract mode. Later calls load the level
        /// once the fader reports Ready. GoToMainMenu clears mFadeWait so the next request starts a
        /// new fade.
        /// </summary>
        public void FadeToLevel(LevelType levelType, int levelIndex, string level, bool playAnyway)
        {
            if (!mFadeWait)
            {
                if (!mAttractMode)
                {
                    mAttractMode = Keys.KeyHeld(Key.LeftControl);
                }
                mFader.FadeOut(1.0f);
                mFadeWait = true;
            }
            else
            {
                if (mFader.Ready)
                {
                    LoadAndPlayLevel(levelType, levelIndex, level, playAnyway);
                }
            }
        }

        /// <summary>
        /// Only flips the stored FullScreen setting between 0 and 1; no video mode change happens
        /// here.
        /// </summary>
        private void ToggleFullScreen()
        {
            if(Globals.P.FullScreen == 0)
            {
                Globals.P.FullScreen = 1;
            }
            else
            {
                Globals.P.FullScreen = 0;
            }
        }

        /// <summary>
        /// Going fullscreen stores the windowed size and takes the last entry from Video.ListModes,
        /// but adopts that mode's size only if its aspect ratio is not 4:3. A 1024x768 entry, for
        /// example, leaves the current size in place. Going windowed restores the stored size and
        /// allows resizing only after pregeneration.
        /// </summary>
        public void SetFullScreen(bool fullscreen)
        {
            bool readyToResize = false;

            if (fullscreen)
            {
                mStoredWindowScreenWidth = mScreenWidth;
                mStoredWindowScreenHeight = mScreenHeight;
                Size[] modes = Video.ListModes();
                int mode = modes.Length - 1;
                float aspect = (float)modes[mode].Width / (float)modes[mode].Height;
                if (aspect != (4.0f / 3.0f))
                {
                    mScreenWidth = modes[mode].Width;
                    mScreenHeight = modes[mode].Height;
                }

            }
            else
            {
                readyToResize = mReadyToResize;
                mScreenWidth = mStoredWindowScreenWidth;
                mScreenHeight = mStoredWindowScreenHeight;
            }

            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, readyToResize, true, fullscreen, true, true);

            // Fullscreen may end up at a different size than requested, so the real surface size
            // is read back before the UI re-lays out.
            if (fullscreen)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }

            Video.WindowCaption = Title;
            GLSurface.Mode2D = true;

            Program.OnVideoResize();

            OnSetVideoMode();

        }

        /// <summary>
        /// Replaces the menu with a new ColonyGame for the named level. A .level file is merged
        /// into the settings over freshly reloaded defaults; a .lua file only needs to exist at
        /// this point. If neither exists and playanyway is false, an error dialog is shown over the
        /// menu instead.
        /// </summary>
        private void LoadAndPlayLevel(LevelType levelType, int levelIndex, string filename, bool playanyway)
        {
            mFrontEnd.Reset();

            try
            {
                // The options window is hidden so it is not left open over the level.
                mOptionsWindow.Hide();

                // Defaults are reloaded before the level's own settings are merged and the level
                // is constructed, so one level's settings do not carry into the next.
                ReloadDefaults();

                // playanyway starts the load even when no level file exists.
                bool loaded = playanyway;
                if (File.Exists(filename + ".level"))
                {
                    Vada.Load(filename + ".level");
                    loaded = true;
                }
                else if (File.Exists(filename + ".lua"))
                {
                    loaded = true;
                }
                else
                {
                    if (mGeneralDialog != null)
                    {
                        // Any dialog already open is removed before a new one replaces it in
                        // mGeneralDialog.
                        mUI.RemoveWindow(mGeneralDialog); 
                    }
                    if (!playanyway)
                    {
                        string s = string.Format(GetString("LevelNotFound"), filename);
                        mGeneralDialog = new Dialog(s, true, false);
                        mUI.AddWindow(mGeneralDialog);
                        // Undoes FadeToLevel's fade-out, so the dialog is seen over the menu.
                        GoToMainMenu();
                    }
                }

                if (loaded || playanyway)
                {
                    mFrontEnd.Leave();
                    // Per-level statistics are cleared before the new game starts, so they begin
                    // from zero.
                    mDataRecorder.ClearLevelSpecificData();
                    // The game is switched to the Game state only after ColonyGame's constructor
                    // returns. A constructor that throws leaves the state unchanged and goes to
                    // the catch block.
                    mGame = new ColonyGame(levelType, levelIndex, filename, mAttractMode);
                    mState = State.Game;
                }
            }
            catch (Exception e)
            {
                if (mGeneralDialog != null)
                {
                    mUI.RemoveWindow(mGeneralDialog);
                }
                string s = string.Format(GetString("LevelLoadError"), filename, e.Message);
                mGeneralDialog = new Dialog(s, true, false);
                // The error dialog is kept above other windows, so it stays visible over the front
                // end.
                mGeneralDialog.AlwaysOnTop = true;
                mUI.AddWindow(mGeneralDialog);
                // A level that failed halfway leaves no game for the entities to reach, and the
                // front end it had left shows its main menu again.
                GameEntity.CGame = null;
                mFrontEnd.ReceiveMessage(null, new FrontEndEvent(FrontEnd.State.MainMenu));
                GoToMainMenu();
            }
        }

        /// <summary>
        /// Resets attract mode and the fade-wait flag, fades in over two seconds, and restarts the
        /// attract countdown. It then enters the front end and starts tune 0 unless it is already
        /// playing.
        /// </summary>
        private void GoToMainMenu()
        {
            mAttractMode = false;
            mFader.FadeIn(2.0f);
            mFadeWait = false;
            mAttractModeTimer = mAttractModeTimerDelay;
            mState = State.Menu;
            mFrontEnd.Enter();

            // Music
            if (!mMusicPlayer.IsPlayingTune(0))
            {
                mMusicPlayer.PlayTune(0);
            }
        }

        /// <summary>
        /// Exposed to Lua as SetBackdropColour and SetBackdropColor. Takes 0–255 channels and
        /// stores them as 0–1 target values, for example (255, 128, 0) becomes (1, 0.502, 0).
        /// OnTick then eases the visible colour towards this target.
        /// </summary>
        public void SetBackdropColour(double R, double G, double B)
        {
            TargetBackdropColour.R = (float)(R / 255.0);
            TargetBackdropColour.G = (float)(G / 255.0);
            TargetBackdropColour.B = (float)(B / 255.0);
        }

        /// <summary>
        /// Sets the target alpha from a 0–255 value. The visible alpha eases towards it and scales
        /// the menu background through VignetteAlphaAsByte.
        /// </summary>
        public void SetVignetteAlpha(double A)
        {
            TargetBackdropColour.A = (float)(A / 255.0);
        }

        public byte VignetteAlphaAsByte
        {
            get
            {
                // Converts the 0–1 alpha to a byte by truncation. The default 0.2, for example,
                // gives 51.
                byte b = (byte)(BackdropColour.A * 255);
                return b;
            }
        }

        /// <summary>
        /// Two-pass stencil draw. Colour writes are disabled while MaskBlitter's queued triangles
        /// write 1 into the stencil buffer. Colour is then re-enabled and a full-screen noise
        /// texture is drawn, but only where the stencil is 1, or 0 when invert is set. This fills
        /// either the shapes or everything outside them.
        /// </summary>
        public void DrawAsteroidRock(bool invert, ColorF colour)
        {
            Gl.glColorMask((byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE);      //disable rendering colour
            Gl.glDisable(Gl.GL_DEPTH_TEST);                  //disable depth testing

            Gl.glEnable(Gl.GL_STENCIL_TEST);                 //enable stencil testing
            Gl.glClearColor(0f, 0f, 0f, 1f);                 //set clear color to black
            Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);            //clear stencil buffer.


            Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 1);            //the contents of the stencil buffer are always replaced by 1
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);//stencil operation is replace - sets the 1 into the stencil buffer
            // The queued triangles from other code reach the stencil buffer only when this Flush
            // runs, so they must be queued before the call.
            Game.MaskBlitter.Flush();                           //draw stencil. All previously drawn tris are in here!

            if (invert)
            {
                Gl.glStencilFunc(Gl.GL_EQUAL, 0, 1);       //draw only where stencil buffer is 0
            }
            else
            {
                Gl.glStencilFunc(Gl.GL_EQUAL, 1, 1);       //draw only where stencil buffer is 1
            }
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);       //don't change the stencil buffer
            Gl.glColorMask((byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE);        //enable rendering colour


            // All set up so draw stuff here
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // A fresh top-left pixel projection is set up for the full-screen quad. It is pushed
            // and then popped after drawing, so the caller's matrix comes back unchanged.
            Gl.glOrtho(0.0, (double)Game.Instance.ScreenWidth, (double)Game.Instance.ScreenHeight, 0.0, 100, -100);

            Jalromex.Drawing.GLSprite noise = Game.GetSprite(TextureIndex.Noise);
            if (noise != null)
            {
                noise.Draw(new Rectangle(0, 0, mScreenWidth, mScreenHeight), new Rectangle(0, 0, mScreenWidth, mScreenHeight), colour.GetColor());
            }

            // Clean up after normal drawing
            Gl.glPopMatrix();

            // Turns the stencil test off again so later drawing is not masked.
            Gl.glDisable(Gl.GL_STENCIL_TEST);

        }

        /// <summary>
        /// Only the first half of an empire draw. It leaves colour writes off and the stencil test
        /// on, with value 1 written under MaskBlitter's triangles. DrawEmpirePhase2 must follow,
        /// after the second set of triangles has been queued.
        /// </summary>
        public void DrawEmpirePhase1()
        {
            Gl.glColorMask((byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE, (byte)Gl.GL_FALSE);      //disable rendering colour
            Gl.glDisable(Gl.GL_DEPTH_TEST);                  //disable depth testing

            Gl.glEnable(Gl.GL_STENCIL_TEST);                 //enable stencil testing
            Gl.glClearColor(0f, 0f, 0f, 1f);                 //set clear color to black
            Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);            //clear stencil buffer.


            Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 1);            //the contents of the stencil buffer are always replaced by 1
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);//stencil operation is replace - sets the 1 into the stencil buffer
            Game.MaskBlitter.Flush();                           //draw stencil. All previously drawn tris are in here!


        }

        /// <summary>
        /// Writes 2 under the newly queued triangles, then draws the noise in the outer colour
        /// where the stencil's low two bits are both 0, and in the inner colour where bit 0 is set.
        /// A pixel holding exactly 2 receives neither colour. If the noise sprite is null, colour
        /// writes stay disabled after this call.
        /// </summary>
        public void DrawEmpirePhase2(ColorF colourOuter, ColorF colourInner)
        {
            Gl.glStencilFunc(Gl.GL_ALWAYS, 2, 2);            //the contents of the stencil buffer are always replaced by 2
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);//stencil operation is replace - sets the 2 into the stencil buffer
            Game.MaskBlitter.Flush();                           //draw stencil. All previously drawn tris are in here!

            // All set up so draw stuff here
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, (double)Game.Instance.ScreenWidth, (double)Game.Instance.ScreenHeight, 0.0, 100, -100);

            Jalromex.Drawing.GLSprite noise = Game.GetSprite(TextureIndex.Noise);
            if (noise != null)
            {
                Gl.glStencilFunc(Gl.GL_EQUAL, 0, 3);       //draw only where stencil buffer is 0
                Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);       //don't change the stencil buffer
                Gl.glColorMask((byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE, (byte)Gl.GL_TRUE);        //enable rendering colour
                noise.Draw(new Rectangle(0, 0, mScreenWidth, mScreenHeight), new Rectangle(0, 0, mScreenWidth, mScreenHeight), colourOuter.GetColor());

                Gl.glStencilFunc(Gl.GL_EQUAL, 1, 1);       //draw only where stencil buffer is 1
                noise.Draw(new Rectangle(0, 0, mScreenWidth, mScreenHeight), new Rectangle(0, 0, mScreenWidth, mScreenHeight), colourInner.GetColor());
            }

            // Clean up after normal drawing
            Gl.glPopMatrix();

            Gl.glDisable(Gl.GL_STENCIL_TEST);

        }

        /// <summary>
        /// One-time setup after all textures are generated. Order matters: sprites and blitters are
        /// built before the UI skins that use the surfaces, windows are created before
        /// SetFullScreen re-lays them out, and the Lua functions are registered before any script
        /// runs.
        /// </summary>
        void PostPregenerationInit()
        {
            // Team colours are randomised here, once, at startup.
            ColonyGame.RandomiseTeamColours();

            for (int i = 0; i < (int)(TextureIndex.NumTextures); i++)
            {
                TextureResource res = mTextures[i];
                // Uploads each generated surface under its texture name and sets NICEST
                // perspective correction on the matching blitter. BuildSprite returns early when a
                // slot has no surface.
                BuildSprite(res.Surface, res.Name, ref res.Handle, ref res.Sprite);

                Blitter b = Batcher.Instance.Blitter(res.Handle);
                b.GlPerspectiveCorrection = Gl.GL_NICEST;
            }

            // MaskBlitter is the shared triangle list that the stencil methods flush. Other code
            // queues mask shapes into it between flushes.
            MaskBlitter = new TriBlitter(0, 16384, true, true);
            MaskBlitter.GlMinFilter = Gl.GL_LINEAR;
            MaskBlitter.GlMagFilter = Gl.GL_LINEAR;

            // The atmosphere triangles are drawn with the generated Atmosphere texture, using
            // linear filtering and no alpha test.
            AtmosphereBlitter = new TriBlitter(Game.GetTextureResource(TextureIndex.Atmosphere).Handle, 0x8000, true, true);
            AtmosphereBlitter.GlMinFilter = Gl.GL_LINEAR;
            AtmosphereBlitter.GlMagFilter = Gl.GL_LINEAR;
            AtmosphereBlitter.GlAlphaTest = false;

            // The generated rounded-rectangle surfaces become the default window and button skins,
            // each with an 8-pixel border.
            mUI.SetBaseWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));
            mUI.SetBaseResizeableWindowImage(new GraphicBox(GetSurface(TextureIndex.UIWindow), 8));

            mUI.SetBaseButtonImage(new GraphicBox(GetSurface(TextureIndex.UIButton), 8));
            mUI.SetBaseButtonPressedImage(new GraphicBox(GetSurface(TextureIndex.UIButtonPressed), 8));
            mUI.SetBaseButtonHighlightImage(new GraphicBox(GetSurface(TextureIndex.UIButtonHighlight), 8));

            // The debug, options, language, graph, console and entity windows are all created
            // hidden and added to the UI. The key handlers in OnTick and other code show them on
            // demand.
            NewVarDirWindow newVarDirWindow = new NewVarDirWindow(mUI, null, new Rectangle(28, 28, 600, 400));
            newVarDirWindow.Name = "VAR DIR NEW";
            mUI.AddWindow(newVarDirWindow);
            mVarDirNew = newVarDirWindow;
            mVarDirNew.Hide();

            mOptionsWindow = new OptionsWindow(mUI);
            mOptionsWindow.Hide();
            mUI.AddWindow(mOptionsWindow);

            mLanguageMenu = new FrontEndLanguageMenu();
            mLanguageMenu.Hide();
            mUI.AddWindow(mLanguageMenu);

            mGraphWindow = new GraphWindow(mUI, null, new Rectangle(0, 0, 917, 516));
            mGraphWindow.Hide();
            mUI.AddWindow(mGraphWindow);

            mConsole = new ConsoleWindow(mUI); 
            mConsole.Hide();
            mUI.AddWindow(mConsole);

            mEntityRenderWindow = new EntityRenderWindow(mUI, null);
            mEntityRenderWindow.Hide();
            mUI.AddWindow(mEntityRenderWindow);

            // Marks pregeneration as complete. This also enables Alt+Enter and resizable windows,
            // and it is what TexturePregenComplete reports.
            mReadyToResize = true;

            // Applies the saved fullscreen setting now that the window can be rebuilt safely.
            SetFullScreen((Globals.P.FullScreen != 0));

            // Add script functions
            mLua.RegisterFunction("print", this, typeof(Game).GetMethod("Output"));

            // Register LUA routines
            mLua.RegisterFunction("SetBackdropColour", this, typeof(Game).GetMethod("SetBackdropColour"));
            // Both spellings are bound to the same method so scripts can use either.
            mLua.RegisterFunction("SetBackdropColor", this, typeof(Game).GetMethod("SetBackdropColour"));
            mLua.RegisterFunction("SetVignetteAlpha", this, typeof(Game).GetMethod("SetVignetteAlpha"));
            mLua.RegisterFunction("UnlockArenaLevel", this, typeof(Game).GetMethod("UnlockArenaLevel"));

            mLua.RegisterFunction("GetString", this, typeof(Game).GetMethod("GetString"));

            // Several Lua names differ from the method names: DrawTexLine calls DrawSpriteLua, and
            // DrawSprite calls DrawSpriteLua2.
            mLua.RegisterFunction("DrawLine", this, typeof(Game).GetMethod("DrawLineLua"));
            mLua.RegisterFunction("DrawTexLine", this, typeof(Game).GetMethod("DrawSpriteLua"));
            mLua.RegisterFunction("DrawSprite", this, typeof(Game).GetMethod("DrawSpriteLua2"));
            mLua.RegisterFunction("DrawText", this, typeof(Game).GetMethod("DrawTextLua"));
            mLua.RegisterFunction("DrawBox", this, typeof(Game).GetMethod("DrawBoxLua"));
            mLua.RegisterFunction("SaveStats", this, typeof(Game).GetMethod("SaveStats"));
            mLua.RegisterFunction("LoadStats", this, typeof(Game).GetMethod("LoadStats"));
            mLua.RegisterFunction("ClearStats", this, typeof(Game).GetMethod("ClearStats"));
            mLua.RegisterFunction("GetScreenWidth", this, typeof(Game).GetMethod("GetScreenWidth"));
            mLua.RegisterFunction("GetScreenHeight", this, typeof(Game).GetMethod("GetScreenHeight"));
            mLua.RegisterFunction("GetMouseScreenX", this, typeof(Game).GetMethod("GetMouseScreenX"));
            mLua.RegisterFunction("GetMouseScreenY", this, typeof(Game).GetMethod("GetMouseScreenY"));

            mLua.RegisterFunction("ClearAllSteamAchievements", this, typeof(Game).GetMethod("ClearAllSteamAchievements"));

            // Loads the game assembly into Lua and exposes Globals, Asteroid and Empire as Lua
            // globals, so scripts can reach those types directly.
            Lua.DoString("luanet.load_assembly(\"Eufloria\");");
            Lua.DoString("Globals = luanet.import_type(\"Eufloria.Globals\");");
            Lua.DoString("Asteroid = luanet.import_type(\"Eufloria.Asteroid\");");
            Lua.DoString("Empire = luanet.import_type(\"Eufloria.Empire\");");

            // Defines WaitDialog, which yields the calling coroutine each time round until
            // GetDialogActive returns false, so it can only be called from inside a coroutine.
            Lua.DoString("function WaitDialog() while GetDialogActive() do coroutine.yield() end end");
        }

        /// <summary>
        /// Unlike the ScreenWidth property, this reads the live video surface and returns it as a
        /// float for Lua. GetScreenHeight and the mouse getters below follow the same pattern.
        /// </summary>
        public static float GetScreenWidth()
        {
            return Video.Screen.Width;
        }

        public static float GetScreenHeight()
        {
            return Video.Screen.Height;
        }

        public static float GetMouseScreenX()
        {
            return Mouse.X;
        }

        public static float GetMouseScreenY()
        {
            return Mouse.Y;
        }

        /// <summary>
        /// Indexes mTextures. Entries 0 to 12 must keep the order of the generator list in Go, and
        /// NumTextures (14) sizes the array.
        /// </summary>
        public enum TextureIndex
        {
            Point               = 0,
            Spot                = 1,
            Wing                = 2,
            Background          = 3,
            Noise               = 4,
            CircleFill          = 5,
            Ring                = 6,
            ThickRing           = 7,
            Atmosphere          = 8,
            UIWindow            = 9,
            UIButton            = 10,
            UIButtonPressed     = 11,
            UIButtonHighlight   = 12,
            Pixel               = 13,
            NumTextures
        }

        /// <summary>
        /// The sprite stays null until PostPregenerationInit builds it, which is why callers such
        /// as the Menu state test for null.
        /// </summary>
        public static Jalromex.Drawing.GLSprite GetSprite(TextureIndex id)
        {
            TextureResource res = mTextures[(int)id];
            return res.Sprite;
        }

        public static Surface GetSurface(TextureIndex id)
        {
            TextureResource res = mTextures[(int)id];
            return res.Surface;
        }

        public static TextureResource GetTextureResource(TextureIndex id)
        {
            return mTextures[(int)id];
        }

        /// <summary>
        /// Registers a surface with the texture loader under the CRC-32 of its name, replacing any
        /// texture already loaded with that CRC. It then creates the GL sprite and gives the
        /// batcher's blitters for that CRC linear filtering and no depth or alpha test. A null
        /// surface leaves the handle and sprite untouched.
        /// </summary>
        static void BuildSprite(Surface s, string name, ref TextureHandle h, ref Jalromex.Drawing.GLSprite sprite)
        {
            if (s == null)
            {
                return;
            }
            h = new TextureHandle();
            h.filename = name;
            h.crc = Jalromex.Core.CRC.GetCrc32(h.filename);
            if (TextureLoader.Instance.GetHandle(h.crc, ref h))
            {
                TextureLoader.Instance.Unload(h);
            }
            TextureLoader.Instance.Add(h, s);

            sprite = new Jalromex.Drawing.GLSprite(s);
            sprite.Refresh();

            Batcher.Instance.Blitter(h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter(h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.Blitter(h.crc).GlDepthTest = false;
            Batcher.Instance.Blitter(h.crc).GlAlphaTest = false;
            Batcher.Instance.Blitter(h.crc).GlWriteToDepthBuffer = false;
            Batcher.Instance.AlphaBlitter(h.crc).GlMagFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter(h.crc).GlMinFilter = Gl.GL_LINEAR;
            Batcher.Instance.AlphaBlitter(h.crc).GlDepthTest = false;
            Batcher.Instance.AlphaBlitter(h.crc).GlAlphaTest = false;
        }

        /// <summary>
        /// Lua's DrawText: queues white text at (x, y) with the given alpha and size. It does
        /// nothing before the font is loaded.
        /// </summary>
        public static void DrawTextLua(string text, float x, float y, float alpha, float size)
        {
            if (Font != null)
            {
                Font.BatchString(text, new Vector3f(x, y), new ColorF(1.0f, 1.0f, 1.0f, alpha), false, size);
            }
        }

        /// <summary>
        /// Lua's DrawSprite. The index is cast straight to TextureIndex, so it must be 0 to 13 or
        /// the texture array lookup throws.
        /// </summary>
        public static void DrawSpriteLua2(int index, float x, float y, float r, float g, float b, float a, float size)
        {
            DrawSprite((TextureIndex)index, new Vector3f(x, y), size, 1.0f, new ColorF(r, g, b, a));
        }

        /// <summary>
        /// Queues an axis-aligned square centred on position, extending size × scale on each side.
        /// For example, size 10 and scale 1 at (100, 50) covers x 90 to 110 and y 40 to 60. UVs use
        /// the surface width for both axes, so the full texture maps exactly only when the texture
        /// is square.
        /// </summary>
        public static void DrawSprite(TextureIndex index, Vector3f position, float size, float scale, ColorF col)
        {
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            TextureResource texture = mTextures[(int)index];
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float s = size * scale;

            float left = position.X - s;
            float right = position.X + s;
            float top = position.Y - s;
            float bottom = position.Y + s;

            mDrawPoints[0].X = left;
            mDrawPoints[0].Y = top;
            mDrawPoints[1].X = right;
            mDrawPoints[1].Y = top;
            mDrawPoints[2].X = right;
            mDrawPoints[2].Y = bottom;
            mDrawPoints[3].X = left;
            mDrawPoints[3].Y = bottom;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = ws;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

        }

        public static void DrawLineLua(float x1, float y1, float x2, float y2, float r1, float g1, float b1, float a1, float r2, float g2, float b2, float a2, float width)
        {
            DrawLine(new Vector3f(x1, y1), new Vector3f(x2, y2), new ColorF(r1, g1, b1, a1), new ColorF(r2, g2, b2, a2), width);
        }

        public static void DrawLine(Vector3f start, Vector3f end, ColorF col, float scale)
        {
            DrawLine(start, end, col, col, scale);
        }

        /// <summary>
        /// Queues a quad from start to end with the Pixel texture stretched across its width. The
        /// half-width is half the texture width times scale; with the 3-pixel Pixel strip and scale
        /// 2, that gives 3 on each side. Colours blend from colstart at the start corners to colend
        /// at the end corners.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scale)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            float PAD = 0.0f;
            TextureResource texture = mTextures[(int)TextureIndex.Pixel];
            Vector3f dir = end - start;
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;
            Vector3f norm = dir;

            // Lines shorter than 0.001 are skipped, because their direction cannot be normalised.
            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w* scale;

            ws += PAD;
            // The two perpendiculars point to either side of the line, each the length of the
            // half-width.
            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = vertical2;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2;
            mDrawPoints[1] += end;
            mDrawPoints[2] = vertical1;
            mDrawPoints[2] += end;
            mDrawPoints[3] = vertical1;
            mDrawPoints[3] += start;

            // U runs across the line from 3 on one side to 0 on the other, covering the strip's
            // transparent-opaque-transparent texels.
            mDrawUVs[0].X = ws;
            mDrawUVs[0].Y = PAD;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = ws;
            mDrawUVs[2].X = PAD;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = PAD;
            mDrawUVs[3].Y = PAD;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Like DrawLine, but the start and end half-widths are multiplied separately, giving a
        /// tapered quad. The end vertices also carry scaleend/scalestart in Z; for example,
        /// scalestart 2 and scaleend 1 give 0.5.
        /// </summary>
        public static void DrawLine(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            float PAD = 0.0f;
            TextureResource texture = mTextures[(int)TextureIndex.Pixel];
            Vector3f dir = end - start;
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;
            Vector3f norm = dir;

            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w;

            ws += PAD;
            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = vertical2 * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2 * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[1].Z = scaleend / scalestart;
            mDrawPoints[2] = vertical1 * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[2].Z = scaleend / scalestart;
            mDrawPoints[3] = vertical1 * scalestart;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = ws;
            mDrawUVs[0].Y = PAD;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = ws;
            mDrawUVs[2].X = PAD;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = PAD;
            mDrawUVs[3].Y = PAD;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Lua's DrawTexLine: draws any texture along a line with the same width at both ends.
        /// </summary>
        public static void DrawSpriteLua(int texID, float x1, float y1, float x2, float y2, float r1, float g1, float b1, float a1, float r2, float g2, float b2, float a2, float width)
        {
            DrawSprite((TextureIndex)texID, new Vector3f(x1, y1), new Vector3f(x2, y2), new ColorF(r1, g1, b1, a1), new ColorF(r2, g2, b2, a2), width, width);
        }

        /// <summary>
        /// Queues a quad from start to end with the whole texture mapped once. The texture width
        /// runs along the line and its height across it. The half-width is half the texture width
        /// times the per-end scale.
        /// </summary>
        public static void DrawSprite(TextureIndex tex, Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            TextureResource texture = mTextures[(int)tex];
            Vector3f dir = end - start;
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;


            float w = ws / 2;
            Vector3f norm = dir;

            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w;

            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = vertical2 * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2 * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[2] = vertical1 * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[3] = vertical1 * scalestart;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = ws;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Lua's DrawBox takes two corners; width and height are x2 - x1 and y2 - y1.
        /// </summary>
        public static void DrawBoxLua(int texID, float border, float x1, float y1, float x2, float y2, float r, float g, float b, float a)
        {
            DrawBox((TextureIndex)texID, border, new RectangleF(x1, y1, x2 - x1, y2 - y1), new ColorF(r, g, b, a));
        }

        /// <summary>
        /// Nine-slice draw: the texture is split at its half width ws2. The four corners copy whole
        /// texture quarters into border-sized squares outside the box. The edges and centre stretch
        /// a single texel column, row or point at ws2. With a 32-wide texture, ws2 is 16, and a box
        /// at (10, 20) with border 4 gets a top-left corner spanning (6, 16) to (10, 20).
        /// </summary>
        public static void DrawBox(TextureIndex index, float border, RectangleF box, ColorF colour)
        {
            mDrawCols[0] = mDrawCols[1] = colour;
            mDrawCols[2] = mDrawCols[3] = colour;

            TextureResource texture = Game.GetTextureResource(index);
            long crc = texture.Handle.crc;

            float ws = (float)texture.Surface.Width;
            float ws2 = ws / 2;

            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].X -= border;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Top;
            mDrawPoints[3].X -= border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Top edge: spans the box width above it, sampling only column ws2, so the edge
            // stretches without repeating.
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Top;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Top-right corner: uses the top-right texture quarter.
            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].Y -= border;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].Y -= border;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Top;
            mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Top;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Left edge: spans the box height left of it, sampling only row ws2.
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[0].X -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].X -= border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Centre: fills the box with the single texel at (ws2, ws2).
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Top;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Top;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].X += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Bottom;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws2;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws2;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Bottom-left corner: uses the bottom-left texture quarter, placed below and left of
            // the box.
            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[0].X -= border;
            mDrawPoints[1].X = box.Left;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Left;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].X -= border;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = 0;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = 0;
            mDrawUVs[3].Y = ws;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            mDrawPoints[0].X = box.Left;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Left;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws2;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws2;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // Bottom-right corner: uses the bottom-right texture quarter.
            mDrawPoints[0].X = box.Right;
            mDrawPoints[0].Y = box.Bottom;
            mDrawPoints[1].X = box.Right;
            mDrawPoints[1].Y = box.Bottom;
            mDrawPoints[1].X += border;
            mDrawPoints[2].X = box.Right;
            mDrawPoints[2].Y = box.Bottom;
            mDrawPoints[2].X += border;
            mDrawPoints[2].Y += border;
            mDrawPoints[3].X = box.Right;
            mDrawPoints[3].Y = box.Bottom;
            mDrawPoints[3].Y += border;

            mDrawUVs[0].X = ws2;
            mDrawUVs[0].Y = ws2;
            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = ws2;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = ws2;
            mDrawUVs[3].Y = ws;
            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

        }

        /// <summary>
        /// Draws a CircleFill of fixed half-size 50 and a Spot of half-size size × 2 at the same
        /// position, both in the given colour with alpha set to 0.65.
        /// </summary>
        public static void DrawCore(Vector3f position, float size, ColorF col)
        {
            col.A = 0.65f;
            DrawSprite(TextureIndex.CircleFill, position, 50, 1.0f, col);
            DrawSprite(TextureIndex.Spot, position, size * 2, 1.0f, col);
        }

        /// <summary>
        /// Same three-quad layout as DrawTexturedLine, but the two end caps are drawn at half the
        /// colour's alpha and the body at full alpha.
        /// </summary>
        public static void DrawTexturedLine2(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
            TextureResource texture = Game.GetTextureResource(tex);

            float ow = col.A;

            Vector3f dir = end - start;
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;
            Vector3f norm = dir;

            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w * scale;

            // Because floating point errors are a problem, pad the texture drawing width a bit
            // bcos our textures seem to be a bit to big
            float pad = 0.0f;

            ws += pad;
            w += pad;

            Vector3f norm2 = norm * -1;

            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = norm2;
            mDrawPoints[0] += vertical2;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2;
            mDrawPoints[1] += start;
            mDrawPoints[2] = vertical1;
            mDrawPoints[2] += start;
            mDrawPoints[3] = norm2;
            mDrawPoints[3] += vertical1;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = pad;
            mDrawUVs[0].Y = pad;
            mDrawUVs[1].X = w;
            mDrawUVs[1].Y = pad;
            mDrawUVs[2].X = w;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = pad;
            mDrawUVs[3].Y = ws;

            col.A = ow / 2;

            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // and add jin
            mDrawPoints[0] = mDrawPoints[1] + dir; 
            mDrawPoints[3] = mDrawPoints[2] + dir;

            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];

            col.A = ow;

            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // and then add jout :S (no wonder we need pads)
            mDrawPoints[1] = norm;
            mDrawPoints[1] += vertical2;
            mDrawPoints[1] += end;
            mDrawPoints[2] = norm;
            mDrawPoints[2] += vertical1;
            mDrawPoints[2] += end;

            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = pad+0.5f;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws;

            col.A = ow / 2;

            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Draws a line in three quads. A start cap reaches one half-width behind start using the
        /// left half of the texture; a body stretches the centre column from start to end; an end
        /// cap uses the right half. With a 64-wide glow and scale 1, the line is 64 wide and
        /// extends 32 past each end.
        /// </summary>
        public static void DrawTexturedLine(TextureIndex tex, Vector3f start, Vector3f end, float scale, ColorF col)
        {
            mDrawCols[0] = mDrawCols[1] = col;
            mDrawCols[2] = mDrawCols[3] = col;

            TextureResource texture = Game.GetTextureResource(tex);
            Vector3f dir = end - start;
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;
            Vector3f norm = dir;

            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w * scale;
            
            // Because floating point errors are a problem, pad the texture drawing width a bit
            // bcos our textures seem to be a bit to big
            float pad = 0.0f;

            ws += pad;
            w += pad;

            Vector3f norm2 = norm * -1;

            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = norm2;
            mDrawPoints[0] += vertical2;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2;
            mDrawPoints[1] += start;
            mDrawPoints[2] = vertical1;
            mDrawPoints[2] += start;
            mDrawPoints[3] = norm2;
            mDrawPoints[3] += vertical1;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = pad;
            mDrawUVs[0].Y = pad;
            mDrawUVs[1].X = w;
            mDrawUVs[1].Y = pad;
            mDrawUVs[2].X = w;
            mDrawUVs[2].Y = ws;
            mDrawUVs[3].X = pad;
            mDrawUVs[3].Y = ws;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // and add jin
            mDrawPoints[0] = mDrawPoints[1] + dir;
            mDrawPoints[3] = mDrawPoints[2] + dir;

            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

            // and then add jout :S (no wonder we need pads)
            mDrawPoints[1] = norm;
            mDrawPoints[1] += vertical2;
            mDrawPoints[1] += end;
            mDrawPoints[2] = norm;
            mDrawPoints[2] += vertical1;
            mDrawPoints[2] += end;

            mDrawUVs[1].X = ws;
            mDrawUVs[1].Y = pad + 0.5f;
            mDrawUVs[2].X = ws;
            mDrawUVs[2].Y = ws;

            mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
        }

        /// <summary>
        /// Draws a tapered strip through points[0] to points[numPoints], so the array needs at
        /// least numPoints + 1 entries. Each quad's start edge reuses the previous quad's end
        /// direction, so adjacent segments share edges. scale is the half-width in world units. The
        /// strip fades in from alpha 0 at the first point, dims to col.A × midAlpha over the last
        /// two segments, and reaches 0 at the end.
        /// </summary>
        public static void DrawRoot(TextureIndex tex, Vector3f[] points, int numPoints, ColorF col, float midAlpha, float scale)
        {
            TextureResource texture = Game.GetTextureResource(tex);
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;

            float pad = 0.0f;
            ws += pad;
            w += pad;

            mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;

            mDrawUVs[1].X = w;
            mDrawUVs[1].Y = pad;
            mDrawUVs[2].X = w;
            mDrawUVs[2].Y = ws;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];

            int n = numPoints;
            Vector3f lastVertical = new Vector3f(0, 1, 0);
            Vector3f vertical1 = new Vector3f();
            for (int i = 0; i < n; i++)
            {
                int i1 = i;
                int i2 = i1 + 1;
                int i3 = i2 + 1;
                Vector3f p1 = points[i1];
                Vector3f p2 = points[i2];
                Vector3f p3 = p2;
                Vector3f d1 = p2 - p1;
                // Where a following segment exists, the side direction is taken from the average
                // of the two segment directions, giving a mitred joint. The last segment uses only
                // its own direction.
                if (i3 <= n)
                {
                    p3 = points[i3];
                    Vector3f d2 = p3 - p2;
                    vertical1.X = (d1.Y + d2.Y) / 2;
                    vertical1.Y = -(d1.X + d2.X) / 2;
                }
                else
                {
                    vertical1.X = d1.Y;
                    vertical1.Y = -d1.X;
                }

                // A zero-length side direction skips the segment and leaves lastVertical as it
                // was.
                if (vertical1.Length < 0.001f)
                {
                    continue;
                }

                vertical1.Normalize();

                // The first segment has no previous joint, so its start edge uses its own
                // direction.
                if (i == 0)
                {
                    lastVertical = vertical1;
                }

                mDrawPoints[0] = p1 +  lastVertical * scale;
                mDrawPoints[1] = p2 + vertical1 * scale;
                mDrawPoints[2] = p2 - vertical1 * scale;
                mDrawPoints[3] = p1 - lastVertical * scale;

                mDrawCols[0] = mDrawCols[3] = col;
                mDrawCols[1] = mDrawCols[2] = col;

                // With numPoints 3, segment 1 ends at midAlpha, and segment 2 runs from midAlpha
                // down to 0.
                if (i == n - 2)
                {
                    ColorF c = col;
                    c.A *= midAlpha;
                    mDrawCols[1] = mDrawCols[2] = c;
                }
                if (i == n - 1)
                {
                    ColorF c = col;
                    c.A *= midAlpha;
                    mDrawCols[0] = mDrawCols[3] = c;
                    c.A = 0.0f;
                    mDrawCols[1] = mDrawCols[2] = c;
                }
                // This check comes last, so with numPoints 1 the single segment starts at alpha 0
                // rather than midAlpha.
                if (i == 0)
                {
                    ColorF c = col;
                    c.A = 0.0f;
                    mDrawCols[3] = mDrawCols[0] = c;
                }

                mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

                lastVertical = vertical1;
            }
        }

        /// <summary>
        /// Draws an open path as one quad per segment, points.Length - 1 in all; an empty or
        /// one-point array draws nothing. Each quad's start edge uses the previous segment's
        /// perpendicular, so segments join without gaps but without a mitre. scale is the
        /// half-width in world units, and zero-length segments are skipped.
        /// </summary>
        public static void DrawPolyLine(TextureIndex tex, Vector3f[] points, ColorF col, float scale)
        {
            TextureResource texture = Game.GetTextureResource(tex);
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;

            float pad = 0.0f;
            ws += pad;
            w += pad;

            mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;

            mDrawUVs[1].X = w;
            mDrawUVs[1].Y = pad;
            mDrawUVs[2].X = w;
            mDrawUVs[2].Y = ws;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];

            int n = points.Length - 1;
            Vector3f vertical1 = new Vector3f(0, 1, 0);
            for (int i = 0; i < n; i++)
            {
                int i1 = i;
                int i2 = i1 + 1;
                Vector3f p1 = points[i1];
                Vector3f p2 = points[i2];
                Vector3f d1 = p2 - p1;

                if (d1.Length < 0.001f)
                {
                    continue;
                }

                d1.Normalize();
                Vector3f vertical = new Vector3f(d1.Y, -d1.X, 0.0f);

                if( i == 0)
                {
                    vertical1 = vertical;
                }

                mDrawPoints[0] = p1 + vertical1 * scale;
                mDrawPoints[1] = p2 + vertical * scale;
                mDrawPoints[2] = p2 - vertical * scale;
                mDrawPoints[3] = p1 - vertical1 * scale;

                mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);

                vertical1 = vertical;
            }
        }

        /// <summary>
        /// Draws a closed outline through points[0] to points[numSegments - 1] with mitred corners,
        /// so every vertex gets one offset shared by both adjacent edges. Indices wrap, and the
        /// loop runs numSegments + 2 times. The first two passes only compute offsets, so exactly
        /// numSegments quads are drawn, covering every edge including the closing one.
        /// </summary>
        public static void DrawPolygon(TextureIndex tex, Vector3f [] points, int numSegments, ColorF col, float scale)
        {
            TextureResource texture = Game.GetTextureResource(tex);
            float ws = (float)texture.Surface.Width;
            long crc = texture.Handle.crc;

            float w = ws / 2;

            float pad = 0.0f;
            ws += pad;
            w += pad;

            mDrawCols[0] = mDrawCols[1] = mDrawCols[2] = mDrawCols[3] = col;

            Vector3f lastOffset = new Vector3f();

            mDrawUVs[1].X = w;
            mDrawUVs[1].Y = pad;
            mDrawUVs[2].X = w;
            mDrawUVs[2].Y = ws;
            mDrawUVs[0] = mDrawUVs[1];
            mDrawUVs[3] = mDrawUVs[2];

            for (int i = 0; i < numSegments + 2; i++)
            {
                int i1 = i;
                if (i1 >= numSegments )
                {
                    i1 -= numSegments;
                }
                int i2 = i1 + 1;
                if( i2 >= numSegments )
                {
                    i2 -= numSegments;
                }
                int i3 = i2 + 1;
                if (i3 >= numSegments)
                {
                    i3 -= numSegments;
                }

                Vector3f p1 = points[i1];
                Vector3f p2 = points[i2];
                Vector3f p3 = points[i3];
                Vector3f d1 = p2 - p1;
                Vector3f d2 = p3 - p2;

                // Any zero-length edge stops the whole outline at that point, so edges not yet
                // drawn are left out.
                if (d1.Length < 0.001f)
                {
                    return;
                }

                if (d2.Length < 0.001f)
                {
                    return;
                }

                d1.Normalize();
                d2.Normalize();
                // ang is the turn angle between edges. The offset runs along d2 - d1, the corner's
                // bisector, with length w × scale / cos(ang/2). At a right-angle corner, cos 45°
                // is 0.707, so the offset is about 1.414 × w × scale and both edges stay w × scale
                // thick.
                float dot = d1.DotProduct(d2);
                double ang = Math.Acos((double)dot);

                float wn = (float)Math.Cos(ang / 2);

                // cos(ang/2) nears zero as an edge doubles back on itself. Clamping it to ±0.01
                // caps the mitre at 100 times the half-width.
                if (wn > -0.01f && wn < 0.01f)
                {
                    wn = 0.01f * Math.Sign(wn);
                }

                
                d2 -= d1;
                d2.Normalize();
                d2 *= (w * scale) / wn;

                if( i == 0 )
                {
                    lastOffset = d2;
                }

                if (i > 1)
                {
                    // The bisector flips to the other side when the turn direction changes. When
                    // the new offset points against the previous one, the sides are swapped so the
                    // quad does not twist.
                    if (lastOffset.DotProduct(d2) < 0.0f)
                    {
                        mDrawPoints[0] = p1 + lastOffset;
                        mDrawPoints[1] = p2 - d2;
                        mDrawPoints[3] = p1 - lastOffset;
                        mDrawPoints[2] = p2 + d2;
                    }
                    else
                    {
                        mDrawPoints[0] = p1 + lastOffset;
                        mDrawPoints[1] = p2 + d2;
                        mDrawPoints[3] = p1 - lastOffset;
                        mDrawPoints[2] = p2 - d2; 
                    }
                    mBatcher.Draw(crc, mDrawPoints, mDrawUVs, mDrawCols);
                }

                lastOffset = d2;
            }
        }

        /// <summary>
        /// Draws a tapered line in immediate mode, bypassing the batcher: one trapezoid body plus a
        /// cap at each end, all inside one GL_QUADS block. The body's end-vertex texture
        /// coordinates are multiplied by scaleend/scalestart and passed as q. GL divides by q, so
        /// the texture is not distorted across the unequal ends.
        /// </summary>
        public static void DrawLineTest(Vector3f start, Vector3f end, ColorF colstart, ColorF colend, float scalestart, float scaleend)
        {
            mDrawCols[0] = mDrawCols[3] = colstart;
            mDrawCols[2] = mDrawCols[1] = colend;

            TextureResource texture = mTextures[(int)TextureIndex.Point];
            Vector3f dir = end - start;
            // The half-width comes from a fixed unit dimension rather than the texture size, so
            // each end's half-width is 0.5 × its scale.
            float dim = 1f;
            long crc = texture.Handle.crc;

            float w = dim / 2;
            Vector3f norm = dir;

            if (norm.Length < 0.001f)
            {
                return;
            }

            norm.Normalize();
            norm *= w;

            Vector3f vertical1 = new Vector3f(norm.Y, -norm.X, 0.0f);
            Vector3f vertical2 = new Vector3f(-norm.Y, norm.X, 0.0f);
            mDrawPoints[0] = vertical2 * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[0].Z = 1;
            mDrawPoints[1] = vertical2 * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[1].Z = scaleend / scalestart;
            mDrawPoints[2] = vertical1 * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[2].Z = scaleend / scalestart;
            mDrawPoints[3] = vertical1 * scalestart;
            mDrawPoints[3] += start;
            mDrawPoints[3].Z = 1;

            mDrawUVs[0].X = 0.5f;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = 0.5f * mDrawPoints[1].Z;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = 0.5f * mDrawPoints[1].Z;
            mDrawUVs[2].Y = 1 * mDrawPoints[1].Z;
            mDrawUVs[3].X = 0.5f;
            mDrawUVs[3].Y = 1;

            // The filters are set on whatever texture is currently bound; the Point texture is
            // only bound a few lines below.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_ALPHA_TEST);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, ((GLSurface)texture.Sprite).TextureId);
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < 4; i++)
            {
                Gl.glTexCoord4f(mDrawUVs[i].X, mDrawUVs[i].Y, 0.0f, mDrawPoints[i].Z);
                Gl.glColor4f(mDrawCols[i].R, mDrawCols[i].G, mDrawCols[i].B, mDrawCols[i].A);
                Gl.glVertex3f(mDrawPoints[i].X, mDrawPoints[i].Y, 0.0f);
            }

            // The start cap reaches back by half its width and samples the right half of the
            // texture, from U 0.5 to 1. glTexCoord3f sets q back to 1 for the cap vertices.
            mDrawPoints[0] = vertical2 * scalestart;
            mDrawPoints[0] += start;
            mDrawPoints[1] = vertical2 * scalestart;
            mDrawPoints[1] -= norm * scalestart;
            mDrawPoints[1] += start;
            mDrawPoints[2] = vertical1 * scalestart;
            mDrawPoints[2] -= norm * scalestart;
            mDrawPoints[2] += start;
            mDrawPoints[3] = vertical1 * scalestart;
            mDrawPoints[3] += start;

            mDrawUVs[0].X = 0.5f;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = 1.0f;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = 1.0f;
            mDrawUVs[2].Y = 1;
            mDrawUVs[3].X = 0.5f;
            mDrawUVs[3].Y = 1;

            for (int i = 0; i < 4; i++)
            {
                Gl.glTexCoord3f(mDrawUVs[i].X, mDrawUVs[i].Y, 0.0f);
                Gl.glColor4f(mDrawCols[i].R, mDrawCols[i].G, mDrawCols[i].B, mDrawCols[i].A);
                Gl.glVertex3f(mDrawPoints[i].X, mDrawPoints[i].Y, 0.0f);
            }

            // The end cap mirrors the start cap, reaching forward from end by half the end width.
            mDrawPoints[0] = vertical2 * scaleend;
            mDrawPoints[0] += end;
            mDrawPoints[1] = vertical2 * scaleend;
            mDrawPoints[1] += norm * scaleend;
            mDrawPoints[1] += end;
            mDrawPoints[2] = vertical1 * scaleend;
            mDrawPoints[2] += norm * scaleend;
            mDrawPoints[2] += end;
            mDrawPoints[3] = vertical1 * scaleend;
            mDrawPoints[3] += end;

            mDrawUVs[0].X = 0.5f;
            mDrawUVs[0].Y = 0;
            mDrawUVs[1].X = 1.0f;
            mDrawUVs[1].Y = 0;
            mDrawUVs[2].X = 1.0f;
            mDrawUVs[2].Y = 1;
            mDrawUVs[3].X = 0.5f;
            mDrawUVs[3].Y = 1;

            for (int i = 0; i < 4; i++)
            {
                Gl.glTexCoord3f(mDrawUVs[i].X, mDrawUVs[i].Y, 0.0f);
                Gl.glColor4f(mDrawCols[i].R, mDrawCols[i].G, mDrawCols[i].B, mDrawCols[i].A);
                Gl.glVertex3f(mDrawPoints[i].X, mDrawPoints[i].Y, 0.0f);
            }


            // A single glEnd closes all three quads, 12 vertices in total.
            Gl.glEnd();
        }

        /// <summary>
        /// Pregen until every generated texture is built, then Menu and Game alternate. Initialised
        /// reports whether the game has left Pregen.
        /// </summary>
        private enum State
        {
            Pregen,
            Menu,
            Game
        }

        /// <summary>
        /// Arena numbers are 1-based, so arena N sets bit N-1; arena 2, for example, ORs in 2. Also
        /// exposed to Lua under the same name.
        /// </summary>
        public void UnlockArenaLevel(int level)
        {
            int mask = Globals.P.ArenaUnlockMask;
            level -= 1;
            mask |= (1 << level); // arena types start from 1
            Globals.P.ArenaUnlockMask = mask;
        }

        /// <summary>
        /// Clears achievement indices 0 to 17 through Steam. It does nothing when Steam is not
        /// active.
        /// </summary>
        public void ClearAllSteamAchievements()
        {
            if (mSteam != null)
            {
                for (int i = 0; i < 18; i++)
                {
                    mSteam.ClearAchievement(i);
                }
            }
        }

        /// <summary>
        /// Power-of-two flags: Level01 is 2 (bit 1), and each following level doubles, up to
        /// Level25 at bit 25.
        /// </summary>
        [Flags]
        enum LevelBits
        {
            Level01 = 2,
            Level02 = 4,
            Level03 = 8,
            Level04 = 16,
            Level05 = 32,
            Level06 = 64,
            Level07 = 128,
            Level08 = 256,
            Level09 = 512,
            Level10 = 1024,
            Level11 = 2048,
            Level12 = 4096,
            Level13 = 8192,
            Level14 = 16384,
            Level15 = 32768,
            Level16 = 65536,
            Level17 = 131072,
            Level18 = 262144,
            Level19 = 524288,
            Level20 = 1048576,
            Level21 = 2097152,
            Level22 = 4194304,
            Level23 = 8388608,
            Level24 = 16777216,
            Level25 = 33554432,
        }

        /// <summary>
        /// Same scheme for eight arena maps, from bit 1 to bit 8.
        /// </summary>
        [Flags]
        enum ArenaBits
        {
            Level01 = 2,
            Level02 = 4,
            Level03 = 8,
            Level04 = 16,
            Level05 = 32,
            Level06 = 64,
            Level07 = 128,
            Level08 = 256,
        }

        /// <summary>
        /// Selects which completion mask and progress values a won level updates in OnTick. Custom
        /// levels update none.
        /// </summary>
        public enum LevelType
        {
            Campaign = 0,
            DarkMode = 1,
            Arena = 2,
            Custom = 3
        }

        /// <summary>
        /// Seconds of menu idle time before attract mode would start a level; counted down by tick
        /// time.
        /// </summary>
        const float mAttractModeTimerDelay = 90.0f;

        /// <summary>
        /// Countdown, in seconds, to the next Steam Init retry.
        /// </summary>
        float mSteamInitTimer = 5;

        /// <summary>
        /// Current window size. The stored pair below remembers the windowed size while fullscreen,
        /// so SetFullScreen(false) can restore it.
        /// </summary>
        int mScreenWidth = DefaultScreenWidth;
        int mScreenHeight = DefaultScreenHeight;
        int mStoredWindowScreenWidth = DefaultScreenWidth;
        int mStoredWindowScreenHeight = DefaultScreenHeight;

        /// <summary>
        /// Texture generators, filled in Go in TextureIndex order and worked through by the Pregen
        /// state.
        /// </summary>
        List<Generator> mPregeneratedAssets = new List<Generator>();

        Jalromex.Audio.SoundManager mSoundManager = new SoundManager();

        public int MajorVersion = 2;
        public int MinorVersion = 7;

        /// <summary>
        /// The Lua state shared by all scripts. Game functions are bound to it in
        /// PostPregenerationInit.
        /// </summary>
        Lua mLua = new Lua();

        /// <summary>
        /// True only when steam_api.dll was found at startup.
        /// </summary>
        public bool SteamMode = false;
        SteamManaged.ManagedSteam mSteam = null;
        bool mSteamInitialised = false;

        /// <summary>
        /// Static, so any code can draw numbers without a Game reference.
        /// </summary>
        public static Random GameRandom;
        public static Random LevelRandom;

        /// <summary>
        /// Toggled by Ctrl+D. Gates the debug window keys in OnTick.
        /// </summary>
        public bool DebugMenusEnabled = false;

        /// <summary>
        /// Set by Quit. Makes OnTick return immediately.
        /// </summary>
        bool mQuit = false;
        /// <summary>
        /// Set in Go, so the static draw helpers can only be used after that point.
        /// </summary>
        static Batcher mBatcher;


        /// <summary>
        /// Created in PostPregenerationInit. MaskBlitter collects the triangles that the stencil
        /// methods flush into the stencil buffer.
        /// </summary>
        public static TriBlitter MaskBlitter;
        public static TriBlitter AtmosphereBlitter;

        /// <summary>
        /// The backdrop is eased from BackdropColour towards TargetBackdropColour each tick. Alpha
        /// drives the menu vignette.
        /// </summary>
        public ColorF DefaultBackdropColour = new ColorF(1.0f, 0.98f, 0.92f, 0.2f);
        public ColorF BackdropColour = new ColorF(1.0f, 0.98f, 0.92f, 0.2f);
        public ColorF TargetBackdropColour = new ColorF(1.0f, 0.98f, 0.92f, 0.2f);

        /// <summary>
        /// Set in Main before Go, so Instance is non-null during loading.
        /// </summary>
        public static Game mInstance;
        public static Game Instance
        {
            get { return mInstance; }
        }
        
        /// <summary>
        /// Loaded in Go. Static helpers such as DrawTextLua check it for null.
        /// </summary>
        public static BitmapFont Font;

        /// <summary>
        /// The font file the game loads through BitmapFont in Go.
        /// </summary>
        public override string KnownResourceFilename
        {
            get { return "Resources/MPL.fnt"; }
        }

        /// <summary>
        /// False until PostPregenerationInit finishes. Gates resizable windows and Alt+Enter, and
        /// backs TexturePregenComplete.
        /// </summary>
        bool mReadyToResize;

        public bool TexturePregenComplete
        {
            get { return mReadyToResize; }
        }

        /// <summary>
        /// Lower bound on the window size after a resize. The defaults below give the starting
        /// window size.
        /// </summary>
        static readonly int MinScreenWidth = 800;
        static readonly int MinScreenHeight = 600;
        static readonly int DefaultScreenWidth = 1280;
        static readonly int DefaultScreenHeight = 720;

        /// <summary>
        /// Index of the generator the Pregen state is currently working on.
        /// </summary>
        int mGeneratorIndex = 0;

        /// <summary>
        /// Number of DrawLoadingScreen calls so far; equals the number of lit dots.
        /// </summary>
        int mLoadCounter;

        /// <summary>
        /// Language helpers that read the string table loaded in Go, so they must not be called
        /// before it is loaded.
        /// </summary>
        public static int GetNumLanguages()
        {
            return mStrings.NumLanguages;
        }

        public static string GetLanguageName(int index)
        {
            return mStrings.LanguageName(index);
        }

        public static void SetLanguage(int index)
        {
            mStrings.SetLanguage(index);
        }

        public int ScreenWidth
        {
            get
            {
                return mScreenWidth;
            }
        }

        public int ScreenHeight
        {
            get
            {
                return mScreenHeight;
            }
        }

        /// <summary>
        /// One slot per TextureIndex. Created in Go, filled by the generators, and turned into
        /// sprites in PostPregenerationInit.
        /// </summary>
        static TextureResource[] mTextures = null;
        
        /// <summary>
        /// Input recorders updated at the start of each tick. The Mouse and Keys properties expose
        /// them statically.
        /// </summary>
        static MouseStateRecorder mMouse = new MouseStateRecorder();
        static KeyboardStateRecorder mKeyboard = new KeyboardStateRecorder();

        /// <summary>
        /// Scratch quad data (four corners, their UVs and colours) shared by every draw helper.
        /// Each helper overwrites them before calling mBatcher.Draw, so their contents only mean
        /// something during a single helper call.
        /// </summary>
        static Vector3f[] mDrawPoints = new Vector3f[4]
        {
            new Vector3f(),
            new Vector3f(),
            new Vector3f(),
            new Vector3f()
        };

        static Vector2f[] mDrawUVs = new Vector2f[4]
        {
            new Vector2f(),
            new Vector2f(),
            new Vector2f(),
            new Vector2f()
        };

        static ColorF[] mDrawCols = new ColorF[4]
        {
            new ColorF(1.0f, 1.0f, 1.0f, 1.0f),
            new ColorF(1.0f, 1.0f, 1.0f, 1.0f),
            new ColorF(1.0f, 1.0f, 1.0f, 1.0f),
            new ColorF(1.0f, 1.0f, 1.0f, 1.0f)
        };

        public static Jalromex.Input.MouseStateRecorder Mouse
        {
            get { return mMouse; }
        }

        public static Jalromex.Input.KeyboardStateRecorder Keys
        {
            get { return mKeyboard; }
        }

        /// <summary>
        /// This tick's event arguments, set at the start of OnTick.
        /// </summary>
        static TickEventArgs mTickArgs;
        public static TickEventArgs TickArgs
        {
            get
            {
                return mTickArgs;
            }
        }
        /// <summary>
        /// Folder prefix for the user settings file; the constructor sets it to "Resources/".
        /// </summary>
        public static string RootDocsDirectory = "";
        
        /// <summary>
        /// The variable directory holding the game settings. Loaded from defaults, user settings
        /// and .level files, and saved by SaveSettings.
        /// </summary>
        public static VarDir Vada = new VarDir(null);

        /// <summary>
        /// String table loaded in Go. GetString looks up localised text by key.
        /// </summary>
        static Localisation mStrings = null;
        public static string GetString(string key)
        {
            return mStrings.GetString(key);
        }

        /// <summary>
        /// Created when pregeneration ends. Left by LoadAndPlayLevel and entered again by
        /// GoToMainMenu.
        /// </summary>
        FrontEnd mFrontEnd;
        internal FrontEnd FrontEnd
        {
            get { return mFrontEnd; }
            set { mFrontEnd = value; }
        }

        /// <summary>
        /// Hidden while a level loads; re-centred by OnSetVideoMode.
        /// </summary>
        OptionsWindow mOptionsWindow;
        public OptionsWindow OptionsWindow
        {
            get { return mOptionsWindow; }
        }

        FrontEndLanguageMenu mLanguageMenu;
        public FrontEndLanguageMenu LanguageMenu
        {
            get { return mLanguageMenu; }
        }

        EntityRenderWindow mEntityRenderWindow;
        /// <summary>
        /// Started in Go and updated each tick through AudioUpdate. GoToMainMenu plays tune 0 on
        /// it.
        /// </summary>
        EufloriaMusicPlayer mMusicPlayer;
        public Jalromex.Audio.SoundManager SoundManager
        {
            get { return mSoundManager; }
        }

        public Jalromex.Audio.SoundBank SatelliteLoops
        {
            get { return mSatelliteLoopsBank; }
        }

        public Jalromex.Audio.SoundBank TreeSounds
        {
            get { return mTreeSounds; }
        }

        public Jalromex.Audio.SoundBank FightSounds
        {
            get { return mFightSounds; }
        }

        public Jalromex.Audio.SoundBank LaunchSounds
        {
            get { return mLaunchSounds; }
        }

        public Jalromex.Audio.SoundBank SendSounds
        {
            get { return mSendSounds; }
        }

        public Jalromex.Audio.SoundBank FlowerSounds
        {
            get { return mFlowerSounds; }
        }

        public Jalromex.Audio.SoundBank MiscSounds
        {
            get { return mMiscSounds; }
        }

        public Jalromex.Audio.SoundBank HumSound
        {
            get { return mHumSound; }
        }

        /// <summary>
        /// Sound banks loaded in Go and keyed by the names given there; exposed through the
        /// properties above.
        /// </summary>
        Jalromex.Audio.SoundBank mSatelliteLoopsBank;
        Jalromex.Audio.SoundBank mTreeSounds;
        Jalromex.Audio.SoundBank mFightSounds;
        Jalromex.Audio.SoundBank mLaunchSounds;
        Jalromex.Audio.SoundBank mSendSounds;
        Jalromex.Audio.SoundBank mFlowerSounds;
        Jalromex.Audio.SoundBank mMiscSounds;
        Jalromex.Audio.SoundBank mHumSound;

        /// <summary>
        /// Starts in Pregen; only OnTick, GoToMainMenu and LoadAndPlayLevel change it.
        /// </summary>
        State mState = State.Pregen;
        ColonyGame mGame;
        public bool Initialised
        {
            get { return mState != State.Pregen; }
        }

        /// <summary>
        /// The running level, or null while in the menu. Cleared after a level ends in OnTick.
        /// </summary>
        public ColonyGame ColonyGame
        {
            get { return mGame; }
            set
            {
                mGame = value;
            }
        }

        /// <summary>
        /// Root of all windows and dialogs; updated and drawn every tick in OnTick.
        /// </summary>
        static Jalromex.UI.UI mUI;
        public static Jalromex.UI.UI UI
        {
            get { return mUI; }
        }

        /// <summary>
        /// True for the rest of a tick when the UI took the input in that tick.
        /// </summary>
        public bool UIInput = false;

        /// <summary>
        /// Debug and console windows created hidden in PostPregenerationInit and shown by key
        /// toggles in OnTick.
        /// </summary>
        static NewVarDirWindow mVarDirNew;
        public static NewVarDirWindow VarDirNew
        {
            get { return mVarDirNew; }
        }

        static GraphWindow mGraphWindow;
        public static GraphWindow GraphWindow
        {
            get { return mGraphWindow; }
        }

        static ConsoleWindow mConsole;
        public static ConsoleWindow Console
        {
            get { return mConsole; }
        }

        public Lua Lua
        {
            get { return mLua; }
        }

        /// <summary>
        /// Open dialogs checked each tick. mReallyQuit quits on OK; mGeneralDialog is removed once
        /// any result arrives.
        /// </summary>
        Dialog mReallyQuit;
        Dialog mGeneralDialog;

        /// <summary>
        /// Seconds since the mouse last moved; compared with mToolTipDelay.
        /// </summary>
        float mToolTipTimer = 0f;

        /// <summary>
        /// Set while a FadeToLevel fade-out is running, and cleared by GoToMainMenu.
        /// </summary>
        bool mFadeWait = false;
        /// <summary>
        /// Passed to each new ColonyGame. Set by the attract countdown or by holding Ctrl when a
        /// level fade starts.
        /// </summary>
        bool mAttractMode = false;
        float mAttractModeTimer = mAttractModeTimerDelay;

        /// <summary>
        /// Seconds the pointer must stay still before a tooltip shows. Reset from Globals every
        /// tick.
        /// </summary>
        float mToolTipDelay = 0.5f;
        public float UIToolTipDelay
        {
            get
            {
                return mToolTipDelay;
            }
            set
            {
                mToolTipDelay = value;
            }
        }

        /// <summary>
        /// Full-screen fade, updated and drawn last in every tick.
        /// </summary>
        Fader mFader = new Fader();
        public Fader Fader
        {
            get
            {
                return mFader;
            }
        }

        bool UseAttractMode
        {
            get { return false; }
        }

        /// <summary>
        /// Created and loaded in Go; replaced by ClearStats and saved by SaveSettings.
        /// </summary>
        GameDataRecorder mDataRecorder = null;
        public GameDataRecorder DataRecorder
        {
            get
            {
                return mDataRecorder;
            }
        }

        /// <summary>
        /// Loaded at the start of Go and updated every tick.
        /// </summary>
        Achievements mAchievements = null;
        public Achievements Achievements
        {
            get
            {
                return mAchievements;
            }
        }
        
        static Jalromex.Debugging.Profiler mProfiler = new Jalromex.Debugging.Profiler();
        static bool mUseProfiler = false;

        public static Jalromex.Debugging.Profiler Profiler
        {
            get {  return mProfiler; }
        }

        public static void StartProfile(long uid, string name)
        {
        }

        public static void StopProfile()
        {
        }

        /// <summary>
        /// Filled only by the constructor's Users-folder branch, with the top-level subdirectories
        /// of that folder.
        /// </summary>
        List<string> mUsers = new List<string>();

    }
}
