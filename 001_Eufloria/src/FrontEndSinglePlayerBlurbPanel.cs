/*
 * Shows the title and record times of the level chosen in the single-player menu, plus an optional
 * Play button. OnSelectedNewLevel fills both text lines from the save's completion masks and the
 * data recorder's per-level times. It also points the Play button at a PlayLevel event for that
 * level. OnDeselected hides the panel again. Draw paints the window background, then the title at
 * size 2 and the time line at size 1.5 below it.
 */
using System;
using System.Text;
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Drawing;

namespace Eufloria
{
    class FrontEndSinglePlayerBlurbPanel : Widget
    {
        string mMessage;
        string mMessage2;
        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }
        Button mPlayButton;

        /// <summary>
        /// The level is 1-based, as on the chapter buttons, so bit level-1 and time record index
        /// level-1 are used.
        /// </summary>
        public void OnSelectedNewLevel(int level, bool darkmode)
        {
            Show();
            mPlayButton.Show();
            mPlayButton.OnReleasedMessage = 
                new FrontEndSinglePlayerMenuEvent(FrontEndSinglePlayerMenuEvent.Action.PlayLevel, level).WithDestinationWidget(Parent);
            // The string key is the level number padded to two digits, e.g. level 7 looks up
            // "07_title".
            mMessage = Game.GetString(level.ToString("00") + "_title");

            bool ok = false;

            // chapterDone is true only when completion bits 0 to 24 (all 25 levels) are set. The
            // total time is added only in that case.
            bool chapterDone = true;
            for (int i = 0; i < 25; ++i)
            {
                if (darkmode)
                {
                    // In dark mode, bits 0, 1 and 2 are not required for the chapter to count as
                    // done.
                    if (i > 2 && (Globals.P.LevelCompleteMask2 & (1 << i)) == 0)
                        chapterDone = false;
                }
                else if ((Globals.P.LevelCompleteMask & (1 << i)) == 0)
                    chapterDone = false;
            }

            float time = 0f;
            if (darkmode)
            {
                ok = (Globals.P.LevelCompleteMask2 & (1 << level - 1)) != 0;
                time = (float)Game.Instance.DataRecorder.Records.mDMMLevelTimeRecords[level - 1];
            }
            else
            {
                ok = (Globals.P.LevelCompleteMask & (1 << level - 1)) != 0;
                time = (float)Game.Instance.DataRecorder.Records.mLevelTimeRecords[level - 1];
            }

            if (ok)
            {
                mMessage2 = Game.GetString("TimeRecord");

                int h, m, s, ms;
                // The seconds are split by repeated subtraction, for example 3725.46 gives h=1,
                // m=2, s=5, leaving 0.46. That becomes ms=4 tenths, printed with two digits as
                // "01:02:05.04".
                h = (int)(time / 3600);
                time -= h * 60 * 60;

                m = (int)(time / 60);
                time -= m * 60;

                s = (int)(time);
                time -= s;

                ms = (int)(time * 10);

                mMessage2 += "   " + h.ToString("00") + ":"
                    + m.ToString("00") + ":" + s.ToString("00") + "." + ms.ToString("00");

                if (chapterDone)
                {
                    mMessage2 += "          ";


                    mMessage2 += Game.GetString("TotalRecord");

                    // The total adds every record from the chosen mode's table,
                    // GameDataRecorder.NumLevels entries, and is formatted the same way as the
                    // single level time.
                    double total = 0;
                    for (int i = 0; i < GameDataRecorder.NumLevels; ++i)
                    {
                        if (darkmode)
                            total += Game.Instance.DataRecorder.Records.mDMMLevelTimeRecords[i];
                        else
                            total += Game.Instance.DataRecorder.Records.mLevelTimeRecords[i];
                    }
                    time = (float)total;
                    h = (int)(time / 3600);
                    time -= h * 60 * 60;

                    m = (int)(time / 60);
                    time -= m * 60;

                    s = (int)(time);
                    time -= s;

                    ms = (int)(time * 10);

                    mMessage2 += "   " + h.ToString("00") + ":"
                        + m.ToString("00") + ":" + s.ToString("00") + "." + ms.ToString("00");
                }
            }
            else
                mMessage2 = null;

        }

        public void OnDeselected()
        {
            Hide();
            mPlayButton.Hide();
            mMessage = "";
        }

        /// <summary>
        /// mPlayButton is only created when button is true. It starts hidden and is anchored
        /// bottom-centre, 16 above the edge.
        /// </summary>
        public FrontEndSinglePlayerBlurbPanel(FrontEndSinglePlayerMenu parent, bool button)
            : base(Game.UI, parent, new System.Drawing.Rectangle(0, 0, 480, 148))
        {
            if (button)
            {
                Button play = new Button(Manager, parent, new System.Drawing.Rectangle(0, 0, 100, 50));
                AddWidget(play);
                mPlayButton = play;
                play.AnchorH = AnchorH.Centre;
                play.AnchorV = AnchorV.Bottom;
                play.AnchorOffsetBottom = 16;
                play.Text = Game.GetString("Play");
                play.TextSize = 2.0f;
                play.Hide();
            }
        }

        public override void Draw()
        {
            ColorF col = Manager.WindowColour;
            col.A *= DrawAlpha;

            GraphicBox gb = Manager.BaseWindowImage;
            if (gb != null)
            {
                gb.DrawInside(WorldRect, col);
            }

            base.Draw();

            if (mMessage != null)
            {
                // The text box is inset 16 on each side and made 72 shorter, with bottom
                // justification. For the 148-high panel, the title's bottom edge falls 92 below
                // the top.
                System.Drawing.RectangleF r = WorldRect;
                r.Width -= 32;
                r.X += 16;
                r.Y += 16;
                r.Height -= 72;
                Manager.Font.Draw(mMessage, r,
                    BitmapFont.HorizontalJustification.Centre,
                    BitmapFont.VerticalJustification.Bottom,
                    0,
                    new ColorF(1, 1, 1, DrawAlpha),
                    2.0f, true);
                Batcher.Instance.Flush();
            }

            if (mMessage2 != null)
            {
                System.Drawing.RectangleF r = WorldRect;
                r.Width -= 32;
                r.X += 16;
                // Starting 32 lower than the title box with the same height puts the record line's
                // bottom edge 32 below the title's.
                r.Y += 48;
                r.Height -= 72;
                Manager.Font.Draw(mMessage2, r,
                    BitmapFont.HorizontalJustification.Centre,
                    BitmapFont.VerticalJustification.Bottom,
                    0,
                    new ColorF(1, 1, 1, DrawAlpha),
                    1.5f, true);
                Batcher.Instance.Flush();
            }
        }
    }
}
