/*
 * Front-end window for choosing between the classic and the new game settings. A label and a
 * button for each mode share the same spot. SetButtons shows the label for the mode that is active
 * in Globals.P.ClassicSettings and the button for the other mode, so only the unselected mode can
 * be clicked. Pressing that button sends a FrontEndGameModeMessage to this window, which passes
 * the chosen type to the confirm window, raises it and hides itself; the confirm window shows this
 * menu again when it hides. Done sends the parent back to the main menu.
 */
using System;
using System.Text;
using Jalromex.Core;
using Jalromex.UI;

namespace Eufloria
{
    class FrontEndGameModeMenu : Window
    {
        /// <summary>
        /// A separate top-level window owned by this menu; it calls Show on this menu when it
        /// hides.
        /// </summary>
        FrontEndGameModeMenuConfirm mConfirmWindow;
        Label mLabelClassic;
        Label mLabelNew;
        Button mButtonClassic;
        Button mButtonNew;

        public FrontEndGameModeMenu(Widget parent)
            : base(Game.UI, parent, new System.Drawing.Rectangle(0, 0, 300, 304))
        {
            Title = Game.GetString("GameMode2");
            TitleTextSize = 2.0f;
            CentreTitle = true;
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            Hide();

            // Runs a resize pass so the window lays itself out from its anchors before any
            // children are added.
            this.ReceiveMessage(this, new OnResizeEventArgs());

            // Make confirm
            mConfirmWindow = new FrontEndGameModeMenuConfirm(this);
            Manager.AddWindow(mConfirmWindow);
            mConfirmWindow.Hide();

            // The confirm window's initial type follows the current setting, which also sets its
            // title.
            if (Globals.P.ClassicSettings == 1)
            {
                mConfirmWindow.Type = FrontEndGameModeMessage.Message.UseOldSettings;
            }
            else
            {
                mConfirmWindow.Type = FrontEndGameModeMessage.Message.UseNewSettings;
            }

            // Make classic label
            Label label = new Label(Game.UI, this, new System.Drawing.Rectangle(0, 0, 200, 90));
            AddWidget(label);
            label.TextSize = 2.0f;
            label.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 0.4f);
            label.Text = Game.GetString("GameMode3");
            label.AnchorH = AnchorH.Centre;
            label.AnchorV = AnchorV.Top;
            label.AnchorOffsetTop = 50;
            // This label has the same size and top offset as the classic button below, so one of
            // the two covers the other's place.
            mLabelClassic = label;

            // Make classic button
            Button btn = new Button(Game.UI, this, new System.Drawing.Rectangle(0, 0, 200, 90));
            AddWidget(btn);
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Top;
            btn.Text = Game.GetString("GameMode3");
            btn.TextSize = 2.0f;
            btn.AnchorOffsetTop = 50;
            mButtonClassic = btn;

            // Select message
            btn.OnReleasedMessage = new FrontEndGameModeMessage(FrontEndGameModeMessage.Message.UseOldSettings).WithDestinationWidget(this);


            // Make New label
            label = new Label(Game.UI, this, new System.Drawing.Rectangle(0, 0, 200, 90));
            AddWidget(label);
            label.TextSize = 2.0f;
            label.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 0.4f);
            label.Text = Game.GetString("GameMode4");
            label.AnchorH = AnchorH.Centre;
            label.AnchorV = AnchorV.Top;
            label.AnchorOffsetTop = 150;
            mLabelNew = label;

            // Make New button
            btn = new Button(Game.UI, this, new System.Drawing.Rectangle(0, 0, 200, 90));
            AddWidget(btn);
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Top;
            btn.AnchorOffsetTop = 150;
            btn.Text = Game.GetString("GameMode4");
            btn.TextSize = 2.0f;
            mButtonNew = btn;

            // Select message
            btn.OnReleasedMessage = new FrontEndGameModeMessage(FrontEndGameModeMessage.Message.UseNewSettings).WithDestinationWidget(this);


            // Called only after all four label and button widgets exist, because it shows or hides
            // each of them.
            SetButtons();

            // Make Done button
            btn = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 100, 50));
            btn.TextSize = 2.0f;
            btn.Text = Game.GetString("Done");
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorV = AnchorV.Bottom;
            btn.AnchorOffsetBottom = 8;

            // Send Done message
            btn.OnReleasedMessage = new FrontEndEvent(FrontEnd.State.MainMenu).WithDestinationWidget(Parent);
            // The Done button returns to the main menu via a FrontEndEvent sent to the parent.
            AddWidget(btn);
        }

        /// <summary>
        /// A value of 1 means classic is active: the classic label and the new button are shown.
        /// Any other value shows the new label and the classic button.
        /// </summary>
        void SetButtons()
        {
            if (Globals.P.ClassicSettings == 1)
            {
                mButtonClassic.Hide();
                mLabelClassic.Show();
                mLabelNew.Hide();
                mButtonNew.Show();
            }
            else
            {
                mButtonNew.Hide();
                mLabelNew.Show();
                mLabelClassic.Hide();
                mButtonClassic.Show();
            }
        }

        /// <summary>
        /// Reapplies the visibility of the labels and buttons, because the confirm window may have
        /// changed the setting while this menu was hidden.
        /// </summary>
        public override void Show()
        {
            base.Show();

            SetButtons();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is FrontEndGameModeMessage)
            {
                FrontEndGameModeMessage msg = (FrontEndGameModeMessage)message;

                // Make confirm window appear
                mConfirmWindow.Type = msg.Type;
                mConfirmWindow.Show();
                Manager.MoveWindowToTop(mConfirmWindow);
                // This menu stays hidden until the confirm window hides and shows it again; the
                // message still goes on to the base handler.
                Hide();
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
