/*
 * Draws a seedling in the player's current faction colours, with a ring of colour spots around it
 * that fades in while the mouse is near. Update keeps the window near the right edge and tracks
 * mouse distance with hysteresis to set the ring's opacity. It grows the hovered spot, and on a
 * left click it stores the chosen index in Globals.P.PlayerColour, re-randomises team colours and
 * fetches new target colours. Each frame the four seedling colours ease toward those targets. Draw
 * reads the eased colours, spot sizes and hover index that Update leaves behind.
 */
using System;

using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Drawing;
using System.Drawing;

namespace Eufloria
{
    class ColourPickerWindow : Window
    {
        /// <summary>
        /// Whether the mouse counts as inside the picker, and the ring opacity that eases toward
        /// 0.8 while it is and toward 0 otherwise.
        /// </summary>
        bool mMouseIn;
        float mAlpha;

        /// <summary>
        /// Hysteresis radii: the mouse enters the picker inside 128 pixels but leaves only beyond
        /// 160, and a spot becomes hovered inside 16 but is released only beyond 24, so neither
        /// state flickers at its boundary.
        /// </summary>
        float mInnerDistance = 128;
        float mOuterDistance = 160;
        float mInnerSpotDistance = 16;
        float mOuterSpotDistance = 24;

        /// <summary>
        /// Resting and hovered spot sizes; mOverSpot holds the hovered spot index, or -1 when none
        /// is hovered.
        /// </summary>
        float mInnerSpotSize = 16;
        float mOuterSpotSize = 24;
        int mOverSpot = -1;

        /// <summary>
        /// Current drawn size of each spot, which Update eases toward the resting or hovered size.
        /// </summary>
        float[] mSizes;

        /// <summary>
        /// Radius of the spot ring around the window position.
        /// </summary>
        float mRadius = 95;

        /// <summary>
        /// Eased seedling colours and their targets, taken from faction 1 with second arguments 0,
        /// 2, 3 and 4.
        /// </summary>
        ColorF mColour1, mColour3, mColour4, mColour5;
        ColorF mColourDestination1, mColourDestination3, mColourDestination4, mColourDestination5;

        public ColourPickerWindow(UI manager)
            : base(manager, null, new Rectangle(160, 120, 0, 0))
        {
            Moveable = false;
            Resizeable = false;
            HasCloseButton = false;
            AlwaysOnTop = true;

            // One spot per static team colour plus spot 0, which Draw marks with a question mark.
            mSizes = new float[ColonyGame.GetNumStaticTeamColours() + 1];

            for (int i = 0; i < mSizes.Length; i++)
            {
                mSizes[i] = mInnerSpotSize;
            }

            // Current and target colours start equal, so nothing fades on the first frame.
            mColourDestination1 = mColour1 = ColonyGame.GetFactionColour(1, 0);
            mColourDestination3 = mColour3 = ColonyGame.GetFactionColour(1, 2);
            mColourDestination4 = mColour4 = ColonyGame.GetFactionColour(1, 3);
            mColourDestination5 = mColour5 = ColonyGame.GetFactionColour(1, 4);

            
        }

        public override void Show()
        {
            // Fetching targets on show lets the seedling ease to colours that changed while the
            // window was hidden.
            GetPlayerColour();

            base.Show();
        }

        public override void Update()
        {
            // All work stops once the window is hidden and fully faded; while it is still fading
            // out it keeps updating.
            if (Hidden && Alpha < 0.001f)
            {
                return;
            }

            // The window sits a fifth of the screen width in from the right edge, but at least 160
            // pixels in; at 1920 wide, X = 1920 - 384 = 1536.
            X = Game.Instance.ScreenWidth - Math.Max(160, Game.Instance.ScreenWidth / 5);
            Y = 140;

            Vector2i vec = Game.Mouse.Position;
            vec -= WorldPosition;
            float length = vec.Length;
            if (mMouseIn && length > mOuterDistance) mMouseIn = false;
            if (!mMouseIn && length < mInnerDistance) mMouseIn = true;

            // Each frame closes 10% of the gap, so from 0 the opacity goes 0.08, then 0.152,
            // approaching 0.8.
            if (mMouseIn) mAlpha += (0.8f - mAlpha) * 0.1f;
            else mAlpha += (0 - mAlpha) * 0.1f;

            // Angle step between spots; with 7 static colours there would be 8 spots, 45 degrees
            // apart.
            float angle = Convert.ToSingle(Math.PI * 2 / (ColonyGame.GetNumStaticTeamColours() + 1));

            for (int i = 0; i < mSizes.Length; i++)
            {
                // Spot centre on the ring, offset +12, -12 from the window position; Draw places
                // spots the same way, so the hover test matches what is drawn.
                Vector3f p = new Vector3f(i * angle) * mRadius;
                p.X += X + 12;
                p.Y += Y - 12;
                Vector3f v;

                v = new Vector3f(Game.Mouse.Position.X, Game.Mouse.Position.Y, 0);
                p -= v;

                if (mOverSpot == i && p.Length > mOuterSpotDistance) mOverSpot = -1;
                if (mOverSpot != i && p.Length < mInnerSpotDistance) mOverSpot = i;

                if (mOverSpot == i)
                {
                    float size = mOuterSpotSize;
                    // Holding the left button shrinks the hovered spot's target size to 80% as
                    // press feedback.
                    if (Game.Mouse.LButtonHeld) size *= 0.8f;

                    if (Game.Mouse.LButtonJustPressed)
                    {
                        // Spot i maps to colour index i - 1, so spot 0 stores -1; the targets are
                        // then fetched again so the seedling eases to the new colours.
                        Globals.P.PlayerColour = i - 1;
                        ColonyGame.RandomiseTeamColours();
                        GetPlayerColour();
                    }


                    mSizes[i] += (size - mSizes[i]) * 0.1f;
                }
                else
                {
                    mSizes[i] += (mInnerSpotSize - mSizes[i]) * 0.1f;
                }
            }

            mColour1 += (mColourDestination1 - mColour1) * 0.1f;
            mColour3 += (mColourDestination3 - mColour3) * 0.1f;
            mColour4 += (mColourDestination4 - mColour4) * 0.1f;
            mColour5 += (mColourDestination5 - mColour5) * 0.1f;

            base.Update();
        }

        private void GetPlayerColour()
        {
            mColourDestination1 = ColonyGame.GetFactionColour(1, 0);
            mColourDestination3 = ColonyGame.GetFactionColour(1, 2);
            mColourDestination4 = ColonyGame.GetFactionColour(1, 3);
            mColourDestination5 = ColonyGame.GetFactionColour(1, 4);
        }

        public override void Draw()
        {
            ColorF c1 = mColour1;
            ColorF c3 = mColour3;
            ColorF c4 = mColour4;
            ColorF c5 = mColour5;
            c1.A *= DrawAlpha;
            c3.A *= DrawAlpha;
            c4.A *= DrawAlpha;
            c5.A *= DrawAlpha;

            Agent.DrawSeedling(new Attributes(0.5f, 0.5f, 0.5f), 3, new Vector3f(X, Y, 0), 1, 0, 0, 1, 2.5f, c1, c3, c4, c5);

            // Spot opacity combines the hover fade with the window's own fade.
            float a = mAlpha * DrawAlpha;

            float angle = Convert.ToSingle(Math.PI * 2 / (ColonyGame.GetNumStaticTeamColours() + 1));

            for (int i = 0; i < ColonyGame.GetNumStaticTeamColours() + 1; i++)
            {
                Vector3f p = new Vector3f(i * angle) * mRadius;
                p.X += X + 12;
                p.Y += Y - 12;

                ColorF col;

                // Spot 0 uses faction 0's colour; every other spot uses static team colour i - 1.
                if (i == 0)
                    col = ColonyGame.GetFactionColour(i, 1);
                else
                    col = ColonyGame.GetStaticTeamColour(i-1, 1);
                col.A = a;


                Game.DrawSprite(Game.TextureIndex.CircleFill, p, mSizes[i], 1, col);
                Batcher.Instance.Flush();


                if (mOverSpot == i)
                {
                    col = new ColorF(1, 1, 1, a);
                    // The highlight grows from nothing as the spot eases from 16 to 24; at size 20
                    // the sprite size is (20 - 16) / 24 * 24 * 2 = 8.
                    Game.DrawSprite(Game.TextureIndex.Spot, p, (mSizes[i] - mInnerSpotSize) / mOuterSpotSize * mOuterSpotSize * 2, 1, col);
                    Batcher.Instance.Flush();
                }


                // A ring marks the spot whose colour index equals the saved player colour, so spot
                // 0 is ringed when PlayerColour is -1.
                if (i - 1 == Globals.P.PlayerColour)
                {
                    if (i == 0)
                        col = ColonyGame.GetFactionColour(i, 0);
                    else
                        col = ColonyGame.GetStaticTeamColour(i-1, 0);
                    col.A = 0.9f * a;
                    Game.DrawSprite(Game.TextureIndex.ThickRing, p, mSizes[i] * 1.5f, 1, col);
                    Batcher.Instance.Flush();
                }

                if (i == 0)
                {
                    Batcher.Instance.Flush();
                    // The black question mark's scale rises from 2 as spot 0 grows past its
                    // resting size.
                    Game.Font.Draw("?", new System.Drawing.RectangleF(p.X - 16, p.Y - 16, 32, 32), BitmapFont.HorizontalJustification.Centre, BitmapFont.VerticalJustification.Centre, 0, new ColorF(0, 0, 0, a), 2 + (mSizes[i] - mInnerSpotSize) / mOuterSpotSize * 2, true);
                }
            }
        }
    }
}
