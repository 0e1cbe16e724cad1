/*
 * Three sticky buttons in a small window let the player choose a seedling attribute. Index 0 is
 * energy (the default branch), 1 is strength and 2 is speed. Each button draws a sample seedling
 * with that attribute raised beside a tinted disc. When the info box has a selected asteroid, the
 * button also draws, over the disc, the count that GetNumSeedlingsWithAttrib returns. Pressing a
 * button hides its parent window, and Filter reports the first pressed index. The window adds
 * itself to the UI when it is built and is pushed back on screen in each Update.
 */
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.UI;

namespace Eufloria
{
    class AttributeButton : Button
    {
        private int mAttrib;

        public AttributeButton(Jalromex.UI.UI manager, Widget parent, Rectangle rect, int attrib)
            : base(manager, parent, rect)
        {
            mAttrib = attrib;
            // Filter reads Pressed, and Reset in the window releases these buttons explicitly.
            Sticky = true;

            switch (mAttrib)
            {
                case 1:
                    Tooltip = Game.GetString("StrengthTooltip");
                    break;
                case 2:
                    Tooltip = Game.GetString("SpeedTooltip");
                    break;
                // Covers index 0 and any value other than 1 or 2.
                default:
                    Tooltip = Game.GetString("EnergyTooltip");
                    break;
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            bool r = base.ReceiveMessage(SourceWidget, message);
            // Runs after base handling: any message that leaves this button pressed hides the
            // selection window.
            if (Pressed)
            {
                Parent.Hide();
            }
            return r;
        }

        public override void Draw()
        {
            StartMask();
            // Buttons are drawn at 80% brightness unless highlighted.
            float darker = 0.8f;
            if (Highlighted)
            {
                darker = 1.0f;
            }

            // With 40-pixel buttons, headsize is 20: the disc's centre sits 20 in from the left,
            // the seedling 60 in.
            float headsize = Height / 2;
            // A grey base; each case raises one or two channels, giving red, blue or yellow.
            ColorF col = new ColorF(darker * 0.5f, darker * 0.5f, darker * 0.5f, DrawAlpha);

            Vector3f position = new Vector3f(WorldRect.Left + headsize * 3.0f, WorldRect.Top + headsize, 0);

            Attributes attr;
            
            const float scale = 2.3f;
            const float base_attr = .3f;
            const float more_attr = 1.0f;

            switch (mAttrib)
            {
                case 1:
                    attr = new Attributes(base_attr, more_attr, base_attr);
                    col.R = darker;
                    Agent.DrawSeedling(attr, 1.0f, position, 1, 0, 0, 1.0f, scale, DrawAlpha);
                    Game.DrawSprite(Game.TextureIndex.CircleFill, new Vector3f(WorldRect.Left + headsize, WorldRect.Top + headsize, 0), headsize, 1, col);
                    break;
                case 2:
                    attr = new Attributes(base_attr, base_attr, more_attr);
                    col.B = darker;
                    // Speed and energy seedlings are shifted down and left by 5 and 10 pixels.
                    position.X -= 5;
                    position.Y += 5;
                    Agent.DrawSeedling(attr, 1.0f, position, 1, 0, 0, 1.0f, scale, DrawAlpha);
                    Game.DrawSprite(Game.TextureIndex.CircleFill, new Vector3f(WorldRect.Left + headsize, WorldRect.Top + headsize, 0), headsize, 1, col);
                    break;
                default:
                    attr = new Attributes(more_attr, base_attr, base_attr);
                    col.R = darker;
                    col.G = darker;
                    position.X -= 10;
                    position.Y += 10;
                    Agent.DrawSeedling(attr, 1.0f, position, 1, 0, 0, 1.0f, scale, DrawAlpha);
                    Game.DrawSprite(Game.TextureIndex.CircleFill, new Vector3f(WorldRect.Left + headsize, WorldRect.Top + headsize, 0), headsize, 1, col);
                    break;
            }

            // Flushes the batched sprites before the count text is drawn.
            Batcher.Instance.Flush();

            Asteroid asteroid = Game.Instance.ColonyGame.InfoBox.SelectedAsteroid;
            if (asteroid != null)
            {
                int num = asteroid.GetNumSeedlingsWithAttrib(mAttrib, 1);

                Rectangle topleftRect = WorldRect;
                // The left half of the button is the disc, so the count is centred on it.
                topleftRect.Width /= 2;

                Game.Font.Draw(num.ToString(), (RectangleF)topleftRect, BitmapFont.HorizontalJustification.Centre, BitmapFont.VerticalJustification.Centre, 0, new ColorF(0, 0, 0, DrawAlpha), 2.0f, false);
            }
            EndMask();
        }
    }

    class AttributeSelectionWindow : Window
    {
        private SelectionWindow mSelectionWindow;

        public void Reset()
        {
            // Releases every button, which makes Filter return -1.
            for (int i = 0; i < 3; ++i)
            {
                mButtons[i].Release();
            }
        }

        public AttributeSelectionWindow(SelectionWindow selectionWindow)
            : base(Game.UI, null, new Rectangle(0, 0, 88, 248))
        {
            mSelectionWindow = selectionWindow;
            HasCloseButton = false;
            HasHideButton = false;
            Moveable = false;
            AlwaysOnTop = true;
            // The window registers itself, so callers must not add it again.
            Game.UI.AddWindow(this);

            int height = 40;

            for (int i = 0; i < 3; ++i)
            {
                // The button's attribute index is its position, so Filter's result matches the
                // attribute numbering.
                mButtons[i] = new AttributeButton(Game.UI, this, new Rectangle(4, 4 + height * i, height * 2, height), i);
                AddWidget(mButtons[i]);
            }

            // Shrinks to 88 by 128, replacing the 248 height passed to base.
            Width = height * 2 + 8;
            Height = height * 3 + 8;
        }

        /// <summary>
        /// Returns the first pressed button's index, or -1 when none is pressed.
        /// </summary>
        public int Filter
        {
            get
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (mButtons[i].Pressed)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        public override void Update()
        {
            base.Update();

            Rectangle worldrect = WorldRect;
            // If the window runs past the right or bottom edge, it is moved back so it ends at
            // that edge.
            if (worldrect.Right > Game.Instance.ScreenWidth)
            {
                X = Game.Instance.ScreenWidth - Width;
            }

            if (WorldRect.Bottom > Game.Instance.ScreenHeight)
            {
                Y = Game.Instance.ScreenHeight - Height;
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            return base.ReceiveMessage(SourceWidget, message);
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so the array exists when the loop
        /// fills it.
        /// </summary>
        private AttributeButton[] mButtons = new AttributeButton[3];
    }
}
