/*
 * Builds a hidden front-end window of sticky toggle buttons that switch unlock flags in the
 * Globals.P settings. There are five chapter buttons, one arena button and one dark matter button.
 * Each toggle starts pressed or released to match its current setting. Each toggle carries a
 * pressed message and a released message addressed back to this window, and ReceiveMessage writes
 * 1 or 0 into the matching setting. An exit button sends a main-menu event to the parent window.
 */
using System.Drawing;
using Jalromex;
using Jalromex.UI;

using Button = Jalromex.UI.Button;
using Label = Jalromex.UI.Label;

namespace Eufloria
{
    /// <summary>
    /// On tells a press from a release. Data holds the 1-based chapter number for Chapter messages
    /// and stays -1 for the others.
    /// </summary>
    class FrontEndUnlockMessage : UiEventArgs
    {
        public enum Message
        {
            Chapter,
            Skirmish,
            DarkMatter,
        }

        public Message Type;
        public bool On = false;
        public int Data = -1;

        public FrontEndUnlockMessage(bool on, Message message)
        {
            On = on;
            Type = message;
        }

        public FrontEndUnlockMessage(bool on, Message message, int data)
        {
            On = on;
            Type = message;
            Data = data;
        }
    }

    class FrontEndUnlockWindow : Window
    {
        /// <summary>
        /// Fixed-size, centred window that starts hidden and has no close button; the only way out
        /// is the main menu button.
        /// </summary>
        public FrontEndUnlockWindow(Widget parent) :
            base(Game.UI, parent, new Rectangle(0, 0, 600, 400))
        {
            Title = Game.GetString("Unlockables");
            TitleTextSize = 2.0f;
            CentreTitle = true;
            HasCloseButton = false;

            Moveable = false;
            Resizeable = false;

            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            Hide();

            // Each row is 96 pixels below the previous one, starting at 64.
            int y = 64;
            int dy = 96;

            int labelWidth = 200;

            Label l = new Label(Game.UI, this, new Rectangle(4, y, labelWidth, 64));
            AddWidget(l);
            l.TextSize = 2.0f;
            l.TextColour = new Jalromex.Core.ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            l.Text = Game.GetString("UnlockCampaign");

            // Splits the space right of the label into five equal columns. For a width of 600, w
            // is (600 - 8 - 200) / 5 = 78.
            int w = (Width - 8 - labelWidth) / 5;

            for (int chapter = 0; chapter < 5; ++chapter)
            {
                Button o = new Button(Game.UI, this, new Rectangle(labelWidth + chapter * w, y, w, 64));
                AddWidget(o);
                o.AnchorH = AnchorH.Left;
                o.AnchorOffsetLeft = (uint)o.X;
                o.AnchorV = AnchorV.Top;
                o.AnchorOffsetTop = (uint)y;
                // Chapters are 1-based here, so the setting keys run from "UnlockChapter1" to
                // "UnlockChapter5".
                int blah = chapter + 1;
                o.Text = blah.ToString();
                o.TextSize = 2.0f;
                // A stored 0 shows the button released; any other value shows it pressed.
                if (Globals.P.Dir["UnlockChapter" + blah].Int == 0)
                {
                    o.Release();
                }
                else
                {
                    o.Press();
                }

                o.OnPressedMessage = new FrontEndUnlockMessage(true, FrontEndUnlockMessage.Message.Chapter, blah).WithDestinationWidget(this);
                o.OnReleasedMessage = new FrontEndUnlockMessage(false, FrontEndUnlockMessage.Message.Chapter, blah).WithDestinationWidget(this);
                // Sticky buttons stay down when pressed and come up on the next press, sending the
                // On and Off messages in turn.
                o.Sticky = true;
            }

            y += dy;

            Label l1 = new Label(Game.UI, this, new Rectangle(4, y, labelWidth, 64));
            AddWidget(l1);
            l1.TextSize = 2.0f;
            l1.TextColour = new Jalromex.Core.ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            l1.Text = Game.GetString("UnlockArenas");

            // Centres the 200-wide button over the five chapter columns. With w at 78 its left
            // edge is 200 + 195 - 100 = 295.
            Button arenaButton = new Button(Game.UI, this, new Rectangle(labelWidth + (int)(w * 2.5f) - 100, y, 200, 64));
            AddWidget(arenaButton);
            arenaButton.AnchorH = AnchorH.Left;
            arenaButton.AnchorOffsetLeft = (uint)arenaButton.X;
            arenaButton.AnchorV = AnchorV.Top;
            arenaButton.AnchorOffsetTop = (uint)y;
            arenaButton.Text = Game.GetString("UnlockAll");
            arenaButton.TextSize = 2.0f;
            // Any nonzero value shows the button pressed.
            if (Globals.P.UnlockArenas == 0)
            {
                arenaButton.Release();
            }
            else
            {
                arenaButton.Press();
            }

            arenaButton.OnPressedMessage = new FrontEndUnlockMessage(true, FrontEndUnlockMessage.Message.Skirmish).WithDestinationWidget(this);
            arenaButton.OnReleasedMessage = new FrontEndUnlockMessage(false, FrontEndUnlockMessage.Message.Skirmish).WithDestinationWidget(this);
            arenaButton.Sticky = true;

            y += dy;

            Label l3 = new Label(Game.UI, this, new Rectangle(4, y, labelWidth, 64));
            AddWidget(l3);
            l3.TextSize = 2.0f;
            l3.TextColour = new Jalromex.Core.ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            l3.Text = Game.GetString("DarkMatterMode") + ":";

            Button DarkModeButton = new Button(Game.UI, this, new Rectangle(labelWidth + (int)(w * 2.5f) - 100, y, 200, 64));
            AddWidget(DarkModeButton);
            DarkModeButton.AnchorH = AnchorH.Left;
            DarkModeButton.AnchorOffsetLeft = (uint)DarkModeButton.X;
            DarkModeButton.AnchorV = AnchorV.Top;
            DarkModeButton.AnchorOffsetTop = (uint)y;
            DarkModeButton.Text = Game.GetString("Unlock");
            DarkModeButton.TextSize = 2.0f;
            if (Globals.P.UnlockDarkMode == 0)
            {
                DarkModeButton.Release();
            }
            else
            {
                DarkModeButton.Press();
            }

            DarkModeButton.OnPressedMessage = new FrontEndUnlockMessage(true, FrontEndUnlockMessage.Message.DarkMatter).WithDestinationWidget(this);
            DarkModeButton.OnReleasedMessage = new FrontEndUnlockMessage(false, FrontEndUnlockMessage.Message.DarkMatter).WithDestinationWidget(this);
            DarkModeButton.Sticky = true;

            Button exitButton = new Button(Game.UI, this, new Rectangle(0, 0, 150, 50));
            AddWidget(exitButton);
            exitButton.AnchorH = AnchorH.Centre;
            exitButton.AnchorV = AnchorV.Bottom;
            exitButton.AnchorOffsetBottom = 8;
            exitButton.Text = Game.GetString("MainMenu");
            exitButton.TextSize = 2.0f;
            // Addressed to Parent, not this window, so the front end itself handles the menu
            // change.
            exitButton.OnReleasedMessage = new FrontEndEvent(FrontEnd.State.MainMenu).WithDestinationWidget(Parent);

            // Passes one resize event through ReceiveMessage after every widget has been added.
            ReceiveMessage(this, new OnResizeEventArgs());
        }

        public override bool ReceiveMessage(Jalromex.UI.Widget SourceWidget, Jalromex.UI.UiEventArgs message)
        {
            // Unlock messages update settings and are then forwarded to the base window like every
            // other message.
            if (message is FrontEndUnlockMessage)
            {
                FrontEndUnlockMessage m = (FrontEndUnlockMessage)message;

                switch (m.Type)
                {
                    case FrontEndUnlockMessage.Message.Chapter:
                        if (m.On)
                        {
                            // Uses the same key format as the constructor, so the chapter's button
                            // and setting stay in step.
                            Globals.P.Dir["UnlockChapter" + m.Data.ToString()].Set(1);
                        }
                        else
                        {
                            Globals.P.Dir["UnlockChapter" + m.Data.ToString()].Set(0);
                        }
                        break;
                    case FrontEndUnlockMessage.Message.Skirmish:
                        if (m.On)
                        {
                            Globals.P.UnlockArenas = 1;
                        }
                        else
                        {
                            Globals.P.UnlockArenas = 0;
                        }
                        break;
                    case FrontEndUnlockMessage.Message.DarkMatter:
                        if (m.On)
                        {
                            Globals.P.UnlockDarkMode = 1;
                        }
                        else
                        {
                            Globals.P.UnlockDarkMode = 0;
                        }
                        break;
                }
            }

            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
