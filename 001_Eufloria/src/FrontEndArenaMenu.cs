using System.Drawing;
using Jalromex.UI;

namespace Eufloria
{
    /// <summary>
    /// Sent by an arena level button; Level counts from 1.
    /// </summary>
    class FrontEndArenaMenuEvent : UiEventArgs
    {
        public int Level;

        public FrontEndArenaMenuEvent(int level)
        {
            Level = level;
        }
    }

    /// <summary>
    /// The arena menu: one button per arena level, shown once that arena is unlocked or when the
    /// UnlockArenas setting unlocks them all. Picking a level fades into it.
    /// </summary>
    class FrontEndArenaMenu : Window
    {
        /// <summary>
        /// Arena levels run from 1 to 8; level n is unlocked by bit n-1 of ArenaUnlockMask.
        /// </summary>
        public const int NumArenas = 8;

        Button[] mButtons = new Button[NumArenas];
        ColourPickerWindow mColourPickerWindow;

        /// <summary>
        /// -1 means no level is chosen; any other value starts a fade into that level on every
        /// Update.
        /// </summary>
        int mCurrentLevel = -1;

        public FrontEndArenaMenu(FrontEnd parent)
            : base(Game.UI, parent, new Rectangle(0, 0, 400, 32))
        {
            Title = Game.GetString("PlayArena");
            CentreTitle = true;
            TitleTextSize = 2;
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            mColourPickerWindow = new ColourPickerWindow(Game.UI);

            Hide();

            // Buttons stack down the pane 44 pixels apart, below the large title; a locked level
            // leaves its gap.
            int height = 40;
            int vgap = 4;
            for (int i = 0; i < NumArenas; ++i)
            {
                Button b = new Button(Game.UI, Pane, new Rectangle(0, 0, Width - 32, height));
                b.AnchorH = AnchorH.Centre;
                b.AnchorV = AnchorV.Top;
                b.AnchorOffsetTop = (uint)(24 + i * (height + vgap));
                b.Text = Game.GetString("Arena") + " " + (i + 1);
                b.TextSize = 2;
                b.OnReleasedMessage = new FrontEndArenaMenuEvent(i + 1).WithDestinationWidget(this);
                Pane.AddWidget(b);
                mButtons[i] = b;
            }

            Button back = new Button(Game.UI, this, new Rectangle(0, 0, 150, 50));
            AddWidget(back);
            back.AnchorH = AnchorH.Centre;
            back.AnchorV = AnchorV.Bottom;
            back.AnchorOffsetBottom = 8;
            back.Text = Game.GetString("MainMenu");
            back.TextSize = 2;
            back.OnReleasedMessage = new FrontEndEvent(FrontEnd.State.MainMenu).WithDestinationWidget(Parent);

            // Room for the title bar and borders, the buttons, and the main menu button below them.
            Height = TitleBarSize + Manager.BaseWindowImage.Border * 2 + 24 + NumArenas * (height + vgap) + 66;

            ReceiveMessage(this, new OnResizeEventArgs());
        }

        public override void Show()
        {
            for (int i = 0; i < NumArenas; ++i)
            {
                if (Globals.P.UnlockArenas != 0 || (Globals.P.ArenaUnlockMask & (1 << i)) != 0)
                {
                    mButtons[i].Show();
                }
                else
                {
                    mButtons[i].Hide();
                }
            }

            mColourPickerWindow.Show();
            base.Show();
            Game.UI.MoveWindowToTop(mColourPickerWindow);

            // First time? show help
            if (Globals.P.SeenArenaIntro == 0)
            {
                Globals.P.SeenArenaIntro = 1;
                Dialog window = new Dialog(Game.GetString("ArenaIntro"), true, false);
                window.Name = "HelpDescription";
                Manager.AddWindow(window);
                window.AlwaysOnTop = true;
                window.CloseOnOK = true;
            }
        }

        public override void Hide()
        {
            CloseDialog();
            mColourPickerWindow.Hide();
            base.Hide();
        }

        private void CloseDialog()
        {
            Window window;
            if (Manager.GetWindow("HelpDescription", out window))
            {
                window.ReceiveMessage(null, new CloseEventArgs());
            }
        }

        public void Reset()
        {
            CloseDialog();
            mCurrentLevel = -1;
        }

        public override void Update()
        {
            // Resize is re-sent every frame so the menu stays centred after a change of
            // resolution.
            ReceiveMessage(this, new OnResizeEventArgs());

            if (mCurrentLevel != -1)
            {
                Game.Instance.FadeToLevel(Game.LevelType.Arena, mCurrentLevel, "Level_Arena_" + mCurrentLevel, true);
            }

            base.Update();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // Once a level is chosen, further picks are ignored so the fade cannot be changed
            // halfway.
            if (message is FrontEndArenaMenuEvent && mCurrentLevel == -1)
            {
                CloseDialog();
                Game.Instance.MiscSounds.PlaySound("playarena", (int)Globals.P.SoundEffectVolume);
                mCurrentLevel = ((FrontEndArenaMenuEvent)message).Level;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }

        /// <summary>
        /// Leave removes the colour picker from the UI and Enter adds it back, so each Leave is
        /// matched by an Enter.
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
