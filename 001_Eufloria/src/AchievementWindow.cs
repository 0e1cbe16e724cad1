/*
 * Shows a temporary popup, anchored to the right edge, announcing an awarded achievement, with
 * popups stacked by a slot index. Each Update lowers the timer by a fixed 1/60, fades alpha in
 * over the first 0.3 seconds and out over the last 0.3, and moves Y toward YIndex times Height.
 * Finished turns true once the timer goes below zero, which tells the owner the window can be
 * removed. Clicking the icon button sends a ShowAchievementsArgs back to this window, which opens
 * an achievements viewer scrolled to this achievement.
 */
using Jalromex.Core;
using Jalromex.UI;
using System.Drawing;

namespace Eufloria
{
    class ShowAchievementsArgs : UiEventArgs { }
    class AchievementWindow : Window
    {
        /// <summary>
        /// Lifetime in seconds, shared by every popup; it also sets when the fade-in ends.
        /// </summary>
        private static float mDuration = 4.0f;

        private static int mWindowWidth = 500;
        private static int mWindowHeight = 72;
        private static int mWindowBorder = 6;

        /// <summary>
        /// Counts down from mDuration; it is negative once the popup has expired.
        /// </summary>
        private float mTimer = mDuration;
        public bool Finished
        {
            get
            {
                return mTimer < 0;
            }
        }

        private int mAchievement;
        private int mYIndex;
        public int YIndex
        {
            get { return mYIndex; }
            set { mYIndex = value; }
        }

        /// <summary>
        /// The window is the content size plus a border on each side: with the defaults, 512 by 84.
        /// </summary>
        public AchievementWindow(int achievement, int yIndex) : base(Game.UI, null, new Rectangle(0, 0, mWindowWidth + mWindowBorder + mWindowBorder, mWindowHeight + mWindowBorder + mWindowBorder))
        {
            mAchievement = achievement;
            mYIndex = yIndex;
            Name = "Achievement" + mAchievement;
            Title = "";

            AnchorH = Jalromex.UI.AnchorH.Right;
            // The first placement goes straight to the slot; later YIndex changes are eased in
            // Update.
            Y = yIndex * Height;

            Label l = new Label(Game.UI, this, new Rectangle(64 + mWindowBorder, mWindowBorder, mWindowWidth - 64, 64));
            l.Text = "You have been awarded:\n" + Game.GetString("Achievement" + achievement);
            l.TextSize = 2.0f;
            l.TextColour = new ColorF(1, 1, 1, 1);
            AddWidget(l);

            Moveable = false;
            HasCloseButton = false;
            HasHideButton = false;
            Resizeable = false;

            Button b = new Button(Game.UI, this, new Rectangle(mWindowBorder, mWindowBorder, mWindowHeight, mWindowHeight));
            b.OnReleasedMessage = new ShowAchievementsArgs().WithDestinationWidget(this);
            // The image number is the achievement plus one, so achievement 0 uses "1.png".
            b.Image = "Resources/Decorations/" + (achievement + 1) + ".png";
            AddWidget(b);
        }

        public override void Update()
        {
            base.Update();
            // The timer drops by a fixed amount on each call, not by elapsed time, so four seconds
            // holds only at 60 updates per second.
            mTimer -= 1.0f / 60.0f;

            float fadeTime = 0.3f;
            
            if (mTimer < 0)
            {
                Alpha = 0;
            }
            else if (mTimer < fadeTime)
            {
                Alpha = mTimer / fadeTime;
            }
            else if (mTimer > mDuration - fadeTime)
            {
                // With mDuration 4 and fadeTime 0.3, a timer of 3.85 gives 1 - (3.85 - 3.7) / 0.3
                // = 0.5.
                Alpha = 1 - (mTimer - (mDuration - fadeTime)) / fadeTime;
            }
            else
            {
                Alpha = 1;
            }

            // Move to the right spot
            int theY = YIndex * Height;
            // Y moves at most two pixels per Update, so a popup 84 pixels from its slot takes 42
            // updates to arrive.
            for (int i = 0; i < 2; ++i)
            {
                if (Y != theY)
                {
                    if (Y < theY)
                    {
                        Y++;
                    }
                    else
                    {
                        Y--;
                    }
                }
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is ShowAchievementsArgs)
            {
                // The name check stops a second viewer from opening.
                if (!Game.UI.ContainsWindow("AchievementsViewer"))
                {
                    AchievementsViewer viewer = new AchievementsViewer();
                    Game.UI.AddWindow(viewer);
                    viewer.Update();
                    viewer.ScrollTo(mAchievement);
                }
                // The message counts as handled even when a viewer was already open.
                return true;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
