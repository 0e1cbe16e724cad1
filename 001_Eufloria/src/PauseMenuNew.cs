/*
 * A pause window, hidden at first and centred on screen, with four stacked buttons whose messages
 * are addressed to itself. ReceiveMessage handles them. Resume hides the menu and unpauses the
 * colony game. Options adds and shows the shared options window. Achievements opens a viewer when
 * none is open, and Quit opens a confirmation dialog. Update checks that dialog each frame,
 * quitting on OK and removing it on either answer. While the dialog exists, HandleInput returns
 * false without passing input to the window.
 */
using System.Text;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Input;

namespace Eufloria
{
    class PauseMenuNew : Window
    {
        /// <summary>
        /// Non-null only while a quit confirmation is open; it also guards input and stops
        /// duplicate dialogs.
        /// </summary>
        private Dialog mReallyQuit;

        public PauseMenuNew()
            : base(Game.UI, null, new Rectangle(0, 0, 200, 50))
        {
            HasCloseButton = false;
            HasHideButton = false;
            Title = Game.GetString("Paused");
            CentreTitle = true;
            TitleTextSize = 2;
            Resizeable = false;
            Hidden = true;
            Moveable = false;
            AlwaysOnTop = false;

            AddButton(0, Game.GetString("Resume"), new PauseMenuResume().WithDestinationWidget(this));
            AddButton(1, Game.GetString("Options"), new PauseMenuOptions().WithDestinationWidget(this));
            AddButton(2, Game.GetString("AchievementsViewer"), new PauseMenuAchieve().WithDestinationWidget(this));
            AddButton(3, Game.GetString("Quit"), new PauseMenuQuit().WithDestinationWidget(this));
        }

        private Button AddButton(int i, string label, UiEventArgs args)
        {
            int buttonHeight = (64);
            Button btnResign = new Button(this.Manager, this.Pane, new Rectangle(0, 0, Width - 8, buttonHeight));
            btnResign.AnchorH = AnchorH.Centre;
            // Top offsets 0, 64, 128 and 192 stack the buttons in the order they were added.
            btnResign.AnchorOffsetTop = (uint)(i * buttonHeight);
            btnResign.AnchorV = AnchorV.Top;
            btnResign.Text = label;
            btnResign.TextSize = 2;
            btnResign.OnReleasedMessage = args;
            this.Pane.AddWidget(btnResign);
            // The window grows with each button so the buttons stay inside it.
            Height += buttonHeight;
            return btnResign;
        }

        public override void Update()
        {
            base.Update();
            // The window is re-centred on every Update, after base.Update, so it follows changes
            // in screen size.
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            if (mReallyQuit != null)
            {
                if (mReallyQuit.Result == Dialog.DialogResult.OK)
                {
                    // Removing and clearing the dialog makes this branch run only once per
                    // confirmation.
                    Game.Instance.ColonyGame.Quit(false);
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
                else if (mReallyQuit.Result == Dialog.DialogResult.Cancel)
                {
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (mReallyQuit != null)
            {
                // Returning false here also keeps the pause buttons from reacting while the dialog
                // is open.
                return false;
            }
            return base.HandleInput(keys, mouse);
        }

        public void Toggle()
        {
            if (Hidden)
            {
                Pause();
            }
            else
            {
                Unpause();
            }
        }

        public void Unpause()
        {
            // Dropping an open dialog here means no confirmation is left behind when the menu
            // closes.
            if (mReallyQuit != null)
            {
                Manager.RemoveWindow(mReallyQuit);
                mReallyQuit = null;
            }
            Game.Instance.OptionsWindow.Hide();
            Hide();
        }

        public void Pause()
        {
            Show();
            // AlwaysOnTop is false, so the window is raised explicitly each time it opens.
            Manager.MoveWindowToTop(this);
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is PauseMenuResume)
            {
                Unpause();
                // Unpause alone only hides the menu; this branch also resumes the colony game.
                Game.Instance.ColonyGame.Unpause();
                return true;
            }
            else if (message is PauseMenuOptions && Game.Instance.ColonyGame.GameRunning())
            {
                // The options window is centred only if it was hidden, so one already open keeps
                // its position.
                if (Game.Instance.OptionsWindow.Hidden)
                {
                    Game.Instance.OptionsWindow.X = Game.Instance.ScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
                    Game.Instance.OptionsWindow.Y = Game.Instance.ScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
                }
                // The front end takes the options window out of the UI when a level starts.
                Game.UI.AddWindow(Game.Instance.OptionsWindow);
                Game.Instance.OptionsWindow.Show();
                return true;
            }
            else if (message is PauseMenuQuit && Game.Instance.ColonyGame.GameRunning())
            {
                // Repeated Quit clicks reuse the open dialog instead of stacking new ones.
                if (mReallyQuit == null)
                {
                    mReallyQuit = new Dialog(Game.GetString("Resign"), true, true);
                    Game.UI.AddWindow(mReallyQuit);
                }
                return true;
            }
            else if (message is PauseMenuAchieve && !Game.UI.ContainsWindow("AchievementsViewer"))
            {
                AchievementsViewer av = new AchievementsViewer();

                Game.UI.AddWindow(av);
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
