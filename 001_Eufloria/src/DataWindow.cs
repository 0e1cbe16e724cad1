/*
 * A resizable window whose text is cleared on each Update and refilled with
 * DataRecorder.ToString(), so it shows the recorder's current state. DataWindowArgs carries one
 * integer result.
 */
using System.Drawing;
using Jalromex.UI;
using Jalromex.Core;

namespace Eufloria
{
    public class DataWindowArgs : UiEventArgs
    {
        public int Result;
        public DataWindowArgs(int result)
        {
            Result = result;
        }
    }

    class DataWindow : Window
    {
        public DataWindow(UI manager, Widget parent, Rectangle rect) : base(manager, parent, rect)
        {
            Name = "Data Window";
            HasCloseButton = true;
            Title = "Data Window";

            // The text widget is given the window's own rectangle and anchored top-left.
            mText = new TextWidget(manager, this, rect);
            mText.AnchorH = AnchorH.Left;
            mText.AnchorV = AnchorV.Top;
            mText.TextScale = 1.3f;
            Pane.AddWidget(mText);

            Resizeable = true;
        }

        public override void Update()
        {
            base.Update();
            mText.TextColour = new ColorF(1, 1, 1, 1);
            mText.Clear();
            mText.AddString(Game.Instance.DataRecorder.ToString());
        }

        private TextWidget mText;
    }
}
