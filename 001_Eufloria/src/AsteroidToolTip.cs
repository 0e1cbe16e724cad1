/*
 * Shows a small window with one asteroid's details, in one of two modes chosen through
 * CursorTooltip. In cursor mode, Update restarts a countdown whenever the mouse moves or rests
 * over the pause menu or info box. When the countdown runs out, it searches the quad tree cell
 * under the cursor and that cell's ancestors for a selectable asteroid and places the window
 * beside the cursor. In the other mode, the window's corner follows the on-screen position of the
 * asteroid assigned through the Asteroid property. Draw resizes the window from the camera zoom
 * and writes the asteroid's name, attribute bars, core energy, tree, seedling and enemy counts,
 * most of them gated by SelectionWindow.mShowInfo flags. Both methods do nothing while there is no
 * colony game.
 */
using System;
using System.Linq;
using System.Text;

using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Drawing;

namespace Eufloria
{
    internal class AsteroidToolTip : Window
    {
        /// <summary>
        /// The asteroid whose details Draw writes. While it is null Draw shows only the empty
        /// frame. In cursor mode Update sets and clears it; in the other mode callers set it
        /// through Asteroid.
        /// </summary>
        private Asteroid mSelectedAsteroid = null;
        internal Asteroid Asteroid
        {
            get { return mSelectedAsteroid; }
            set { mSelectedAsteroid = value; }
        }

        /// <summary>
        /// Chooses between following the cursor and following an assigned asteroid; callers can set
        /// it but not read it.
        /// </summary>
        private bool mCursorTooltip = false;
        public bool CursorTooltip
        {
            set { mCursorTooltip = value; }
        }

        /// <summary>
        /// Seconds left before a cursor tooltip may appear. It is counted down every update and
        /// reset to Globals.P.ToolTipWait whenever the mouse moves or is over a dialog.
        /// </summary>
        private float mAsteroidTooltipTimer = 0.0f;
        /// <summary>
        /// Largest layout and text scale, reached once the camera scale is 0.20 or more.
        /// </summary>
        private static float mScale = 1.5f;

        /// <summary>
        /// The starting 250 by 100 size is replaced by Draw's zoom-based size on the first draw,
        /// and Update sets the position.
        /// </summary>
        public AsteroidToolTip()
            : base(Game.UI, null, new System.Drawing.Rectangle(0, 0, 250, 100))
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
        }

        public override void Update()
        {
            if (Game.Instance.ColonyGame == null)
            {
                return;
            }

            if (mCursorTooltip)
            {
                // The countdown keeps running while a tooltip is shown, but it is only acted on
                // once mSelectedAsteroid is null again.
                mAsteroidTooltipTimer -= Game.TickArgs.SecondsElapsed;
                if (Game.Mouse.Movement.X != 0 || Game.Mouse.Movement.Y != 0 ||
                    (!Game.Instance.ColonyGame.PauseMenu.Hidden && Game.Instance.ColonyGame.PauseMenu.Contains(Game.Mouse.Position)) ||
                    (!Game.Instance.ColonyGame.InfoBox.Hidden && Game.Instance.ColonyGame.InfoBox.Contains(Game.Mouse.Position)))
                {
                    // Mouse is moving, or over a dialog window
                    mAsteroidTooltipTimer = Globals.P.ToolTipWait;
                    // Dropping the selection here lets the search below run again after the full
                    // wait.
                    if (mSelectedAsteroid != null)
                    {
                        mSelectedAsteroid = null;
                        Hide();
                    }
                }
                // A ToolTipWait of zero or less never passes this check, so cursor tooltips never
                // appear in that case.
                if (mAsteroidTooltipTimer < 0 && Globals.P.ToolTipWait > 0 && mSelectedAsteroid == null)
                {
                    // Timer is up, we should attempt to show a planet tip.
                    ColonyGame game = Game.Instance.ColonyGame;
                    if (game != null)
                    {
                        Vector3f cursorPos = game.Camera.GetMouseWorldPos();
                        Vector2f v = new Vector2f(cursorPos.X, cursorPos.Y);
                        // Locate gives the cell holding the cursor's x and y. Walking up through
                        // Parent also tests entities stored in larger ancestor cells.
                        QuadTree q = Game.Instance.ColonyGame.QuadTree.Locate(v);
                        for (; q != null; q = q.Parent)
                        {
                            // Both limits restart at the select radius for each cell visited, so
                            // within a cell only the closest hit under that radius is kept.
                            float minDist = Globals.Asteroids.AsteroidSelectRadius;

                            float lastHit = minDist;
                            foreach (GameEntity e in q.Entities)
                            {
                                if (e is Asteroid)
                                {
                                    Asteroid p = (Asteroid)e;

                                    // The hit test takes lastHit by reference, and the asteroid is
                                    // kept only when lastHit then falls below the best distance so
                                    // far.
                                    if (e.TrySelect(cursorPos, ref lastHit))
                                    {
                                        // The asteroid already open in the info box is skipped, so
                                        // the tooltip never repeats it.
                                        if (lastHit < minDist && game.InfoBox.SelectedAsteroid != p)
                                        {
                                            mSelectedAsteroid = p;
                                            minDist = lastHit;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (mSelectedAsteroid != null)
                    {
                        // Assure that the dialog does not go off screen.
                        X = Game.Mouse.X;
                        // The window sits 16 pixels below the cursor by default.
                        Y = Game.Mouse.Y + 16;
                        // For example, on a 1280-wide screen with a width of 184, X = 1200 would
                        // overflow, so X becomes 1096 and the right edge touches the screen edge.
                        if (X + Width > Game.Instance.ScreenWidth)
                        {
                            X = Game.Instance.ScreenWidth - Width;
                        }
                        // The bottom 64 pixels are kept clear. If the box would reach into them,
                        // it flips to 8 pixels above the cursor instead.
                        if (Y + Height > Game.Instance.ScreenHeight - 64)
                        {
                            Y = Game.Mouse.Y - Height - 8;
                        }
                        Show();
                    }
                }
            }
            else
            {
                if (mSelectedAsteroid != null)
                {
                    // In this mode the window's corner is moved onto the assigned asteroid's
                    // screen position on every update.
                    Vector2f screenCoords = Game.Instance.ColonyGame.GetScreenCoords(mSelectedAsteroid.Position);
                    this.X = (int)screenCoords.X;
                    this.Y = (int)screenCoords.Y;
                }
            }

            // This runs in both modes, but the early return above skips it when there is no colony
            // game.
            base.Update();
        }
        public override void Draw()
        {
            ColonyGame game = Game.Instance.ColonyGame;
            if (game == null)
            {
                return;
            }
            // Nothing is drawn until the game has had at least one update.
            if (game.NeverUpdated)
            {
                return;
            }
            // Cursor tooltips step aside when the game is drawing its own overlay asteroid
            // tooltips.
            if (mCursorTooltip && game.OverlayAsteroidTooltips)
            {
                return;
            }

            float scale = mScale;
            float camscale = game.Camera.Scale;
            float minTextZoom = 0.08f;
            float textZoomAlpha = 0.0f;
            // textZoomAlpha rises linearly from 0 at camera scale 0.08 to 1 at 0.20. For example,
            // camscale 0.14 gives 0.5, so scale = 1 + 0.5 × 0.5 = 1.25, Width = 230 and Height =
            // 57.
            if (camscale > minTextZoom)
            {
                float maxTextZoom = 0.20f;
                if (camscale < maxTextZoom)
                {
                    textZoomAlpha = (camscale - minTextZoom) / (maxTextZoom - minTextZoom);
                }
                else
                {
                    textZoomAlpha = 1.0f;
                }
            }
            scale = 1.0f + (mScale - 1.0f) * textZoomAlpha;
            Width = (int)(184 * scale);
            Height = (int)(46 * scale);

            // The frame is drawn at the new size first, so the contents land on top of it.
            base.Draw();

            // This tooltip draws the selected asteroid's info
            if (mSelectedAsteroid != null)
            {
                // Generate Alphas
                float winalpha = 0.95f * DrawAlpha;
                ColorF textColour = new ColorF(1, 1, 1, 0.9f * winalpha);
                ColorF barTextColour;
                float layer = 10.0f;

                // All offsets are multiplied by scale so the layout grows with the window. The
                // name and bars form the left column, and the core energy, tree and seedling lines
                // start at barMaxX on the right.
                int barMaxX = (int)(90.0f * scale);
                float barY = 4.0f * scale;
                float barTextOffsetX = 8.0f * scale;
                float barTextOffsetY = 12.0f * scale;
                float barLineHeight = 18.0f * scale;
                Vector3f nameTextPos = new Vector3f(barTextOffsetX + WorldPosition.X,
                                                barY + WorldPosition.Y, layer);
                Vector3f energyTextPos = new Vector3f(barTextOffsetX + WorldPosition.X,
                                                barLineHeight + WorldPosition.Y, layer);

                Vector3f barTextPos = new Vector3f(barMaxX + WorldPosition.X,
                                                  barY + WorldPosition.Y, layer);
                // The second right-hand line sits 8 × scale below the first.
                Vector3f trees2TextPos = new Vector3f(barMaxX + WorldPosition.X,
                                                barTextOffsetY + barTextOffsetX + WorldPosition.Y, layer);
                Vector3f trees1TextPos = new Vector3f(barMaxX + WorldPosition.X,
                                                barTextOffsetY + WorldPosition.Y, layer);

                // An asteroid that is not visible shows only the undiscovered label, and none of
                // its stats.
                if (!mSelectedAsteroid.IsVisible())
                {
                    Game.Font.BatchString(Game.GetString("UNDISCOVERED"), nameTextPos, textColour, false, scale);
                }
                else
                {
                    Game.Font.BatchString(mSelectedAsteroid.Name, nameTextPos, textColour, false, scale);

                    // Each attribute is multiplied by 50 × scale. For example, an energy of 0.6 at
                    // scale 1 gives a 30-pixel bar.
                    float barLength = 50.0f * scale;
                    float h0 = mSelectedAsteroid.Attribs.Energy * barLength;
                    float h1 = mSelectedAsteroid.Attribs.Strength * barLength;
                    float h2 = mSelectedAsteroid.Attribs.Speed * barLength;

                    float barY2 = energyTextPos.Y;
                    barTextColour = new ColorF(1.0f, 1.0f, 0.5f, 0.9f * winalpha);
                    String s = Game.GetString("EnergyShort") + ": ";
                    String t = Game.GetString("StrengthShort") + ": ";
                    String u = Game.GetString("SpeedShort") + ": ";
                    float textScale = scale;

                    float textOffset = 8.0f * scale;
                    float yScooch = 6.0f * scale;
                    float barStartY = barY2 - yScooch;
                    // All three bars start just past the widest of the three labels, so they line
                    // up however each language words them.
                    float barStartX = Math.Max(Game.Font.GetStringWidth(s, textScale),
                        Game.Font.GetStringWidth(t, textScale));
                    barStartX = Math.Max(barStartX, (float)Game.Font.GetStringWidth(u, textScale));
                    barStartX += energyTextPos.X;


                    // Oh the messy code can begin now. First draw all the visible energy bar lines.
                    if (SelectionWindow.mShowInfo[3])
                    {
                        Game.Font.BatchString(s, new Vector3f(energyTextPos.X, barStartY, layer), barTextColour, false, textScale);

                        Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(barStartX, barY2, layer), new Vector3f((int)(barStartX + h0), barY2, layer), 2.0f * scale, barTextColour);
                        barY2 += textOffset;
                        barStartY += textOffset;

                        barTextColour = new ColorF(1.0f, 0.5f, 0.5f, 0.9f * winalpha);
                        Game.Font.BatchString(t, new Vector3f(energyTextPos.X, barStartY, layer), barTextColour, false, textScale);
                        Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(barStartX, barY2, layer), new Vector3f((int)(barStartX + h1), barY2, layer), 2.0f * scale, barTextColour);
                        barY2 += textOffset;
                        barStartY += textOffset;

                        barTextColour = new ColorF(0.5f, 0.5f, 1.0f, 0.9f * winalpha);
                        Game.Font.BatchString(u, new Vector3f(energyTextPos.X, barStartY, layer), barTextColour, false, textScale);
                        Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(barStartX, barY2, layer), new Vector3f((int)(barStartX + h2), barY2, layer), 2.0f * scale, barTextColour);
                    }
                    if (SelectionWindow.mShowInfo[2])
                    {
                        Game.Font.BatchString(Game.GetString("COREENERGY") + ": " + ((int)mSelectedAsteroid.CoreHealth).ToString(), barTextPos, textColour, false, textScale);
                    }
                    if (SelectionWindow.mShowInfo[0])
                    {
                        // Shows the number of structures against the asteroid's tree cap.
                        Game.Font.BatchString(Game.GetString("TREES") + ": " + mSelectedAsteroid.Structures.Count.ToString() + " / " + mSelectedAsteroid.TreeCap.ToString(), trees1TextPos, textColour, false, textScale);
                    }
                    // The faction 1 seedling count is always shown. The enemy count adds up every
                    // other faction index, including 0.
                    Game.Font.BatchString(Game.GetString("SEEDLINGS") + ": " + mSelectedAsteroid.GetNumSeedlings(1).ToString(), trees2TextPos + new Vector3f(0.0f, 0.0f, 0.0f), textColour, false, textScale);
                    int numFactions = ColonyGame.NumFactions;
                    int numSeedlingsEnemy = 0;
                    for (int i = 0; i < numFactions; ++i)
                    {
                        if (i != 1)
                        {
                            numSeedlingsEnemy += mSelectedAsteroid.GetNumSeedlings(i);
                        }
                    }
                    if (SelectionWindow.mShowInfo[1])
                    {
                        Game.Font.BatchString(Game.GetString("ENEMIES") + ": " + numSeedlingsEnemy.ToString(), trees2TextPos + new Vector3f(0.0f, textOffset, 0.0f), textColour, false, textScale);
                    }
                }
                // Flushing draws the batched strings and lines at this point, after the window
                // frame.
                Batcher.Instance.Flush();
            }
        }
    }
}
