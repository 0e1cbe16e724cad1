/*
 * Builds the main menu: a centred column of buttons, each sending a FrontEndEvent for its state to
 * the parent, with the game title and version text drawn over the screen. On construction and on
 * every Show, it may start a background thread that downloads a version file and parses it. Any
 * newer version found is kept in a static string, and the thread flags completion through
 * OnUpdateCheckComplete. Draw appends the notice only after that flag is set. Show also decides
 * each time whether the dark matter button is active.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using SdlDotNet.Input;

using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Drawing;
using System.Threading;
using System.Net;

namespace Eufloria
{
    class FrontEndMainMenu : Window
    {
        public enum UpdateState
        {
            Idle,
            Checking,
            Complete
        }

        /// <summary>
        /// Static, so a notice found by one menu instance is seen by all of them, and it stays set
        /// once written.
        /// </summary>
        public static string UpdateString
        {
            get { return mUpdateString; }
            set { mUpdateString = value; }
        }

        uint mNumButtons;
        /// <summary>
        /// Guards CheckForUpdate so each menu instance starts at most one check.
        /// </summary>
        bool mCheckedForUpdate = false;

        static string mUpdateString = null;
        System.Threading.Thread mUpdateThread = null;
        static WebClient wc;
        UpdateState mUpdateState;

        // Nice to create a thread here so we don't hold the game up while this is happening
        static void Checker(object obj)
        {
            // Runs on the worker thread with the menu passed in as obj. Download errors are
            // swallowed, which leaves file null so no notice is set, and completion is reported
            // either way.
            FrontEndMainMenu menu = (FrontEndMainMenu)obj;

            byte[] file = null;
            wc = new WebClient();
            try
            {
                file = wc.DownloadData(new Uri("http://www.game-updates.example/files/version.txt"));
            }
            catch { }

            if (file != null)
            {
                DownloadComplete(file);
            }

            menu.OnUpdateCheckComplete();
        }

        /// <summary>
        /// Aborts the check thread if one exists and drops the reference; the update state is left
        /// unchanged.
        /// </summary>
        public void Kill()
        {
            if (mUpdateThread != null)
            {
                mUpdateThread.Abort();
            }
            mUpdateThread = null;
        }

        private static void DownloadComplete(byte[] file)
        {
            int newMajorVersion = Game.Instance.MajorVersion;
            int newMinorVersion = Game.Instance.MinorVersion;
            bool dodgy = false;

            // Byte 0 is read as the major digit and bytes 2 and 3 as the two minor digits,
            // skipping byte 1. A file starting 1.12 gives major 1 and minor 12. Files shorter than
            // 4 bytes keep the current version and set no notice.
            if (file != null && file.Length >= 4)
            {
                newMajorVersion = file[0] - '0';
                byte tens = (byte)(file[2] - '0');
                byte digits = (byte)(file[3] - '0');

                newMinorVersion = tens * 10 + digits;

                // new version, we need to let the player know about it
                if (newMajorVersion > Game.Instance.MajorVersion ||
                    (Game.Instance.MajorVersion <= newMajorVersion && newMinorVersion > Game.Instance.MinorVersion))
                {
                    // A version counts as newer when its major number is higher, or when its major
                    // number is not lower and its minor number is higher. Running 1.10, a file
                    // with 1.12 sets the notice but one with 0.99 does not.
                    dodgy = true;
                }
            }

            if (dodgy)
            {
                // The minor number is padded to two digits, so 5 shows as 05.
                UpdateString = string.Format(Game.GetString("UpdateVersion"),
                    newMajorVersion,
                    newMinorVersion.ToString("00"));
            }
        }

        /// <summary>
        /// Maps each menu state to its button, so Show can relabel the dark matter entry.
        /// </summary>
        Dictionary<FrontEnd.State, Button> mButtons = new Dictionary<FrontEnd.State, Button>();

        public FrontEndMainMenu(FrontEnd parent) 
            : base(Game.UI, parent, new Rectangle(0, 0, 400, 32))
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;
            AnchorOffsetTop = 8;
         
            AddButton(FrontEnd.State.SinglePlayer, Game.GetString("PlayCampaign"));
            AddButton(FrontEnd.State.Skirmish, Game.GetString("PlayArena"));
            AddButton(FrontEnd.State.DarkMatter, Game.GetString("DarkMatterMode"));
            AddButton(FrontEnd.State.Custom, Game.GetString("CustomMap"));
            AddButton(FrontEnd.State.Unlock, Game.GetString("UnlockFeatures"));
            AddButton(FrontEnd.State.Achievements, Game.GetString("AchievementsViewer"));
            AddButton(FrontEnd.State.Options, Game.GetString("Options"));
            AddButton(FrontEnd.State.GameMode, Game.GetString("GameMode"));
            AddButton(FrontEnd.State.About, Game.GetString("About"));
            AddButton(FrontEnd.State.Quit, Game.GetString("Quit"));

            CheckForUpdate();
        }

        public void CheckForUpdate()
        {
            // Runs only if the update-check option is on. Because Show calls this too, turning the
            // option on later starts the check on the next Show.
            if (Globals.P.UpdateCheck != 0 && !mCheckedForUpdate)
            {
                mCheckedForUpdate = true;
                mUpdateState = UpdateState.Checking;
                mUpdateThread = new System.Threading.Thread(new ParameterizedThreadStart(Checker));
                mUpdateThread.Start(this);
            }
        }

        public void OnUpdateCheckComplete()
        {
            mUpdateState = UpdateState.Complete;
        }

        public override void Show()
        {
            // Dark matter mode unlocks through the unlock flag or a level progress of 25 or more.
            // While it is locked, the button shows ? and has no release message.
            bool unlocked_dark_matter = false;
            if (Globals.P.UnlockDarkMode == 1)
            {
                unlocked_dark_matter = true;
            }

            int level = Globals.P.LevelProgress;
            if (level >= 25)
            {
                unlocked_dark_matter = true;
            }

            if(unlocked_dark_matter)
            {
                mButtons[FrontEnd.State.DarkMatter].Text = Game.GetString("DarkMatterMode");
                mButtons[FrontEnd.State.DarkMatter].OnReleasedMessage = new FrontEndEvent(FrontEnd.State.DarkMatter).WithDestinationWidget(Parent);
            }
            else
            {
                mButtons[FrontEnd.State.DarkMatter].Text = "?";
                mButtons[FrontEnd.State.DarkMatter].OnReleasedMessage = null;
            }

            CheckForUpdate();
            base.Show();
        }

        private void AddButton(FrontEnd.State nextState, string text)
        {
            // Each button is 40 high with a 4-pixel gap and is placed 16 + n * 44 from the top.
            // The window grows by 44 per button, so ten buttons take it from 32 to 472 pixels.
            int height = 40;
            int vgap = 4;
            Button button = new Button(Game.UI, this, new Rectangle(0, 0, Width - 8, height));
            AddWidget(button);

            mButtons[nextState] = button;

            button.AnchorH = AnchorH.Centre;
            button.AnchorV = AnchorV.Top;
            button.AnchorOffsetTop = (uint)(16 + mNumButtons * (height + vgap));
            button.Text = text;
            button.TextSize = 2.0f;
            button.OnReleasedMessage = new FrontEndEvent(nextState).WithDestinationWidget(Parent);
            ++mNumButtons;
            Height += height + vgap;
        }

        public override void Update()
        {
            // A resize message is sent every frame before the base update.
            ReceiveMessage(this, new OnResizeEventArgs());
            base.Update();
        }

        public override void Draw()
        {
            base.Draw();
            // The title colour inverts the backdrop's RGB, using the window's draw alpha; a
            // backdrop of (0.2, 0.3, 0.4) gives (0.8, 0.7, 0.6).
            ColorF c = Game.Instance.BackdropColour;
            c.R = 1 - c.R;
            c.G = 1 - c.G;
            c.B = 1 - c.B;
            c.A = DrawAlpha;
            BitmapFont font = Game.Font;
            font.Draw(Game.GetString("Eufloria"),
                new RectangleF(0, 0, Game.Instance.ScreenWidth, 60),
                BitmapFont.HorizontalJustification.Centre,
                BitmapFont.VerticalJustification.Centre,
                0, c, 3.5f, false);

            // The version line is a 32-pixel strip that ends 8 pixels above the bottom of the
            // screen.
            RectangleF verInfo = new RectangleF(0, Game.Instance.ScreenHeight - 32 - 8, Game.Instance.ScreenWidth, 32);
            string txt = string.Format(Game.GetString("CurrentVersion"), Game.Instance.MajorVersion, Game.Instance.MinorVersion.ToString("00"));
            // The update notice appears only after the check thread reports completion, and only
            // if that check found a newer version.
            if (mUpdateState == UpdateState.Complete)
            {
                if (UpdateString != null)
                {
                    txt = txt + " {cff0000}" + UpdateString + "{c000000}";
                }
            }

            font.Draw(txt, verInfo,
                BitmapFont.HorizontalJustification.Centre,
                BitmapFont.VerticalJustification.Top,
                0, new ColorF(0, 0, 0, DrawAlpha), 1.3f, false);
        }
    }
}
