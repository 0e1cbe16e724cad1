/*
 * Runs the title screens. A full-screen host window owns one child menu window per front-end state
 * and draws them over a backdrop asteroid with two trees. Navigation goes through FrontEndEvent
 * messages sent to ReceiveMessage, which hides the current child, switches state, then shows and
 * raises the next one. BuyMe and Achievements are handled without changing state. Show picks the
 * starting menu from the level just played and announces arena and dark-matter unlocks after a
 * campaign win. Enter and Leave add the host and its children to the UI manager and remove them
 * again.
 */
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;

using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

using Tao.OpenGl;
using Jalromex.Core;
using Jalromex;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.UI;
using Jalromex.Maths;

namespace Eufloria
{
    /// <summary>
    /// Message that asks the front end to switch to NextState.
    /// </summary>
    class FrontEndEvent : UiEventArgs
    {
        public FrontEnd.State NextState;

        public FrontEndEvent(FrontEnd.State nextState)
        {
            NextState = nextState;
        }
    }
    class FrontEnd : Window
    {
        /// <summary>
        /// Only states added to mWindows in the constructor can become current. About is redirected
        /// to Info, while BuyMe and Achievements are handled without a state change.
        /// </summary>
        public enum State
        {
            MainMenu,
            SinglePlayer,
            Skirmish,
            DarkMatter,
            Custom,
            Options,
            Unlock,
            Achievements,
            Quit,
            CheckVersion,
            Info,
            GameMode,
            About,
            BuyMe,
            NumStates,
        }
        /// <summary>
        /// Defaults to MainMenu, the first enum value, so the constructor's first message already
        /// finds a window to hide.
        /// </summary>
        FrontEnd.State mCurrentState;
        /// <summary>
        /// State-to-window lookup. Options maps to the game's shared options window rather than one
        /// made here.
        /// </summary>
        Dictionary<FrontEnd.State, Window> mWindows = new Dictionary<FrontEnd.State,Window>();

        FrontEndMainMenu mMainMenu;
        FrontEndSinglePlayerMenu mSPMenu;
        FrontEndArenaMenu mArenaMenu;
        FrontEndSinglePlayerMenu mDMMenu;
        FrontEndCustomLevelMenu mCustomMenu;
        QuitAppWindow mQuitAppWindow;
        FrontEndUnlockWindow mUnlockWindow;
        FrontEndInformationScreen mInfoScreen;
        FrontEndGameModeMenu mGameModeMenu;

        Asteroid mAsteroid;
        List<Structure> mTrees = new List<Structure>();

        internal FrontEndMainMenu MainMenu
        {
            get { return mMainMenu; }
            set { mMainMenu = value; }
        }
        public FrontEnd()
            : base(Game.UI, null, new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight))
        {
            Resizeable = false;
            Moveable = false;
            HasCloseButton = false;
            AnchorH = AnchorH.Right;
            AnchorV = AnchorV.Centre;

            mMainMenu = new FrontEndMainMenu(this);
            mSPMenu = new FrontEndSinglePlayerMenu(this, false);
            mArenaMenu = new FrontEndArenaMenu(this);
            // The same menu class serves dark matter, built with true instead of false.
            mDMMenu = new FrontEndSinglePlayerMenu(this, true);
            mCustomMenu = new FrontEndCustomLevelMenu(this);
            mQuitAppWindow = new QuitAppWindow(this);
            mUnlockWindow = new FrontEndUnlockWindow(this);
            mInfoScreen = new FrontEndInformationScreen(this);
            mGameModeMenu = new FrontEndGameModeMenu(this);

            mWindows.Add(State.MainMenu, mMainMenu);
            mWindows.Add(State.SinglePlayer, mSPMenu);
            mWindows.Add(State.Skirmish, mArenaMenu);
            mWindows.Add(State.DarkMatter, mDMMenu);
            mWindows.Add(State.Custom, mCustomMenu);
            mWindows.Add(State.Options, Game.Instance.OptionsWindow);
            mWindows.Add(State.Quit, mQuitAppWindow);
            mWindows.Add(State.Unlock, mUnlockWindow);
            mWindows.Add(State.Info, mInfoScreen);
            mWindows.Add(State.GameMode, mGameModeMenu);

            // Backdrop asteroid for the menus, set up by hand with a radius of 150 and room for 8
            // trees.
            mAsteroid = new Asteroid();
            mAsteroid.Activate(new Attributes(0.6f, 0.4f, 0.4f));
            mAsteroid.Position.X = 20.0f;
            mAsteroid.Position.Y = 30.0f;
            mAsteroid.Radius = 150.0f;
            mAsteroid.Owner = 1;
            mAsteroid.AddVisibilityMask(255);
            mAsteroid.TreeCap = 8;

            // Two trees are added; the first is levelled up once and the second four times.
            mAsteroid.GetSurfaceNode(0.2f);
            Structure t = mAsteroid.AddDysonTree();
            t.LevelUp();
            mTrees.Add(t);
            mAsteroid.GetSurfaceNode(1.5f);
            t = mAsteroid.AddDysonTree();
            t.LevelUp(); t.LevelUp(); t.LevelUp(); t.LevelUp();
            mTrees.Add(t);

            // Pre-grows the trees: 600 steps of 0.016 seconds give about 9.6 seconds of growth
            // before the first frame.
            for (int index = 0; index < 600; index++)
            {
                foreach (Structure s in mTrees)
                s.Update(0.016f);
            }

            // Sets the starting menu through the same path as any later navigation.
            ReceiveMessage(this, new FrontEndEvent(State.MainMenu));
        }
        public void SetInfoText(string key)
        {
            // Looks up the key in the string table and shows the text on the info screen.
            mInfoScreen.SetMessage(Game.GetString(key), 2.0f);
        }
        /// <summary>
        /// Adds the host window first, then each child; the three level menus also get their own
        /// Enter.
        /// </summary>
        public void Enter()
        {
            Game.UI.AddWindow(this);
            Show();
            foreach (Window w in mWindows.Values)
                Game.UI.AddWindow(w);
            mSPMenu.Enter();
            mDMMenu.Enter();
            mArenaMenu.Enter();
        }
        /// <summary>
        /// Reverses Enter, zeroing each child's Alpha as it is removed.
        /// </summary>
        public void Leave()
        {
            Game.UI.RemoveWindow(this);
            Hide();
            foreach (Window w in mWindows.Values)
            {
                w.Alpha = 0.0f;
                Game.UI.RemoveWindow(w);
            }
            mSPMenu.Leave();
            mDMMenu.Leave();
            mArenaMenu.Leave();
        }
        /// <summary>
        /// Hiding the host also hides every child window.
        /// </summary>
        public override void Hide()
        {
            foreach (Window w in mWindows.Values)
                w.Hide();

            base.Hide();
        }
        public override void Show()
        {
            // With no game in progress, no state message is sent: the current child stays and only
            // the host is shown.
            if (Game.Instance.ColonyGame != null)
            {
                switch (Game.Instance.ColonyGame.LevelType)
                {
                    // After a campaign the menu returns to the single-player screen, unless the
                    // dark-matter unlock below redirects it.
                    case Game.LevelType.Campaign:
                    State next_state = State.SinglePlayer;
                        if (Game.Instance.ColonyGame.Win)
                        {
                            int arena_level = 0;
                            // Winning certain campaign levels unlocks an arena; for example, level
                            // 20 gives arena 4 and level 14 gives arena 1. Any other level leaves
                            // arena_level at 0 and shows no dialog.
                            switch(Game.Instance.ColonyGame.LevelIndex)
                            {
                                case  24:
                                    arena_level = 8;
                                    break;
                                case  23:
                                    arena_level = 7;
                                    break;
                                case  22:
                                    arena_level = 6;
                                    break;
                                case  21:
                                    arena_level = 5;
                                    break;
                                case  20:
                                    arena_level = 4;
                                    break;
                                case  17:
                                    arena_level = 3;
                                    break;
                                case  16:
                                    arena_level = 2;
                                    break;
                                case  14:
                                    arena_level = 1;
                                    break;
                             }
                            if (arena_level > 0)
                            {
                                Dialog unlockedArena = new Dialog(string.Format(Game.GetString("UnlockedArena"), arena_level), true, false);
                                Game.UI.AddWindow(unlockedArena);
                                unlockedArena.AlwaysOnTop = true;
                                unlockedArena.CloseOnOK = true;
                                Game.UI.MoveWindowToTop(unlockedArena);
                            }

                            // Winning level 25 unlocks dark matter and sends the player to the
                            // main menu instead.
                            if (Game.Instance.ColonyGame.LevelIndex == 25)
                            {
                                Dialog unlockedDarkMatter = new Dialog(Game.GetString("UnlockedDarkMatter"), true, false);
                                Game.UI.AddWindow(unlockedDarkMatter);
                                unlockedDarkMatter.AlwaysOnTop = true;
                                unlockedDarkMatter.CloseOnOK = true;
                                Game.UI.MoveWindowToTop(unlockedDarkMatter);
                                next_state = State.MainMenu;
                            }
                        }
                        // Also sent after a loss, so the player lands back on the single-player
                        // menu.
                        ReceiveMessage(this, new FrontEndEvent(next_state));
                        break;
                    case Game.LevelType.Custom:
                        ReceiveMessage(this, new FrontEndEvent(State.Custom));
                        break;
                    case Game.LevelType.DarkMode:
                        ReceiveMessage(this, new FrontEndEvent(State.DarkMatter));
                        break;
                    case Game.LevelType.Arena:
                        ReceiveMessage(this, new FrontEndEvent(State.Skirmish));
                        break;
                    default:
                        ReceiveMessage(this, new FrontEndEvent(State.MainMenu));
                        break;
                    
                }
              
                
            }
           
            base.Show();
        }
        public void Reset()
        {
            mSPMenu.Reset();
            mArenaMenu.Reset();
            mDMMenu.Reset();
            mCustomMenu.Reset();
        }
        #region Window Overrides
        /// <summary>
        /// Returns false, so the host window claims no keyboard or mouse input.
        /// </summary>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            return false;
        }
        public override void Update()
        {
            // While a game exists, the backdrop stops updating, and both the Options check and the
            // base update are skipped.
            if (Game.Instance.ColonyGame != null)
                return;
            mAsteroid.Update(0.016f);

            // Options is left, returning to the main menu, once both the options window and the
            // language menu are hidden.
            if (mCurrentState == State.Options && Game.Instance.OptionsWindow.Hidden && Game.Instance.LanguageMenu.Hidden)
                ReceiveMessage(this, new FrontEndEvent(State.MainMenu));


            base.Update();
        }
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            
            if (message is FrontEndEvent)
            {
                FrontEndEvent e = message as FrontEndEvent;
                // BuyMe only launches an external page through Process.Start; the current window
                // and state stay as they are.
                if (e.NextState == State.BuyMe)
                {
                    Process.Start("http://www.game-store.example/read.php?page=208");
               }
                else if (e.NextState == State.Achievements)
                {
                    // At most one achievements viewer is added, looked up by its window name.
                    if (!Game.UI.ContainsWindow("AchievementsViewer"))
                    {
                        AchievementsViewer viewer = new AchievementsViewer();
                        Game.UI.AddWindow(viewer);
                    }
                }
                else
                {
                    // The outgoing child is hidden before mCurrentState changes.
                    mWindows[mCurrentState].Hide();
                    State next_state = e.NextState;
                    // About reuses the info screen, with the credits text and a width of 400.
                    if (next_state == State.About)
                    {
                        next_state = State.Info;
                        mInfoScreen.SetMessage(Game.GetString("Credits"), 2.0f);
                        mInfoScreen.Width = 400;
                    }
                    // Quit plays its sound at the sound-effect volume, cast to int.
                    if (next_state == State.Quit)
                    {
                        int voloume = (int)Globals.P.SoundEffectVolume;
                        Game.Instance.MiscSounds.PlaySound("quit", voloume);
                    }

                    mCurrentState = next_state;
                    mWindows[mCurrentState].Show();
                    // Raising the new child keeps it above the other windows.
                    Manager.MoveWindowToTop(mWindows[mCurrentState]);


                }
                // Every FrontEndEvent is consumed here; all other messages go to the base window.
                return true;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
       

        public override void Draw()
        {
            // The backdrop is drawn first: asteroid, then trees, then atmosphere. Both batches are
            // flushed before the rock overlay and widgets are drawn over them.
            mAsteroid.Render(1.0f);
            foreach (Structure s in mTrees)
                s.Render(1.0f);
            mAsteroid.RenderAtmosphere(1.0f);
            Batcher.Instance.Flush();
            Game.AtmosphereBlitter.Flush();
            Game.Instance.DrawAsteroidRock(false, new ColorF(1,1,1,0.25f));
            
            foreach (Widget w in mWidgets)
            {
                // Hidden widgets are still drawn while their DrawAlpha stays above 0.01.
                if (!w.Hidden || w.DrawAlpha > 0.01f)
                {
                    w.Draw();
                }
            }
        }
        #endregion Window Overrides
    }
}
