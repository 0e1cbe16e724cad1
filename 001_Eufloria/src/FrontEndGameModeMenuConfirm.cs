/*
 * Defines the message that carries a chosen settings mode, and the confirm window that applies it.
 * The game-mode menu sets Type and shows the window. Its OK button sends a message to the window
 * itself, which opens a separate dialog. Update polls that dialog: once a result arrives it writes
 * ClassicSettings, reloads defaults, saves, resets the dialog and hides. Hiding, whether through
 * Cancel or after applying, shows the parent menu again.
 */
using System;
using System.Text;
using Jalromex.UI;
namespace Eufloria
{
    class FrontEndGameModeMessage : UiEventArgs
    {
        public enum Message
        {
            UseOldSettings,
            UseNewSettings
        }

        /// <summary>
        /// Which mode was chosen: old maps to ClassicSettings 1 and new maps to 0.
        /// </summary>
        public Message Type;

        public FrontEndGameModeMessage(Message message)
        {
            Type = message;
        }
    }

    class FrontEndGameModeMenuConfirm : Window
    {
        Dialog mOK;
        FrontEndGameModeMenu mGMWParent;
        /// <summary>
        /// Defaults to UseOldSettings until the parent sets Type.
        /// </summary>
        FrontEndGameModeMessage.Message mType;

        /// <summary>
        /// Write-only; every assignment also refreshes the title to match.
        /// </summary>
        public FrontEndGameModeMessage.Message Type
        {
            set
            {
                mType = value;
                SetTitle();
            }
        }

        public FrontEndGameModeMenuConfirm(FrontEndGameModeMenu parent)
            : base(Game.UI, null, new System.Drawing.Rectangle(0, 0, 300, 150))
        {
            mGMWParent = parent;
            // Runs before any Type is set, so the first title is the one for the old-settings
            // choice.
            SetTitle();
            TitleTextSize = 2.0f;
            CentreTitle = true;
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            Hide();

            // Make dialog
            mOK = new Dialog(Game.GetString("GameModeConfirm4"), true, false);
            // The dialog is a separate window registered with the manager and hidden until OK is
            // pressed.
            Manager.AddWindow(mOK);
            mOK.Hide();

            this.ReceiveMessage(this, new OnResizeEventArgs());

            // Make OK button
            Button btn = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 100, 50));
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Bottom;
            btn.Text = Game.GetString("GameModeConfirm3");
            btn.AnchorOffsetRight = 52;
            btn.AnchorOffsetBottom = 8;
            btn.TextSize = 2.0f;
            AddWidget(btn);

            // Send message
            btn.OnReleasedMessage = new FrontEndGameModeMessage(mType).WithDestinationWidget(this);

            // Make Cancel button
            btn = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 100, 50));
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Bottom;
            btn.AnchorOffsetLeft = 52;
            btn.AnchorOffsetBottom = 8;
            btn.Text = Game.GetString("Cancel");
            btn.TextSize = 2.0f;
            AddWidget(btn);

            // Send message
            btn.OnReleasedMessage = new HideEventArgs().WithDestinationWidget(this);
        }


        public override void Update()
        {
            base.Update();

            // Any result other than NotFinished applies the chosen mode.
            if (mOK.Result != Dialog.DialogResult.NotFinished)
            {
                if (mType == FrontEndGameModeMessage.Message.UseNewSettings)
                {
                    Globals.P.ClassicSettings = 0;
                }
                else
                {
                    Globals.P.ClassicSettings = 1;
                }

                // Reload UI and game settings
                Game.Instance.ReloadDefaults();

                // Save
                Game.Instance.SaveSettings();

                mOK.Hide();
                // The result is set back to NotFinished; otherwise the next Update would apply the
                // setting again.
                mOK.Result = Dialog.DialogResult.NotFinished;
                // Goes through ReceiveMessage so the hide path also shows the parent menu.
                ReceiveMessage(this, new HideEventArgs());
            }
        }

        void SetTitle()
        {
            if (mType == FrontEndGameModeMessage.Message.UseNewSettings)
            {
                Title = Game.GetString("GameModeConfirm2");
            }
            else
            {
                Title = Game.GetString("GameModeConfirm1");
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is FrontEndGameModeMessage)
            {
                // Only the message kind is checked; the mode applied later comes from mType.
                mOK.Show();
                Manager.MoveWindowToTop(mOK);
            }

            if (message is HideEventArgs)
            {
                Hide();
                mGMWParent.Show();
            }

            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
