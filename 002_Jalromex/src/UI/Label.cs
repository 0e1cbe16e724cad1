/*
 * A widget that draws a text string inside its own rectangle, after the base widget has drawn.
 * Text can be given a size, colour and horizontal and vertical alignment. A null Text draws
 * nothing beyond the base. The colour defaults to opaque black, centred both ways.
 */
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Jalromex.UI
{
    public class Label : Widget
    {

        float mTextSize = 1.0f;
        string mText = null;
        ColorF mTextColour = new ColorF(0.0f, 0.0f, 0.0f, 1.0f);
        BitmapFont.HorizontalJustification mAlignH = BitmapFont.HorizontalJustification.Centre;
        BitmapFont.VerticalJustification mAlignV = BitmapFont.VerticalJustification.Centre;

        #region Accessors

        public float TextSize
        {
            get { return mTextSize; }
            set { mTextSize = value; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }
           
        public ColorF TextColour
        {
            get { return mTextColour; }
            set { mTextColour = value; }
        }

        public BitmapFont.HorizontalJustification AlignH
        {
            get { return mAlignH; }
            set { mAlignH = value; }
        }
        
        public BitmapFont.VerticalJustification AlignV
        {
            get { return mAlignV; }
            set { mAlignV = value; }
        }

        #endregion

        public Label(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            Name = "Label";
        }

        public override void Draw( )
        {
            base.Draw();

            if (Text != null)
            {
                Vector2i pos = WorldPosition;
                ColorF col = mTextColour;
                // Alpha is scaled by the widget's DrawAlpha; for example, alpha 1.0 at DrawAlpha
                // 0.5 draws at 0.5.
                col.A *= DrawAlpha;

                string adjString = Manager.Font.Deformat(Text);

                // Centred start from the measured width: Width 100 and a string 40 wide give 50 −
                // 20 = 30. Width is measured on the Deformat result, while Font.Draw below gets
                // the raw Text.
                int iTextStartX = Width / 2; 
                iTextStartX -=  Manager.Font.GetStringWidth(adjString, mTextSize) / 2; 

                int iTextStartY= Height / 2;
                iTextStartY -= (int)Manager.Font.GetLineHeight(mTextSize) / 2;

                // Placement comes from a rectangle at WorldPosition with the local size, together
                // with mAlignH and mAlignV.
                Manager.Font.Draw(Text, new RectangleF(pos.X, pos.Y, mLocalRect.Width, mLocalRect.Height),
                                   mAlignH,
                                   mAlignV,
                                   0, col, mTextSize, false);
            }

        }

    }
}
