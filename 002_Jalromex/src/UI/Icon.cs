/*
 * A widget that draws an optional sprite inside its mask, tinted white at the widget's Alpha,
 * before its child widgets. With mFit set, the whole texture is stretched over WorldRect.
 * Otherwise the sprite is drawn at texture size, centred.
 */
using Jalromex.Core;

namespace Jalromex.UI
{
    public class Icon : Widget
    {
        Drawing.GLSprite mSprite = null;
        public Drawing.GLSprite Sprite { get { return mSprite; } set { mSprite = value; } }

        bool mFit = false;

        public Icon(UI manager, Widget parent, System.Drawing.Rectangle rect)
            : base(manager, parent, rect)
        {
            Name = "Icon";
        }

        public override void Draw()
        {
            StartMask();

            if(mSprite != null)
            {
                System.Drawing.Color col = new ColorF(1.0f, 1.0f, 1.0f, Alpha).GetColor();
                if (mFit)
                {
		    mSprite.Draw(new System.Drawing.Rectangle(0,0,mSprite.TextureWidth,mSprite.TextureHeight), WorldRect, col, false, false, 0);
                }
                else
                {
		    // For example, WorldRect.X 100, Width 64 and a texture 32 wide give x = 100 + 32 − 16
		    // = 116.
		    mSprite.Draw(new Maths.Vector2i(WorldRect.X + Width / 2 - mSprite.TextureWidth/2, WorldRect.Y + Height / 2 - mSprite.TextureHeight/2), col);
                }
            }

            base.Draw();

            EndMask();
        }
    }
}
