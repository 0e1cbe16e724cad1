/*
 * Full-screen chapter and level chooser for campaign or dark-mode play. Five ChapterPanels sit 900
 * pixels apart on a horizontal strip; Update eases the strip toward the current chapter and shows
 * only that chapter's panel. Events from the panels and buttons can switch chapter, select a level
 * for the blurb panel, open help, or set mCurrentLevel. Once mCurrentLevel is not -1, Update asks
 * the game to fade into that level on every frame, and chapter or play requests are ignored. Enter
 * and Leave add the colour picker to the UI manager and remove it; Hide and Reset close the help
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalromex.UI;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Core;
using static Jalromex.Drawing.BitmapFont;

namespace Eufloria
{
    class FrontEndSinglePlayerMenu : Window
    {
        /// <summary>
        /// Index of the shown chapter, from 0 to 4; it is clamped when taken from saved progress.
        /// </summary>
        int mCurrentChapter;
        /// <summary>
        /// Scroll position of the chapter strip in pixels; it lags behind mCurrentChapter times
        /// mChapterSpacing.
        /// </summary>
        float mCurrentX = 0.0f;
        int mChapterSpacing = 900;
        List<ChapterPanel> mChapters = new List<ChapterPanel>();
        ColourPickerWindow mColourPickerWindow;
        FrontEndSinglePlayerBlurbPanel mBottomPanel;
        private bool mDarkMode;

        public bool DarkMode
        {
            get { return mDarkMode; }
            set { mDarkMode = value; }
        }

        public FrontEndSinglePlayerMenu(FrontEnd parent, bool darkMode)
            : base(Game.UI, parent, new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight))
        {
            mDarkMode = darkMode;

            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Fill;
            AnchorV = AnchorV.Fill;

            mColourPickerWindow = new ColourPickerWindow(Game.UI);

            Hide();

            // GoToCurrentChapter sets mCurrentX directly, so the strip starts on the player's
            // chapter without sliding there.
            Reset();

            // Make chapters 
            for (int i = 0; i < 5; ++i)
            {
                // Each panel is told its chapter index and mode.
                ChapterPanel cp = new ChapterPanel(this, i, mDarkMode);
                mChapters.Add(cp);
                AddWidget(cp);
            }

            // Make main menu button
            Button btn = new Button(Game.UI, this, new Rectangle(0, 0, 150, 50));
            AddWidget(btn);
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Bottom;
            btn.AnchorOffsetBottom = 32;
            btn.Text = Game.GetString("MainMenu");
            btn.TextSize = 2.0f;
            btn.OnReleasedMessage = new FrontEndEvent(FrontEnd.State.MainMenu).WithDestinationWidget(this.Parent);

            // Make help button
            Button helpButton = new Button(Game.UI, this, new Rectangle(0, 0, 50, 50));
            AddWidget(helpButton);
            helpButton.AnchorH = AnchorH.Right;
            helpButton.AnchorV = AnchorV.Bottom;
            helpButton.AnchorOffsetBottom = 32;
            helpButton.AnchorOffsetRight = 32;
            helpButton.Text = "?";
            helpButton.TextSize = 2.0f;
            // The help button sends to this window, where the Help action opens the intro dialog.
            helpButton.OnReleasedMessage = new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Help, -1).WithDestinationWidget(this);

            // Make bottom panel
            mBottomPanel = new FrontEndSinglePlayerBlurbPanel(this, true);
            AddWidget(mBottomPanel);
            mBottomPanel.Hide();
            mBottomPanel.AnchorH = AnchorH.Centre;

            // Force our own size
            this.ReceiveMessage(this, new OnResizeEventArgs());
        }

        public override void Show()
        {
            // Dark mode inverts the RGB parts of the default backdrop and leaves alpha unchanged;
            // for example, 0.9, 0.8, 0.7 becomes 0.1, 0.2, 0.3.
            if (mDarkMode)
            {
                ColorF bdCol = Game.Instance.DefaultBackdropColour;
                bdCol.R = 1 - bdCol.R;
                bdCol.G = 1 - bdCol.G;
                bdCol.B = 1 - bdCol.B;
                Game.Instance.TargetBackdropColour = bdCol;
            }
            else
            {
                Game.Instance.TargetBackdropColour = Game.Instance.DefaultBackdropColour;
            }


            mColourPickerWindow.Show();
            base.Show();
            // Raises the colour picker above this window, which was just shown.
            Game.UI.MoveWindowToTop(mColourPickerWindow);

            // First time? show help
            if (DarkMode)
            {
                // The flag is set before the help message is sent, so the intro is shown
                // automatically only while the flag is 0.
                if (Globals.P.SeenDarkIntro == 0)
                {
                    Globals.P.SeenDarkIntro = 1;
                    ReceiveMessage(this, new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Help, -1).WithDestinationWidget(this));
                }
            }
            else
            {
                if (Globals.P.SeenCampaignIntro == 0)
                {
                    Globals.P.SeenCampaignIntro = 1;
                    ReceiveMessage(this, new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Help, -1).WithDestinationWidget(this));
                }
            }

            // Snaps the strip to the chapter reached by saved progress whenever the menu is shown.
            GoToCurrentChapter();
        }

        public override void Hide()
        {
            CloseDialog();
            Game.Instance.TargetBackdropColour = Game.Instance.DefaultBackdropColour;
            mColourPickerWindow.Hide();
            base.Hide();
        }


        private void CloseDialog()
        {
            Window window;
            // Finds the help dialog by the name given to it in the Help case; nothing happens if
            // it is not open.
            if (Manager.GetWindow("HelpDescription", out window))
            {
                window.ReceiveMessage(null, new CloseEventArgs());
            }
        }

        public void Reset()
        {
            CloseDialog();
            GoToCurrentChapter();
            // Clears any chosen level, so Update stops starting one and play requests are accepted
            // again.
            mCurrentLevel = -1;
        }

        void GoToCurrentChapter()
        {
            if (DarkMode)
            {
                // Each chapter holds five levels: progress 12 gives chapter 2, and progress 27
                // gives 5, which the next line clamps to 4.
                mCurrentChapter = Globals.P.LevelProgress2 / 5;
            }
            else
            {
                mCurrentChapter = Globals.P.LevelProgress / 5;
            }
            
            if (mCurrentChapter > 4) mCurrentChapter = 4;
            mCurrentX = (mCurrentChapter * mChapterSpacing);
        }

        private int mCurrentLevel = -1;


        public override void Update()
        {
            mBottomPanel.Y = (int)(Game.Instance.ScreenHeight * 0.6f);
            // Repeats the resize pass every frame so the layout follows the current screen size.
            this.ReceiveMessage(this, new OnResizeEventArgs());

            // Moves 10% of the remaining distance each frame; scrolling from chapter 0 to chapter
            // 1 gives 90, then 171, and so on toward 900.
            mCurrentX += ((mCurrentChapter * mChapterSpacing) - mCurrentX) * 0.1f;

            for (int i = 0; i < 5; ++i)
            {
                // Centres the current chapter; with width 1280, panel width 600 and mCurrentX 900,
                // chapter 1 lands at 640 - 300 - 900 + 900 = 340.
                mChapters[i].X = Width / 2 - mChapters[i].Width / 2 - (int)mCurrentX +(i*mChapterSpacing);

                // Hide chapters?
                if (i == mCurrentChapter)
                {
                    mChapters[i].Show();
                }
                else
                {
                    mChapters[i].Hide();
                }
            }

            // Play a level?
            if (mCurrentLevel != -1)
            {
                // The chosen level is requested on every Update for as long as mCurrentLevel is
                // set; the name is padded to two digits, so level 7 becomes Level_07.
                Game.LevelType lt = Game.LevelType.Campaign;
                if (mDarkMode) lt = Game.LevelType.DarkMode;
                
                Game.Instance.FadeToLevel(lt, mCurrentLevel, "Level_" + mCurrentLevel.ToString("00"), true);
            }

            base.Update();
        }

        public override void Draw()
        {
            // Unbinding the texture makes the header quad draw as plain colour, and the blend
            // function applies its per-vertex alpha.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            int sw, sh;
            float backAlpha = DrawAlpha * 0.75f;
            sw = Game.Instance.ScreenWidth;
            sh = Game.Instance.ScreenHeight;
            int headerHeight = 172;
            {
                // The header band runs from fully transparent at sh - headerHeight to backAlpha at
                // sh.
                Gl.glBegin(Gl.GL_QUADS);
                {
                    Gl.glColor4f(0.0f, 0.0f, 0.0f, 0.0f);
                    Gl.glVertex2i(0, sh - headerHeight);

                    Gl.glColor4f(0.0f, 0.0f, 0.0f, 0.0f);
                    Gl.glVertex2i(sw, sh - headerHeight);

                    Gl.glColor4f(0.0f, 0.0f, 0.0f, backAlpha);
                    Gl.glVertex2i(sw, sh);

                    Gl.glColor4f(0.0f, 0.0f, 0.0f, backAlpha);
                    Gl.glVertex2i(0, sh);
                }
                Gl.glEnd();
            }

            ColorF fgColour = new ColorF(0.0f, 0.0f, 0.0f, DrawAlpha);
            if (mDarkMode)
            {
                fgColour = new ColorF(1.0f, 1.0f, 1.0f, DrawAlpha);
            }

            // The string key is 1-based, so chapter index 0 shows the Chapter1 text.
            Game.Font.Draw(Game.GetString("Chapter" + (mCurrentChapter+1)), new RectangleF(0, 0, Game.Instance.ScreenWidth, (headerHeight * 0.8f)), HorizontalJustification.Centre, VerticalJustification.Bottom, 0.0f, fgColour, 3, false);

            // Draw children
            foreach (Widget child in mWidgets)
            {
                // Hidden children are still drawn while their alpha is above 0.01, which lets them
                // finish fading out.
                if (!child.Hidden || child.DrawAlpha > 0.01f)
                {
                    child.Draw();
                }
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is OnMouseClickArgs)
            {
                // Any mouse click first deselects the blurb panel.
                mBottomPanel.OnDeselected();
            }

            if (message is FrontEndSinglePlayerMenuEvent)
            {
                FrontEndSinglePlayerMenuEvent evt = (FrontEndSinglePlayerMenuEvent)message;

                switch (evt.Result)
                {
                    case FrontEndSinglePlayerMenuEvent.Action.Chapter:
                        CloseDialog();

                        // Chapter switching is ignored once a level has been chosen to start.
                        if (mCurrentLevel != -1) break;
                        mCurrentChapter = evt.Data;
                        mBottomPanel.OnDeselected();
                        break;
                    case FrontEndSinglePlayerMenuEvent.Action.PlayLevel:
                        CloseDialog();

                        if (mCurrentLevel != -1) break;

                        if (DarkMode)
                        {
                            Game.Instance.MiscSounds.PlaySound("playdark", (int)Globals.P.SoundEffectVolume);
                        }
                        else
                        {
                            Game.Instance.MiscSounds.PlaySound("playstory", (int)Globals.P.SoundEffectVolume);
                        }
                        // Setting the level here makes Update begin the fade into it on the next
                        // frame.
                        mCurrentLevel = evt.Data;
                        break;
                    case FrontEndSinglePlayerMenuEvent.Action.Help:
                        // Only one help dialog is created at a time, because the check uses the
                        // same name that the dialog is given below.
                        if (!Manager.ContainsWindow("HelpDescription"))
                        {
                            string txt;

                            if (mDarkMode)
                            {
                                txt = "DarkModeIntro";
                            }
                            else
                            {
                                txt = "CampaignIntro";
                            }

                            txt = Game.GetString(txt);

                            Dialog window = new Dialog(txt, true, false);
                            window.Name = "HelpDescription";
                            Manager.AddWindow(window);
                            window.AlwaysOnTop = true;
                            window.CloseOnOK = true;
                        }
                        break;
                    // Any other action selects level evt.Data and shows it in the blurb panel.
                    default:
                        CloseDialog();
                        mBottomPanel.OnSelectedNewLevel(evt.Data, mDarkMode);
                        break;
                }
            }
            return base.ReceiveMessage(SourceWidget, message);
        }


        /// <summary>
        /// Makes the colour picker fully transparent and removes it from the UI manager; Enter adds
        /// it back.
        /// </summary>
        public void Leave()
        {
            CloseDialog();
            mColourPickerWindow.Alpha = 0.0f;
            Game.UI.RemoveWindow(mColourPickerWindow);
        }

        public void Enter()
        {
            Game.UI.AddWindow(mColourPickerWindow);
        }
    }
}
