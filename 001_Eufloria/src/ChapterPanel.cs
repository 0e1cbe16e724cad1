/*
 * Shows a strip of level buttons for one chapter of five levels in the single-player menu, with
 * '<' and '>' buttons to move to the neighbouring chapter. Pressing a button posts a
 * FrontEndSinglePlayerMenuEvent to the parent menu: Chapter carries the new chapter index and
 * Level carries the 1-based level number. Show decides which level buttons are visible from the
 * saved progress, completion bit mask and per-chapter unlock flag. Draw overlays a wing sprite on
 * each completed level. The normal and dark-mode paths read separate progress values and masks.
 */
using System;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Eufloria
{
	class ChapterPanel : Widget
	{
		bool mDarkMode;
		int mChapter;
		/// <summary>
		/// One colour per faction index 0 to 4. Update eases them towards the live faction colours,
		/// and Draw uses entries 3 and 4 to tint the completion wing.
		/// </summary>
		ColorF[] mCols = new ColorF[5]
		{
            ColonyGame.GetFactionColour(1,0),
            ColonyGame.GetFactionColour(1,1),
            ColonyGame.GetFactionColour(1,2),
            ColonyGame.GetFactionColour(1,3),
            ColonyGame.GetFactionColour(1,4),
		};
        /// <summary>
        /// A slot stays null when its level button is not created, so Show and Draw check each
        /// entry before use.
        /// </summary>
        Button[] mButtons = new Button[5];

        public ChapterPanel(FrontEndSinglePlayerMenu parent, int chapter, bool darkMode)
            : base(Game.UI, parent, new System.Drawing.Rectangle(0, 0, 480, 96))
        {
			mDarkMode = darkMode;
			mChapter = chapter;
			// With the starting height of 96, n is 88 and Width becomes 88*7+8 = 624. That leaves
			// room for five square level buttons plus two half-width arrow buttons.
			int n = Height - 8;
			Width = n * 7 + 8;

            AnchorV = AnchorV.Centre;

            // Only chapters 0 to 4 have neighbours: '>' is left out on chapter 4 and '<' on
            // chapter 0.
            if (chapter < 4)
            {
                // '>' for chapter+1
                Button butLarge = new Button(Game.UI, this,
                    new System.Drawing.Rectangle(0, 0, n / 2, n));
                AddWidget(butLarge);
                butLarge.AnchorH = AnchorH.Right;
                butLarge.AnchorOffsetRight = 4;
                butLarge.AnchorV = AnchorV.Centre;
                butLarge.Text = ">";
                butLarge.TextSize = 2.0f;
                butLarge.OnReleasedMessage =
                    new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Chapter, chapter + 1)
                    .WithDestinationWidget(Parent);
            }

            if (chapter > 0)
            {
                // '<' for chapter-1
                Button butSmall = new Button(Game.UI, this,
                    new System.Drawing.Rectangle(0, 0, n / 2, n));
                AddWidget(butSmall);
                butSmall.AnchorH = AnchorH.Left;
                butSmall.AnchorOffsetLeft = 4;
                butSmall.AnchorV = AnchorV.Centre;
                butSmall.Text = "<";
                butSmall.TextSize = 2.0f;
                butSmall.OnReleasedMessage =
                    new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Chapter, chapter - 1)
                    .WithDestinationWidget(Parent);
            }

            // Starting x centres the row of five buttons: 624/2 - 88*5/2 = 92, so the buttons sit
            // at x = 92, 180, 268, 356 and 444, and the row ends 92 from the right edge.
            int x = Width / 2 - n * 5 / 2;
            for (int i = 0; i < 5; ++i)
            {
                // This is the 1-based level number shown on the button; for example, chapter 1,
                // slot 2 gives level 8.
                int num = 1 + i + chapter * 5;
                // In dark mode, levels 1 and 2 get no button, which only affects chapter 0. The
                // loop still advances x, so the gap is kept.
                if (!(parent.DarkMode && num < 3))
                {
                    Button butSmall = new Button(Game.UI, this,
                        new System.Drawing.Rectangle(x, 0, n, n));
                    AddWidget(butSmall);
                    mButtons[i] = butSmall;
                    // Left free so the row position x holds; centring would stack all five.
                    butSmall.AnchorH = AnchorH.Free;
                    butSmall.AnchorV = AnchorV.Centre;
                    butSmall.Text = num.ToString();
                    butSmall.TextSize = 2.0f;
                    butSmall.OnReleasedMessage =
                        new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.Level, num)
                        .WithDestinationWidget(Parent);
                }
			x += n;
            }

		}

        public override void Update()
        {
			for (int i = 0; i < 5; ++i)
			{
                // Each frame closes 1% of the remaining distance to the current faction colour, so
                // a colour change fades in over many frames. Alpha then follows the panel's fade.
                mCols[i] += (ColonyGame.GetFactionColour(1, i) - mCols[i]) * 0.01f;
				mCols[i].A = DrawAlpha;
			}

			base.Update();
        }

        public override void Show()
        {
            for (int i = 0; i < 5; ++i)
            {
                if (mButtons[i] != null)
                {
                    // This is the 0-based bit index, one less than the button's label; for
                    // example, label 8 uses bit 7.
                    int num = i + mChapter * 5;
                    if (mDarkMode)
                    {
                        bool ok = false;
                        int progress = Globals.P.LevelProgress2;
                        if (num <= progress)
                            ok = true;
                        if ((Globals.P.LevelCompleteMask2 & (1 << (num))) != 0)
                            ok = true;
                        // A level is shown if its index is within the saved progress, its
                        // completion bit is set, or the chapter's unlock flag is non-zero. The
                        // flag key uses the 1-based chapter number, e.g. "UnlockChapter2" for
                        // chapter index 1.
                        if (Globals.P.Dir["UnlockChapter" + (mChapter + 1)].Int != 0)
                            ok = true;
                        if (ok)
                            mButtons[i].Show();
                        else
                            mButtons[i].Hide();
                    }
                    else
                    {
                        bool ok = false;
                        int progress = Globals.P.LevelProgress;
                        if (num <= progress)
                            ok = true;
                        if ((Globals.P.LevelCompleteMask & (1 << (num))) != 0)
                            ok = true;
                        if (Globals.P.Dir["UnlockChapter" + (mChapter + 1)].Int != 0)
                            ok = true;
                        if (ok)
                            mButtons[i].Show();
                        else
                            mButtons[i].Hide();
                    }
                }
            }

            base.Show();
        }

		public override void Draw()
		{
			// The window background and child widgets are drawn between StartMask and EndMask. The
			// wing sprites come after EndMask, outside that pair.
			StartMask();
            ColorF col = Manager.WindowColour;
            col.A *= DrawAlpha;

            GraphicBox gb = Manager.BaseWindowImage;
            if (gb != null)
            {
                gb.DrawInside(WorldRect, col);
            }

            base.Draw();
            EndMask();

			for (int i = 0; i < 5; ++i)
			{
				if (mButtons[i] != null)
				{
					// The two corners are ±13 around the button's top-right corner, shifted by
					// (-6, 6). This gives a 26-unit sprite centred at (Right-6, Top+6).
					int num = i + mChapter * 5;
					float size = 0.35f;
					float diff = 13;
					Vector3f off = new Vector3f(-6, 6);
					if (mDarkMode)
					{
						bool ok = false;
						if ((Globals.P.LevelCompleteMask2 & (1 << num)) != 0)
							ok = true;
						if (ok)
						{
							Rectangle r = mButtons[i].WorldRect;
							Game.DrawSprite(
                                Game.TextureIndex.Wing,
							    new Vector3f(r.Right - diff, r.Top + diff) + off,
							    new Vector3f(r.Right + diff, r.Top - diff) + off,
                                mCols[3], mCols[4], size, size);
						}
					}
					else
					{
						bool ok = false;
						if ((Globals.P.LevelCompleteMask & (1 << num)) != 0)
							ok = true;
						if (ok)
						{
							Rectangle r = mButtons[i].WorldRect;
							Game.DrawSprite(
                                Game.TextureIndex.Wing,
								new Vector3f(r.Right - diff, r.Top + diff) + off,
								new Vector3f(r.Right + diff, r.Top - diff) + off,
                                mCols[3], mCols[4], size, size);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// This message type is shared by ChapterPanel and FrontEndSinglePlayerBlurbPanel; the menu
	/// reads Result to know how to treat Data.
	/// </summary>
	class FrontEndSinglePlayerMenuEvent : UiEventArgs
	{
		public enum Action
		{
			Chapter,
			Level,
			PlayLevel,
			Help
		};
		public Action Result;
		/// <summary>
		/// Data is a chapter index for Chapter and a 1-based level number for Level and PlayLevel,
		/// even though the constructor parameter is named chapter.
		/// </summary>
		public int Data;

		public FrontEndSinglePlayerMenuEvent(Action action, int chapter)
		{
			Result = action;
			Data = chapter;
		}
	};
}
