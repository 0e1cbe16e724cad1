/*
 * Pane forwards resize messages to each child before its own base handling, and draws its children
 * between StartMask and EndMask. Panel adds a tinted background drawn under everything the Pane
 * draws.
 */
using Tao.OpenGl;
using System.Drawing;
using Jalromex.Input;
using Jalromex.Core;

namespace Jalromex.UI
{
    public class Pane : Widget
    {
        public Pane(UI manager, Widget parent, Rectangle rect) : base(manager, parent, rect){}

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is OnResizeEventArgs)
            {
                foreach (Widget widget in mWidgets)
                {
                    widget.ReceiveMessage(this, message);
                }
            }
            return base.ReceiveMessage(SourceWidget, message);
        }



        public override void Draw()
        {
            // base.Draw runs between StartMask and EndMask, so the mask applies to everything it
            // draws.
            StartMask();
            base.Draw();
            EndMask();
           
        }

        
    }

    public class Panel : Pane
    {
        private ColorF mColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);

        public Panel(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
        }

        public ColorF Colour
        {
            get { return mColour; }
            set { mColour = value; }
        }

        public override void Draw()
        {
            Rectangle myRect = this.WorldRect;
            // Drawn before base.Draw, so the masked children appear on top of the background. The
            // default tint is opaque white.
            Manager.BaseButtonImage.DrawInside(myRect, mColour);
            base.Draw();
        }

    }
}
