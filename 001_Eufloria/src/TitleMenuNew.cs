/*
 * Builds a title-menu window whose buttons post a result code, and for level buttons a level name,
 * back to the window itself. The constructor scans Resources/Levels for level*.level and
 * level*.lua files and merges their names without extensions or duplicates. It lays the level
 * buttons out in a grid of at most eight rows, with full-width buttons above and below.
 * ReceiveMessage copies the chosen result and level into public fields that callers read after a
 * click, and Update re-anchors the window at the screen's right edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Core;
using Jalromex.UI;

namespace Eufloria
{
    /// <summary>
    /// Carries the result code and, for level buttons, the level name; buttons without a level pass
    /// an empty string.
    /// </summary>
    public class TitleMenuResultArgs : UiEventArgs
    {
        private TitleMenuResult mResult;
        internal TitleMenuResult Result { get { return mResult; } }

        public string Level = "";

        public TitleMenuResultArgs(TitleMenuResult result)
        {
            mResult = result;
        }
        public TitleMenuResultArgs(TitleMenuResult result, string level)
        {
            mResult = result;
            this.Level = level;
        }
    }

    internal class TitleMenuNew : Window
    {
        public TitleMenuResult Result;
        private Button mHelpButton;
        public bool HasLevelsAvailable()
        {
            return mLevels.Count > 0;
        }
        /// <summary>
        /// A fresh Random is made per call. Callers should check HasLevelsAvailable first, since an
        /// empty list has no element to return.
        /// </summary>
        public string GetRandomLevelName()
        {
            Random rand = new Random();
            return mLevels[rand.Next(0, mLevels.Count)];
        }
        int mButtonIndex;
        int mButtonsPerRow = 1;
        int mButtonX;
        int mButtonY;
        int mButtonHeight = 42;
        public string LevelToPlay = "";
        private List<string> mLevels = new List<string>();

        public TitleMenuNew()
            : base(Game.UI, null, new Rectangle(0, 0, 350, 16))
        {
            HasCloseButton = false;
            mHelpButton = AddButton("HOW TO PLAY", TitleMenuResult.ShowHelp);

            string[] levelFiles = System.IO.Directory.GetFiles("Resources/Levels", "level*.level", System.IO.SearchOption.TopDirectoryOnly);
            for (int i = 0; i < levelFiles.Length; i++)
            {
                // Strips the directory prefix; only the prefix's length matters, so either path
                // separator works.
                levelFiles[i] = levelFiles[i].Substring("Resources/Levels/".Length);
            }

            string[] luaLevelFiles = System.IO.Directory.GetFiles("Resources/Levels", "level*.lua", System.IO.SearchOption.TopDirectoryOnly);
            for (int i = 0; i < luaLevelFiles.Length; i++)
            {
                luaLevelFiles[i] = luaLevelFiles[i].Substring("Resources/Levels/".Length);
            }

            List<string> levelsWithoutExtensions = new List<string>();
            List<string> fullList = new List<string>();

            for (int i = 0; i < levelFiles.Length; i++)
            {
                string levelNoExt = levelFiles[i].Remove(levelFiles[i].Length - ".level".Length);
                levelsWithoutExtensions.Add(levelNoExt);
            }
            for (int i = 0; i < luaLevelFiles.Length; i++)
            {
                string levelNoExt = luaLevelFiles[i].Remove(luaLevelFiles[i].Length - ".lua".Length);
                // A .lua level is only added when no .level file shares its name, so each level
                // appears once.
                if (!levelsWithoutExtensions.Contains(levelNoExt))
                {
                    levelsWithoutExtensions.Add(levelNoExt);
                }
            }
            // mLevels is copied before sorting, so random picks draw from the unsorted scan order
            // while the buttons appear sorted.
            mLevels = new List<string>(levelsWithoutExtensions);
            int levelCount = levelsWithoutExtensions.Count;
            // Columns grow by one per eight levels: 8 levels give 1 column, 9 give 2 and 20 give
            // 3. With no levels, integer division still gives 1.
            mButtonsPerRow = (levelCount - 1) / 8 + 1;
            levelsWithoutExtensions.Sort();
            for (int i = 0; i < levelCount; i++)
            {
                string displayName;
                if (levelsWithoutExtensions[i].StartsWith("level"))
                {
                    displayName = levelsWithoutExtensions[i];
                    // level12 is shown as level 12.
                    displayName = displayName.Insert(5, " ");
                }
                else
                {
                    displayName = levelsWithoutExtensions[i];
                }
                AddLevelButton(displayName, TitleMenuResult.Play, levelsWithoutExtensions[i]);
            }
            // A partly filled last row is closed so the next full-width button starts on a fresh
            // row.
            if (mButtonX > 0)
            {
                mButtonX = 0;
                mButtonY++;
                Height += mButtonHeight;
            }
            AddButton("OPTIONS", TitleMenuResult.Options);
            AddButton("CHECK FOR A NEW VERSION OF DYSON", TitleMenuResult.VersionCheck);
            AddButton("QUIT", TitleMenuResult.Quit);

            // Positions the window now that its height is final.
            Update();
        }

        public void Activate()
        {
            Manager.AddWindow(this);
        }

        public void Deactivate()
        {
            Manager.RemoveWindow(this);
        }

        public override void Update()
        {
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;
            // The window is right-aligned with a margin of 50 pixels plus 2% of screen width; a
            // 1280-wide screen and a 350-wide window give X = 1280 - 350 - 75 = 855.
            X = Game.Instance.ScreenWidth - Width - (50 + (int)((float)Game.Instance.ScreenWidth * (0.02f)));

            // The help button text is red until SeenHelp becomes nonzero, then black.
            if (Globals.P.SeenHelp == 0)
            {
                mHelpButton.TextColour = new Jalromex.Core.ColorF(0.8f, 0.0f, 0.0f, 1.0f);
            }
            else
            {
                mHelpButton.TextColour = new Jalromex.Core.ColorF(0.0f, 0.0f, 0.0f, 1.0f);
            }

            base.Update();
        }

        private Button AddLevelButton(string label, TitleMenuResult result, string level)
        {
            

            // Columns share the window width less 8 pixels; with a width of 350 and 3 columns,
            // each button is 114 wide and column 2 starts at x = 232.
            int width = (base.Width - 8) / mButtonsPerRow;
            int xPos = 4 + mButtonX * width;

            Button b = new Button(Manager, this, new Rectangle(xPos, 0, width, mButtonHeight));
            b.AnchorH = AnchorH.Right;
            b.AnchorOffsetTop = (uint)(mButtonY * mButtonHeight + 8);
            b.AnchorV = AnchorV.Top;
            b.Text = label;
            b.TextSize = 2.0f;
            b.OnReleasedMessage = new TitleMenuResultArgs(result, level).WithDestinationWidget(this);
            AddWidget(b);
            mButtonIndex++;
            mButtonX++;
            // Height grows only when a row fills, not per button.
            if (mButtonX >= mButtonsPerRow)
            {
                mButtonX = 0;
                mButtonY++;
                Height += mButtonHeight;
            }
            return b;
        }

        private Button AddButton(string label, TitleMenuResult result)
        {
            // Fixed buttons span the full width and always take a row of their own.
            Button b = new Button(Manager, this, new Rectangle(0, 0, Width - 8, mButtonHeight));
            b.AnchorH = AnchorH.Centre;
            b.AnchorOffsetTop = (uint)(mButtonY * mButtonHeight + 8);
            b.AnchorV = AnchorV.Top;
            b.Text = label;
            b.TextSize = 2.0f;
            b.OnReleasedMessage = new TitleMenuResultArgs(result, "").WithDestinationWidget(this);
            AddWidget(b);
            mButtonIndex++;
            mButtonY++;
            Height += mButtonHeight;
            return b;
        }

        public override void Draw()
        {
            base.Draw();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // Only messages of this type are consumed here; others go to the base window.
            if (message is TitleMenuResultArgs)
            {
                TitleMenuResultArgs ss = (TitleMenuResultArgs)message;
                Result = ss.Result;
                LevelToPlay = ss.Level;
                return true;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
