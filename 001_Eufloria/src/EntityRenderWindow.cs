/*
 * Previews how a seedling, a mine and a flower are drawn for faction 1, using three sliders as
 * their attribute values. Each Update reads the slider positions into one shared Attributes
 * object, and each Draw passes that same object to the static draw routines of Agent, Mine and
 * Flower. A slider change therefore shows on the next frame that follows an Update.
 */
using Jalromex.UI;
using Jalromex.Maths;
using System.Drawing;

namespace Eufloria
{
    class EntityRenderWindow : Window
    {
        Attributes mAttribs = new Attributes(0, 0, 0);
        /// <summary>
        /// One scrollbar per attribute; scrollbars 0, 1 and 2 become the first, second and third
        /// arguments of Attributes.Set, in that order.
        /// </summary>
        ScrollBarX[] mScrollbars = new ScrollBarX[3];

        public EntityRenderWindow(UI manager, Widget parent)
            : base(manager, parent, new Rectangle(100, 100, 400, 400))
        {
            Title = "Entity graphic window - show/hide with F5";
            HasCloseButton = false;
            Resizeable = false;
            
            for (int i = 0; i < 3; i++)
            {
                mScrollbars[i] = new ScrollBarX(manager, this, new Rectangle(20, 20 + i * 32, 300, 16));
                mScrollbars[i].Height = 16;
                // Update divides each position by 1000, matching this data width; a position of
                // 250 becomes an attribute value of 0.25.
                mScrollbars[i].DataWidth = 1000;
                AddWidget(mScrollbars[i]);
            }
        }

        public override void Update()
        {
            base.Update();

            // The base update runs first, so slider positions are read after the window has
            // handled this frame's input.
            mAttribs.Set(mScrollbars[0].AbsoluteX / 1000f, mScrollbars[1].AbsoluteX / 1000f, mScrollbars[2].AbsoluteX / 1000f);
        }

        public override void Draw()
        {
            base.Draw();

            Rectangle r = Pane.WorldRect;
            
            // One faction index drives both the seedling colour and the five colours (indices 0 to
            // 4) passed to the mine and flower routines.
            int factionindex = 1;
            Jalromex.Core.ColorF c = ColonyGame.GetFactionColour(factionindex, 0);
            Jalromex.Core.ColorF c2 = ColonyGame.GetFactionColour(factionindex, 1);
            Jalromex.Core.ColorF c3 = ColonyGame.GetFactionColour(factionindex, 2);
            Jalromex.Core.ColorF c4 = ColonyGame.GetFactionColour(factionindex, 3);
            Jalromex.Core.ColorF c5 = ColonyGame.GetFactionColour(factionindex, 4);

            Agent.DrawSeedling(mAttribs, 1, new Vector3f(r.X + 90, r.Y + 200, 0), factionindex, 0f, 0f, 1, 1,1);

            Mine.DrawMine(1, c, c2, c3, c4, c5, mAttribs, 1, new Vector3f(r.X + 190, r.Y + 200, 0), Globals.Mines.NumberOfLasers);

            Flower.DrawFlower(1, c, c2, c3, c4, c5, mAttribs, 1, new Vector3f(r.X + 290, r.Y + 200, 0));

        }

        /// <summary>
        /// Returning false reports every message as not handled by this window.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            return false;
        }

    }
}
