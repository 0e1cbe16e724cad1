/*
 * Builds a fixed, centred, scrollable window that lists eighteen achievements, and restyles each
 * row on every update according to whether it is awarded, secret or still locked. The constructor
 * creates one 72-pixel row per achievement inside a ScrollPane. It keeps that row's widgets in
 * parallel arrays indexed by achievement number. Update reads Game.Instance.Achievements and sets
 * text colours, descriptions and which of three overlapping pictures is shown. ScrollTo relies on
 * the same 72-pixel row height to bring a given row into view.
 */
using System.Text;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Core;
using Icon = Jalromex.UI.Icon;

namespace Eufloria
{
    class AchievementsViewer : Window
    {
        /// <summary>
        /// Client-area size. The constructor adds mWindowBorder on both sides to get the outer
        /// rectangle, so the window is 512 + 6 + 6 = 524 pixels each way.
        /// </summary>
        private static int mWindowWidth = 512;
        private static int mWindowHeight = 512;
        private static int mWindowBorder = 6;

        private ScrollPane mScrollPane;

        /// <summary>
        /// Scrolls by row index times the 72-pixel row height used in the layout, so achievement 3
        /// scrolls to 216. It needs the constructor to have set mScrollPane first.
        /// </summary>
        public void ScrollTo(int achievement)
        {
            mScrollPane.ScrollBarY.Scroll(achievement * 72);
        }

        /// <summary>
        /// Parallel per-row widget arrays indexed by achievement number. The constructor fills them
        /// and Update restyles them, and their length of 18 must match both row loops.
        /// </summary>
        private Label[] mLabels = new Label[18];
        private Label[] mDescriptions = new Label[18];
        private Label[] mPicLabels = new Label[18];
        private Icon[] mPicIcons = new Icon[18];
        private Icon[] mPicIconsGrey = new Icon[18];


        public AchievementsViewer() : base(Game.UI, null, new Rectangle(0, 0, mWindowWidth + mWindowBorder + mWindowBorder, mWindowHeight + mWindowBorder + mWindowBorder))
        {
            Name = "AchievementsViewer";
            Title = Game.GetString("AchievementsTitle");
            HasCloseButton = true;
            HasHideButton = false;
            Moveable = false;
            AlwaysOnTop = true;
            Resizeable = false;
            CentreTitle = true;
            TitleTextSize = 2.0f;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            // The zero-size rectangle is fine because Fill anchoring on both axes sizes the pane
            // to the window.
            ScrollPane pane = new ScrollPane(Game.UI, this, new Rectangle(0, 0, 0, 0));
            Pane.AddWidget(pane);
            pane.AnchorH = AnchorH.Fill;
            pane.AnchorV = AnchorV.Fill;

            // Each row has a fixed 72x72 picture panel on the left and a text panel to its right,
            // both placed at y = i * 72.
            for (int i = 0; i < 18; i++)
            {
                Panel panel = new Panel(Game.UI, pane, new Rectangle(0, i * 72, 72, 72));
                pane.AddWidget(panel);

                // The '?' label, the coloured icon and the grey icon share the same 64x64
                // rectangle inset by 4 pixels, and Update shows or hides each one to choose which
                // layers appear.
                Label label = new Label(Game.UI, panel, new Rectangle(4, 4, 64, 64));
                label.Text = "?";
                label.TextColour = new ColorF(0, 0, 0, 1);
                label.TextSize = 2.0f;
                panel.AddWidget(label);
                mPicLabels[i] = label;

                Icon icon = new Icon(Game.UI, panel, new Rectangle(4, 4, 64, 64));
                icon.Sprite = Achievements.Icons[i];
                panel.AddWidget(icon);
                mPicIcons[i] = icon;

                icon = new Icon(Game.UI, panel, new Rectangle(4, 4, 64, 64));
                icon.Sprite = Achievements.GreyIcons[i];
                panel.AddWidget(icon);
                mPicIconsGrey[i] = icon;                

                // The zero width is replaced by Fill anchoring. The 72-pixel left offset clears
                // the picture panel, and the right offset leaves 16 pixels free at the pane's
                // right edge.
                panel = new Panel(Game.UI, pane, new Rectangle(0, i * 72, 0, 72));
                panel.AnchorH = AnchorH.Fill;
                panel.AnchorOffsetLeft = 72;                
                panel.AnchorOffsetRight = 16;
                pane.AddWidget(panel);

                // The title sits at y 4 with height 24, and the description below it starts at y
                // 28 with height 44, ending exactly at the 72-pixel row bottom.
                label = new Label(Game.UI, panel, new Rectangle(0, 4, 0, 24));                
                label.AnchorH = AnchorH.Fill;
                // Text keys are built by appending the index, so row 5 reads "Achievement5" and
                // "AchievementDescription5".
                label.Text = Game.GetString("Achievement" + i);
                label.TextColour = new ColorF(0, 0, 0, 1);
                label.TextSize = 2.0f;                
                panel.AddWidget(label);
                mLabels[i] = label;

                label = new Label(Game.UI, panel, new Rectangle(0, 28, 0, 44));
                label.AnchorH = AnchorH.Fill;
                label.Text = Game.GetString("AchievementDescription" + i);
                label.TextColour = new ColorF(0, 0, 0, 1);
                label.TextSize = 1.3f;
                panel.AddWidget(label);
                mDescriptions[i] = label;
            }

            // The scrollable content height covers every row: 18 * 72 = 1296 pixels.
            pane.PaneHeight = 18 * 72;            

            mScrollPane = pane;
        }

        /// <summary>
        /// Recomputes the look of every row on each call rather than only on change, so an award
        /// made elsewhere shows up on the next update.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Without an achievements object the rows keep whatever look they already had. Right
            // after construction that is black titles, full descriptions and all three pictures as
            // added.
            if (Game.Instance.Achievements == null)
            {
                return;
            }
            
            for (int i = 0; i < 18; i++)
            {
                // Awarded is tested first, so an awarded secret achievement shows its real
                // description and its coloured icon.
                if (Game.Instance.Achievements.IsAchievementAwarded(i))
                {
                    mLabels[i].TextColour = new ColorF(0, 0, 0, 1);
                    mDescriptions[i].Text = Game.GetString("AchievementDescription" + i);
                    mDescriptions[i].TextColour = new ColorF(0, 0, 0, 1);
                    mPicLabels[i].Hide();
                    mPicIcons[i].Show();
                    mPicIconsGrey[i].Hide();
                } 
                else if (Game.Instance.Achievements.IsAchievementSecret(i))
                {
                    // Secret and not awarded: the title is greyed at half alpha and the
                    // description is replaced by one shared placeholder string, so the real text
                    // is not shown.
                    mLabels[i].TextColour = new ColorF(0.5f, 0.5f, 0.5f, 0.5f);
                    mDescriptions[i].Text = Game.GetString("SecretAchievementDescription");
                    mDescriptions[i].TextColour = new ColorF(0.5f, 0.5f, 0.5f, 0.5f);
                    // Unawarded rows show the '?' label and the grey icon together, with the
                    // coloured icon hidden.
                    mPicLabels[i].Show();
                    mPicIcons[i].Hide();
                    mPicIconsGrey[i].Show();
                }
                else
                {
                    // Locked but not secret: greyed like a secret row, but the real description is
                    // written back on every update, whatever text a previous call left.
                    mLabels[i].TextColour = new ColorF(0.5f, 0.5f, 0.5f, 0.5f);
                    mDescriptions[i].TextColour = new ColorF(0.5f, 0.5f, 0.5f, 0.5f);
                    mDescriptions[i].Text = Game.GetString("AchievementDescription" + i);
                    mPicLabels[i].Show();
                    mPicIcons[i].Hide();
                    mPicIconsGrey[i].Show();
                }
            }

        }
    }
}
