/*
 * A centred, always-on-top front-end message box that starts hidden and has an OK button. Pressing
 * OK sends a FrontEndEvent for the main menu state to the parent widget. SetMessage stores the
 * text and sizes the window to fit it. Draw writes the text inside margins that match that sizing,
 * and each Update sends the window a resize message so its anchors keep it centred.
 */
using System;
using System.Text;
using System.Drawing;

using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.UI;

namespace Eufloria
{
    class FrontEndInformationScreen : Window
    {
        private String mMessage = "";

        private float mTextScale = 2.0f;

        public FrontEndInformationScreen(Widget parent)
            : base(Game.UI, parent, new System.Drawing.Rectangle(0, 0, 300, 100))
        {
            Moveable = false;
            Resizeable = false;
            HasCloseButton = false;
            AlwaysOnTop = true;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            Hide();

            Button close = new Button(Game.UI, this, new Rectangle(0, 0, 100, 50));
            close.Text = Game.GetString("OK");
            close.TextSize = 2.0f;
            close.AnchorH = AnchorH.Centre;
            close.AnchorV = AnchorV.Bottom;
            close.AnchorOffsetBottom = 8;
            // The event is addressed to the parent, so the parent decides what returning to the
            // main menu does.
            close.OnReleasedMessage = (new FrontEndEvent(FrontEnd.State.MainMenu)).WithDestinationWidget(Parent);
            AddWidget(close);
        }

        /// <summary>
        /// Expands to fit the given text. Stops expanding if the height required becomes larger than 400.
        /// </summary>
        public void SetMessage(String message, float textScale)
        {
            mTextScale = textScale;
            mMessage = message;

            // Tries widths from 300 to 600 in steps of 25 and keeps the first one whose wrapped
            // text is under 400 high. Text is measured at the width less 32, the same width Draw
            // uses.
            for (int i = 300; i <= 600; i += 25)
            {
                int h = (int)Manager.Font.GetStringHeight(mMessage, new RectangleF(0.0f, 0.0f, i - 32, Manager.Rect.Height), textScale);
                if (h < 400)
                {
                    Width = i;
                    Height = h;
                    break;
                }
            }
            // The padding matches Draw: 32 covers the two 16-pixel side margins, and 72 is the
            // part of the height Draw leaves out of the text area. For example, width 300 with
            // 250-high text gives 332 by 410.
            Width += 32;
            Height += 72 + 88;
        }

        public override void Draw()
        {
            base.Draw();

            if (mMessage != null)
            {
                // The text area is inset 16 pixels at the left and top, and stops 72 pixels above
                // the bottom, where the OK button sits.
                RectangleF r = (RectangleF)WorldRect;
                r.Width -= 32.0f;
                r.X += 16.0f;
                r.Y += 16.0f;
                r.Height -= 72.0f;
                Manager.Font.Draw(mMessage, r,
                    BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Top, 0.0f,
                    new ColorF(1.0f, 1.0f, 1.0f, DrawAlpha), mTextScale, true);
                Batcher.Instance.Flush();
            }
        }
        public override void Update()
        {
            // The window sends itself a resize event every frame, so its size and centred
            // anchoring are applied again after SetMessage changes them.
            ReceiveMessage(this, new OnResizeEventArgs());
            base.Update();
        }
    }
}
