/*
 * Defines events for OK and Cancel presses, and a centred Dialog window that shows a wrapped
 * message with OK and/or Cancel buttons. The constructors join or store the message, and
 * SetMessage picks the narrowest width from 300 to 600 at which the text is under 400 pixels tall.
 * Init adds the buttons, centres the window and sends resize messages so the anchored layout is
 * worked out at once. Button presses come back through ReceiveMessage, which records Result and,
 * for OK with CloseOnOK set, closes the window.
 */
using Jalromex.UI;
using System.Drawing;
using System.Collections.Generic;
using Jalromex.Drawing;

namespace Eufloria
{
    /// <summary>
    /// Tells the game that the player clicked OK on a dialog.
    /// </summary>
    public class DialogResultOK : UiEventArgs
    {
    }

    /// <summary>
    /// Tells the game that the player clicked Cancel on a dialog.
    /// </summary>
    public class DialogResultCancel : UiEventArgs
    {
    }

    class Dialog : Window
    {
        /// <summary>
        /// Result keeps its default, NotFinished, until a button press sets OK or Cancel.
        /// </summary>
        public enum DialogResult { NotFinished, OK, Cancel }
        public DialogResult Result;

        string mSingleMessage;

        /// <summary>
        /// When true, OK closes the dialog as well as setting Result; Cancel here only sets Result.
        /// </summary>
        bool mCloseOnOK;

        public bool CloseOnOK
        {
            get { return mCloseOnOK; }
            set { mCloseOnOK = value; }
        }

        /// <summary>
        /// Creates a dialog box with a single message and an OK button that closes the dialog.
        /// </summary>
        public Dialog(string message) : this(message, true, false)
        {
            // Only this constructor turns CloseOnOK on; the others leave it false.
            mCloseOnOK = true;
        }

        /// <summary>
        /// A newline is appended after every line, so the list "a", "b" becomes "a\nb\n".
        /// </summary>
        public Dialog(List<string> message, bool OK, bool Cancel)
            : base(Game.UI, null, new Rectangle(0, 0, 300, 128))

        {
            float size = 2;
            string msg = "";
            foreach (string s in message)
            {
                msg += s + "\n";
            }

            SetMessage(msg, size);

            Init(OK, Cancel);
        }

        public Dialog(string message, bool OK, bool Cancel) : base(Game.UI, null, new Rectangle(0, 0, 300, 400))
        {
            float size = 2;
            SetMessage(message, size);

            Init(OK, Cancel);
        }

        private void SetMessage(string message, float textScale)
        {
            mSingleMessage = message;

            // Tries widths 300, 325, ... 600, measuring with 32 pixels taken off for margins, and
            // keeps the first width whose text is under 400 tall. If no width fits, Width and
            // Height keep whatever they already held before the padding below is added.
            for (int i = 300; i <= 600; i += 25)
            {
                // Find the height of the message at this width
                int msgHeight = (int)Manager.Font.GetStringHeight(mSingleMessage, new RectangleF(0, 0, i-32, Manager.Rect.Height), textScale);


                if (msgHeight < 400)
                {
                    Width = i;
                    Height = msgHeight;
                    break;
                }
            }

            // 32 pixels cover the side margins and 160 the top margin and button row; Draw
            // subtracts 32 and 72 back out for the text area.
            Width += 32;
            Height += 160;
        }

        private void Init(bool OK, bool Cancel)
        {
            


            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;

            int buttonWidth = 96;
            int padding = 8;

            // With neither button requested, OK is added anyway so the dialog always has a button.
            if (OK == false && Cancel == false)
            {
                OK = true;
            }

            Button okBtn = null;

            if (OK)
            {
                okBtn = new Button(Manager, Pane, new Rectangle(0, 0, buttonWidth, 64));
                okBtn.OnReleasedMessage = new DialogResultOK().WithDestinationWidget(this);
                okBtn.Text = Game.GetString("OK");
                okBtn.TextSize = 2;
                okBtn.AnchorV = AnchorV.Bottom;
                okBtn.AnchorH = AnchorH.Centre;
                okBtn.AnchorOffsetBottom = 4;
                // With both buttons, each is offset (96 + 8) / 2 = 52 from the centre, so their
                // centres are 104 apart and an 8-pixel gap is left between them.
                if (Cancel)
                    okBtn.AnchorOffsetRight = (uint)(buttonWidth + padding) / 2;
                Pane.AddWidget(okBtn);
            }

            Button cancelBtn = null;
            if (Cancel)
            {
                cancelBtn = new Button(Manager, Pane, new Rectangle(0, 0, buttonWidth, 64));
                cancelBtn.OnReleasedMessage = new DialogResultCancel().WithDestinationWidget(this);
                cancelBtn.Text = Game.GetString("Cancel");
                cancelBtn.TextSize = 2;
                cancelBtn.AnchorV = AnchorV.Bottom;
                cancelBtn.AnchorH = AnchorH.Centre;
                cancelBtn.AnchorOffsetBottom = 4;
                if (OK)
                    cancelBtn.AnchorOffsetLeft = (uint)(buttonWidth + padding) / 2;
                Pane.AddWidget(cancelBtn);
            }

            // Set the dialog in the centre
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            // The dialog and then each button get the resize message and an Update, so anchored
            // positions are in place before the first frame is drawn.
            UiEventArgs resizeMessage = new OnResizeEventArgs().WithDestinationWidget(this);
            ReceiveMessage(this, resizeMessage);
            Update();

            if (okBtn != null)
            {
                okBtn.ReceiveMessage(this, resizeMessage);
                okBtn.Update();
            }
            if (cancelBtn != null)
            {
                cancelBtn.ReceiveMessage(this, resizeMessage);
                cancelBtn.Update();
            }

            ReceiveMessage(this, new OnResizeEventArgs());
        }
        
        public override void Draw()
        {
            base.Draw();

            if (mSingleMessage != null)
            {
                // The text sits 16 pixels in from the left and top, with 72 pixels taken off the
                // height to keep it above the buttons.
                RectangleF textRect = WorldRect;
                textRect.Width -= 32;
                textRect.X += 16;
                textRect.Y += 16;
                textRect.Height -= 72;

                Manager.Font.Draw(mSingleMessage, textRect, BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Top, 0, new Jalromex.Core.ColorF(1, 1, 1, DrawAlpha), 2, true);
                Jalromex.Drawing.Batcher.Instance.Flush();
            }

        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is DialogResultOK)
            {
                Result = DialogResult.OK;
                if (mCloseOnOK)
                {
                    // Closing is requested by sending a CloseEventArgs to the dialog itself, which
                    // falls through to the base handler.
                    ReceiveMessage((Widget)this, new CloseEventArgs());
                }
                return true;
            }

            if (message is DialogResultCancel)
            {
                Result = DialogResult.Cancel;
                return true;
            }

            // Returning true for the two result events stops them reaching the base handler.
            return base.ReceiveMessage(SourceWidget, message);
        }


    }
}
