/*
 * A resizable debug window that plots one tuning curve from Globals at a time. Each curve maps an
 * attribute running from 0 to 1 onto a value between a minimum and a maximum, through a power
 * rule. The constructor adds a column of buttons, and each button's release message carries its
 * own index. ReceiveMessage stores that index, and GraphRefresh copies the matching limits,
 * exponent, labels and colour into the fields that Draw reads. Draw also calls GraphRefresh every
 * frame, so the plot follows any change made to Globals while the window is open.
 */
using System;

using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using System.Drawing;
using Tao.OpenGl;

namespace Eufloria
{
    class GraphWindow : Window
    {
        /// <summary>
        /// The y limits may be reversed. When the max is below the min, Draw runs the curve
        /// downward from the top and swaps the end labels, so the larger number stays at the top.
        /// </summary>
        float mYAxisMax = 100.0f;
        float mYAxisMin;
        /// <summary>
        /// The x limits only label the two ends of the horizontal axis. GraphRefresh never sets
        /// them, and the curve always spans attribute 0 to 1.
        /// </summary>
        float mXAxisMax = 1.0f;
        float mXAxisMin;

        string mYLabel = "Y Axis";
        string mXLabel = "X Axis";
        string mGraphTitle = "Graph";
        /// <summary>
        /// Exponent applied to the attribute; 1 gives a straight line, and values above 1 bend the
        /// curve below it.
        /// </summary>
        float mPowerRule = 1.0f;

        /// <summary>
        /// Index of the graph shown. It matches a case in GraphRefresh and the position of a
        /// button, and starts at 0 (Agent Health).
        /// </summary>
        int mCurrentGraph = 0;

        ColorF mColour = new ColorF(1, 1, 1, 1);
        /// <summary>
        /// Width of the button column. Draw shifts the plot right by this amount so the buttons and
        /// the plot don't overlap.
        /// </summary>
        int mButtonWidth = 100;

        public GraphWindow(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            Title = "Graph window - show/hide with F3";
            HasCloseButton = false;
            Resizeable = true;

            // Each AddGraph call advances i, so the order of the calls below fixes both each
            // button's position and the index it sends back. That index must match the case
            // numbers in GraphRefresh.
            int i = 0;

            AddGraph(ref i, "Agent Health");
            AddGraph(ref i, "Agent Strength");
            AddGraph(ref i, "Agent Speed");
            AddGraph(ref i, "Dyson Tree Health");
            AddGraph(ref i, "Dyson Tree Damage");
            AddGraph(ref i, "Defense Tree Health");
            AddGraph(ref i, "Defense Tree Damage");
            AddGraph(ref i, "Missile Radius");
            AddGraph(ref i, "Missile Damage");
            AddGraph(ref i, "Missile Speed");
            AddGraph(ref i, "Missile Release");
            AddGraph(ref i, "Send Distance");
            AddGraph(ref i, "Asteroid Size");
            AddGraph(ref i, "Flower Health");
            AddGraph(ref i, "Flower Speed");
            AddGraph(ref i, "Mine Health");
            AddGraph(ref i, "Mine Speed");
            AddGraph(ref i, "Mine Laser Power");
            AddGraph(ref i, "Mine Explosion Power");
            AddGraph(ref i, "Mine Explosion Radius");
            AddGraph(ref i, "Asteroid Core Health");

            // Loads the settings for graph 0 before the first Draw.
            GraphRefresh(mCurrentGraph);
        }

        /// <summary>
        /// Adds one button for graph index i and then increments i. The button is anchored to the
        /// top left with a top offset of 20 * i, so twenty-one buttons need 420 pixels of
        /// height.
        /// </summary>
        private void AddGraph(ref int i, string txt)
        {
            int height = 20;
            Button b = new Button(Manager, Pane, new Rectangle(0, 0, mButtonWidth, height));
            b.Text = txt;
            b.AnchorH = AnchorH.Left;
            b.AnchorV = AnchorV.Top;
            b.AnchorOffsetTop = (uint)(height * i);
            // The release message carries index i and is addressed to this window, where
            // ReceiveMessage reads it back as Result.
            b.OnReleasedMessage = new GraphWindowArgs(i).WithDestinationWidget(this);
            Pane.AddWidget(b);
            i++;
        }

        public override void Draw()
        {
            base.Draw();
            // Refreshing on every frame re-reads Globals, so the plot shows the current values
            // rather than the values at the moment the button was pressed.
            GraphRefresh(mCurrentGraph);
            bool isMinus = (mYAxisMax < mYAxisMin);

            Rectangle r = Pane.WorldRect;
            // The plot area excludes the button column on the left. It is passed to StartMask,
            // which is paired with the EndMask call at the end of Draw.
            r.Width -= mButtonWidth;
            r.X += mButtonWidth;
            StartMask(r);

            ColorF white = mColour;
            white.A = DrawAlpha;

            // The box is inset 20 pixels on the left, top and right and 40 at the bottom, leaving
            // space below it for the x label and the end values.
            RectangleF rect = new RectangleF(r.X + 20, r.Y + 20, r.Width - 40, r.Height - 60);
            Game.DrawBox(Game.TextureIndex.UIButton, 8, rect, new ColorF(0.6f, 0.6f, 0.6f, DrawAlpha));

            // Batched quads are flushed and texture 0 is bound, so the immediate-mode lines that
            // follow are drawn untextured and on top of the box.
            Batcher.Instance.Flush();
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            // Axes, curve and grid all go into one GL_LINES block, so vertices must come in pairs,
            // each pair forming one segment.
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor4f(1, 1, 1, DrawAlpha);
            // The y axis sits 10 pixels inside the box, with a 5-pixel tick left of its top. The
            // next pair draws the x axis 10 pixels above the bottom, with a tick below its right
            // end.
            Gl.glVertex3f(rect.Left + 5, rect.Top + 10, 0);
            Gl.glVertex3f(rect.Left + 10, rect.Top + 10, 0);
            Gl.glVertex3f(rect.Left + 10, rect.Top + 10, 0);
            Gl.glVertex3f(rect.Left + 10, rect.Bottom - 5, 0);

            Gl.glVertex3f(rect.Left + 5, rect.Bottom - 10, 0);
            Gl.glVertex3f(rect.Right - 10, rect.Bottom - 10, 0);
            Gl.glVertex3f(rect.Right - 10, rect.Bottom - 10, 0);
            Gl.glVertex3f(rect.Right - 10, rect.Bottom - 5, 0);

            Gl.glColor4f(1.0f, 0.6f, 0.4f, DrawAlpha);

            // The curve is drawn as 100 segments, and segment i joins attribute i/100 to
            // (i+1)/100, each raised to mPowerRule. With a rule of 2, segment 50 starts at 0.5^2 =
            // 0.25 of the plot height.
            for (int i = 0; i < 100; i++)
            {
                float value = i / 100.0f;
                float v = (float)Math.Pow(value, mPowerRule);
                
                float nextvalue = (i + 1) / 100.0f;
                float nv = (float)Math.Pow(nextvalue, mPowerRule);

                float x = rect.X + 10;
                float w = rect.Width - 20;
                float y = rect.Bottom - 10;
                // h is negative because screen y grows downward, so y + v*h rises from the x axis
                // as v grows. With v = 0.5 the point sits halfway up the inset height.
                float h = -(rect.Height - 20);

                // With reversed limits the base moves to the top and h turns positive, so the
                // curve runs downward instead.
                if (isMinus)
                {
                    y += h;
                    h *= -1;
                }
                Gl.glColor4f(mColour.R, mColour.G, mColour.B, DrawAlpha);
                Gl.glVertex3f(x + (value * w), y + v * h, 0);
                Gl.glVertex3f(x + (nextvalue * w), y + nv * h, 0);

                // On every tenth segment, that is at attribute 0.1, 0.2 and so on up to 1.0, faint
                // lines are added across to the y axis and down to the x axis, together with a
                // label giving the real value.
                if (i % 10 == 9)
                {
                    Gl.glColor4f(mColour.R, mColour.G, mColour.B, 0.3f * DrawAlpha);
                    Gl.glVertex3f(rect.Left + 10, y + nv * h, 0);
                    Gl.glVertex3f(x + (nextvalue * w), y + nv * h, 0);

                    Gl.glVertex3f(x + (nextvalue * w), rect.Bottom - 10, 0);
                    Gl.glVertex3f(x + (nextvalue * w), y + nv * h, 0);
                    // The label maps the curve height back into the stat range; with min 10, max
                    // 50 and nv 0.25 it shows 10 + 0.25 * 40 = 20.0.
                    float labelvalue = mYAxisMin + nv * (mYAxisMax - mYAxisMin);
                    Game.Font.BatchString(labelvalue.ToString("0.0"), new Vector3f(x + (nextvalue * w) - 20, y + nv * h - 20, 0), white, true, 1.0f);
                }

            }
            Gl.glEnd();

            // The title is centred over the box using its measured width, and the x label is
            // centred below the box the same way.
            float gw = Game.Font.GetStringWidth(mGraphTitle, 1.0f);
            ColorF wh = new ColorF(1, 1, 1, DrawAlpha);
            Game.Font.BatchString(mGraphTitle, new Vector3f(rect.X + rect.Width / 2 - gw / 2, rect.Y + 5, 0), wh, true, 2.0f);

            gw = Game.Font.GetStringWidth(mXLabel, 1.0f);
            Game.Font.BatchString(mXLabel, new Vector3f(rect.X + rect.Width / 2 - gw / 2, rect.Bottom + 10, 0), wh, true, 2.0f);

            Game.Font.BatchString(mYLabel, new Vector3f(rect.X - 15, rect.Y + rect.Height / 2 - Game.Font.LineHeight / 2, 0), wh, true, 2.0f);

            // The end labels follow the curve's direction. Reversed limits put the min at the top
            // and the max at the bottom, which is where the curve starts and ends.
            if (isMinus)
            {
                Game.Font.BatchString(mYAxisMin.ToString("0.0"), new Vector3f(rect.Left - 15, rect.Top, 0), wh, true, 1.0f);
                Game.Font.BatchString(mYAxisMax.ToString("0.0"), new Vector3f(rect.Left - 15, rect.Bottom - 20, 0), wh, true, 1.0f);
            }
            else
            {
                Game.Font.BatchString(mYAxisMax.ToString("0.0"), new Vector3f(rect.Left - 15, rect.Top, 0), wh, true, 1.0f);
                Game.Font.BatchString(mYAxisMin.ToString("0.0"), new Vector3f(rect.Left - 15, rect.Bottom - 20, 0), wh, true, 1.0f);
            }

            // The x end labels come from mXAxisMin and mXAxisMax, which stay at their defaults of
            // 0 and 1.
            Game.Font.BatchString(mXAxisMax.ToString("0.0"), new Vector3f(rect.Right - 15, rect.Bottom - 5, 0), wh, true, 1.0f);
            Game.Font.BatchString(mXAxisMin.ToString("0.0"), new Vector3f(rect.Left + 5, rect.Bottom - 5, 0), wh, true, 1.0f);

            // Batched text is flushed before EndMask is called.
            Batcher.Instance.Flush();

            EndMask();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // Only graph selections are handled here; any other message goes to the base window.
            if (message is GraphWindowArgs)
            {
                GraphWindowArgs a = (GraphWindowArgs)message;
                // The new index is applied at once, and the following Draw applies it again when
                // it refreshes.
                mCurrentGraph = a.Result;
                GraphRefresh(mCurrentGraph);
                return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }
        /// <summary>
        /// Copies one curve's settings from Globals into the fields that Draw reads. An index with
        /// no matching case leaves every field unchanged, so the previous graph keeps showing.
        /// </summary>
        private void GraphRefresh(int result)
        {
            switch (result)
            {
                // Cases 0 to 2 read Agents and plot health, damage and speed against the energy,
                // strength and speed attributes. Gold, red and blue mark those three kinds of stat
                // in most of the groups below.
                case 0:
                    mGraphTitle = "Agent Health";
                    mYAxisMin = Globals.Agents.MinHealth;
                    mYAxisMax = Globals.Agents.MaxHealth;
                    mPowerRule = Globals.Agents.HealthPower;
                    mYLabel = "Health";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(1, 0.8f, 0, 1);
                    break;
                case 1:
                    mGraphTitle = "Agent Strength";
                    mYAxisMin = Globals.Agents.MinDamage;
                    mYAxisMax = Globals.Agents.MaxDamage;
                    mPowerRule = Globals.Agents.DamagePower;
                    mYLabel = "Damage";
                    mXLabel = "Strength Attribute";
                    mColour = new ColorF(1, 0.4f, 0.4f, 1);
                    break;
                case 2:
                    mGraphTitle = "Agent Speed";
                    mYAxisMin = Globals.Agents.MinSpeed;
                    mYAxisMax = Globals.Agents.MaxSpeed;
                    mPowerRule = Globals.Agents.SpeedPower;
                    mYLabel = "Speed";
                    mXLabel = "Speed Attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1, 1);
                    break;
                // Cases 3 and 4 read Structures, and cases 5 and 6 read StructuresDefense. In each
                // pair the second case plots a damage multiplier against age as a proportion of
                // maximum age, not against an attribute.
                case 3:
                    mGraphTitle = "Dyson Tree Health";
                    mYAxisMin = Globals.Structures.MinHealth;
                    mYAxisMax = Globals.Structures.MaxHealth;
                    mPowerRule = Globals.Structures.HealthPower;
                    mYLabel = "Health";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(1, 0.8f, 0, 1);
                    break;
                case 4:
                    mGraphTitle = "Dyson Tree Damage Reduction";
                    mYAxisMin = Globals.Structures.MinDamage;
                    mYAxisMax = Globals.Structures.MaxDamage;
                    mPowerRule = Globals.Structures.DamagePower;
                    mYLabel = "Damage Multiplier";
                    mXLabel = "Age (proportion of maximum age)";
                    mColour = new ColorF(1, 1, 1, 1);
                    break;
                case 5:
                    mGraphTitle = "Defense Tree Health";
                    mYAxisMin = Globals.StructuresDefense.MinHealth;
                    mYAxisMax = Globals.StructuresDefense.MaxHealth;
                    mPowerRule = Globals.StructuresDefense.HealthPower;
                    mYLabel = "Health";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(1, 0.8f, 0, 1);
                    break;
                case 6:
                    mGraphTitle = "Defense Tree Damage Reduction";
                    mYAxisMin = Globals.StructuresDefense.MinDamage;
                    mYAxisMax = Globals.StructuresDefense.MaxDamage;
                    mPowerRule = Globals.StructuresDefense.DamagePower;
                    mYLabel = "Damage Multiplier";
                    mXLabel = "Age (proportion of maximum age)";
                    mColour = new ColorF(1, 1, 1, 1);
                    break;
                // Cases 7 to 10 read Missiles, whose limits and exponents use names ending in
                // PowerRule.
                case 7:
                    mGraphTitle = "Missile Blast Radius";
                    mYAxisMin = Globals.Missiles.RadiusMin;
                    mYAxisMax = Globals.Missiles.RadiusMax;
                    mPowerRule = Globals.Missiles.RadiusPowerRule;
                    mYLabel = "Radius";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(1, 0.8f, 0, 1);
                    break;
                case 8:
                    mGraphTitle = "Missile Damage";
                    mYAxisMin = Globals.Missiles.DamageMin;
                    mYAxisMax = Globals.Missiles.DamageMax;
                    mPowerRule = Globals.Missiles.DamagePowerRule;
                    mYLabel = "Damage Inflicted";
                    mXLabel = "Strength Attribute";
                    mColour = new ColorF(1, 0.4f, 0.4f, 1);
                    break;
                case 9:
                    mGraphTitle = "Missile Speed";
                    mYAxisMin = Globals.Missiles.SpeedMin;
                    mYAxisMax = Globals.Missiles.SpeedMax;
                    mPowerRule = Globals.Missiles.SpeedPowerRule;
                    mYLabel = "Speed";
                    mXLabel = "Speed attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1, 1);
                    break;
                // Reload time is plotted against the speed attribute. If ReloadMax is below
                // ReloadMin, Draw takes its reversed branch.
                case 10:
                    mGraphTitle = "Missile Tree Reload Time";
                    mYAxisMin = Globals.Missiles.ReloadMin;
                    mYAxisMax = Globals.Missiles.ReloadMax;
                    mPowerRule = Globals.Missiles.ReloadPowerRule;
                    mYLabel = "Reload time (s)";
                    mXLabel = "Speed attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1, 1);
                    break;
                // Cases 11, 12 and 20 read Asteroids, and their x axes are asteroid radius or size
                // rather than an agent attribute.
                case 11:
                    mGraphTitle = "Asteroid Send Distance";
                    mYAxisMin = Globals.Asteroids.MinSendDistance;
                    mYAxisMax = Globals.Asteroids.MaxSendDistance;
                    mPowerRule = Globals.Asteroids.SendPowerRule;
                    mYLabel = "Send distance";
                    mXLabel = "Asteroid Radius";
                    mColour = new ColorF(0.75f, 0.75f, 0.75f, 1);
                    break;
                case 12:
                    mGraphTitle = "Asteroid Radius";
                    mYAxisMin = Globals.Asteroids.MinRadius;
                    mYAxisMax = Globals.Asteroids.MaxRadius;
                    mPowerRule = Globals.Asteroids.RadiusPowerRule;
                    mYLabel = "Radius";
                    mXLabel = "Size";
                    mColour = new ColorF(0.75f, 0.75f, 0.75f, 1);
                    break;
                // Cases 13 and 14 read Flowers, and cases 15 to 19 read Mines.
                case 13:
                    mGraphTitle = "Flower Health";
                    mYAxisMin = Globals.Flowers.MinHealth;
                    mYAxisMax = Globals.Flowers.MaxHealth;
                    mPowerRule = Globals.Flowers.HealthPower;
                    mYLabel = "Health";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(0.85f, 0.85f, 0.25f, 1);
                    break;
                case 14:
                    mGraphTitle = "Flower Speed";
                    mYAxisMin = Globals.Flowers.MinSpeed;
                    mYAxisMax = Globals.Flowers.MaxSpeed;
                    mPowerRule = Globals.Flowers.SpeedPower;
                    mYLabel = "Speed";
                    mXLabel = "Speed Attribute";
                    mColour = new ColorF(0.25f, 0.25f, 0.85f, 1);
                    break;
                case 15:
                    mGraphTitle = "Mine Health";
                    mYAxisMin = Globals.Mines.MinHealth;
                    mYAxisMax = Globals.Mines.MaxHealth;
                    mPowerRule = Globals.Mines.HealthPower;
                    mYLabel = "Health";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(0.85f, 0.85f, 0.25f, 1);
                    break;
                case 16:
                    mGraphTitle = "Mine Speed";
                    mYAxisMin = Globals.Mines.MinSpeed;
                    mYAxisMax = Globals.Mines.MaxSpeed;
                    mPowerRule = Globals.Mines.SpeedPower;
                    mYLabel = "Speed";
                    mXLabel = "Speed Attribute";
                    mColour = new ColorF(0.25f, 0.25f, 0.85f, 1);
                    break;
                // Laser power and explosion power are both plotted against the strength attribute,
                // while explosion radius in case 19 uses energy.
                case 17:
                    mGraphTitle = "Mine Laser Power";
                    mYAxisMin = Globals.Mines.LaserPowerMin;
                    mYAxisMax = Globals.Mines.LaserPowerMax;
                    mPowerRule = Globals.Mines.LaserPowerRule;
                    mYLabel = "Damage";
                    mXLabel = "Strength Attribute";
                    mColour = new ColorF(0.85f, 0.25f, 0.25f, 1);
                    break;
                case 18:
                    mGraphTitle = "Mine Explosion Power";
                    mYAxisMin = Globals.Mines.ExplosionPowerMin;
                    mYAxisMax = Globals.Mines.ExplosionPowerMax;
                    mPowerRule = Globals.Mines.ExplosionPowerRule;
                    mYLabel = "Damage";
                    mXLabel = "Strength Attribute";
                    mColour = new ColorF(0.85f, 0.25f, 0.25f, 1);
                    break;
                case 19:
                    mGraphTitle = "Mine Explosion Radius";
                    mYAxisMin = Globals.Mines.ExplosionRadiusMin;
                    mYAxisMax = Globals.Mines.ExplosionRadiusMax;
                    mPowerRule = Globals.Mines.ExplosionRadiusPower;
                    mYLabel = "Radius";
                    mXLabel = "Energy Attribute";
                    mColour = new ColorF(0.85f, 0.85f, 0.25f, 1);
                    break;
                // Index 20 belongs to the last button added in the constructor, labelled Asteroid
                // Core Health; it is shown under the title Asteroid Core Energy.
                case 20:
                    mGraphTitle = "Asteroid Core Energy";
                    mYAxisMin = Globals.Asteroids.MinCoreHealth;
                    mYAxisMax = Globals.Asteroids.MaxCoreHealth;
                    mPowerRule = Globals.Asteroids.CoreHealthPower;
                    mYLabel = "Energy";
                    mXLabel = "Asteroid Size";
                    mColour = new ColorF(1, 1, 1, 1);
                    break;
            }
        }
    }
}
