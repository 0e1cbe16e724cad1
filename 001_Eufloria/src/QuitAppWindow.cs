/*
 * A centred confirmation window, hidden at creation, with two buttons. OK sends DialogResultOK
 * back to this window, whose ReceiveMessage quits the game. Cancel sends a main-menu FrontEndEvent
 * to the parent widget instead. Update sends a resize message every frame so the centre anchoring
 * follows changes in screen size.
 */
using Jalromex.UI;
using System.Drawing;

namespace Eufloria
{
    class QuitAppWindow : Window
    {
        public QuitAppWindow(Widget parent)
            : base(Game.UI, parent, new Rectangle(0, 0, 300, 100))
        {

            Title = Game.GetString("ReallyQuit");
            CentreTitle = true;
            TitleTextSize = 2f;
            Moveable = false;
            Resizeable = false;
            HasCloseButton = false;
            AlwaysOnTop = true;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;
            Hide();


            Button btn = new Button(Game.UI, this, new Rectangle(0, 0, 100, 50));
            btn.Text = Game.GetString("OK");
            btn.TextSize = 2f;
            // The buttons are centred at a quarter and three quarters of the width; with width 300
            // and button width 100, X is 25 and 175.
            btn.X = Width / 4 - btn.Width / 2;
            btn.AnchorV = AnchorV.Bottom;
            btn.AnchorOffsetBottom = 8;
            btn.OnReleasedMessage = new DialogResultOK().WithDestinationWidget(this);
            AddWidget(btn);

            btn = new Button(Game.UI, this, new Rectangle(0, 0, 100, 50));
            btn.Text = Game.GetString("Cancel");
            btn.TextSize = 2f;
            btn.X = 3 * Width / 4 - btn.Width / 2;
            btn.AnchorV = AnchorV.Bottom;
            btn.AnchorOffsetBottom = 8;
            // Cancel is routed to Parent and is not handled by this window.
            btn.OnReleasedMessage = new FrontEndEvent(FrontEnd.State.MainMenu).WithDestinationWidget(Parent);
            AddWidget(btn);
            

        }

        public override void Update()
        {
            ReceiveMessage(this, new OnResizeEventArgs());
            base.Update();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is DialogResultOK)
            {
                Game.Instance.Quit(); return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }

    }
}
