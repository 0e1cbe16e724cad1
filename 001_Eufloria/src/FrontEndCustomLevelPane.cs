/*
 * Lists the subfolders and level files under a shared static browsing path as a scrollable column
 * of buttons. Each button carries a FrontEndCustomLevelMessage addressed to the parent menu. A
 * build adds a back entry when away from the default path, then one button per subfolder, then one
 * per distinct sorted name among the .level and .lua files. Refresh removes the buttons and
 * rebuilds them for CurrentPath, and Reset first returns to DefaultPath. Update checks about every
 * two seconds whether the set of file names has changed and resets the list when it has.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Jalromex.UI;
using Jalromex.Core;
using System.IO;

namespace Eufloria
{
    /// <summary>
    /// Filename holds one of three things: the localised "back" string, a folder path, or a level
    /// path without extension. The menu tells them apart in that order.
    /// </summary>
    class FrontEndCustomLevelMessage : UiEventArgs
    {
        public FrontEndCustomLevelMessage(String filename)
        {
            Filename = filename;
        }

        public string Filename;
    }

    class FrontEndCustomLevelPane : ScrollPane
    {
        /// <summary>
        /// A countdown in seconds, assuming 60 Update calls per second.
        /// </summary>
        float mRefreshTimer = 2;
        List<Button> mButtons = new List<Button>();

        List<string> mLevels = new List<string>();

        /// <summary>
        /// Hash of the file names seen at the last refresh, or 0 when the folder is missing.
        /// </summary>
        long mDirectoryCRC;

        /// <summary>
        /// Both paths are static, so every pane shares them. The menu writes CurrentPath directly
        /// when the player changes folders.
        /// </summary>
        public static string DefaultPath = "Resources/Maps";
        public static string CurrentPath = "Resources/Maps";
        int buttonHeight = 32;

        public FrontEndCustomLevelPane(FrontEndCustomLevelMenu parent)
            : base(Game.UI, parent, new Rectangle(4, 24, parent.Width - 8, parent.Height))
        {
            PaneHeight = 0;

            AnchorH = AnchorH.Fill;
            AnchorV = AnchorV.Fill;
            AnchorOffsetBottom = 64 - 1;
            AnchorOffsetTop = 64 - 16;
            AnchorOffsetLeft = 4;
            AnchorOffsetRight = 4; 

            mLevels = new List<string>();

            long directoryCRC = GetDirectoryCRC();

            mDirectoryCRC = directoryCRC;

            AddLevelButtons(DefaultPath);
        }

        private static long GetDirectoryCRC()
        {
            if (!Directory.Exists(CurrentPath))
                return 0;
            // Only file names are hashed, not folder names or file contents. Adding a subfolder or
            // editing a level therefore leaves the hash unchanged.
            string[] files = Directory.GetFiles(CurrentPath);
            string s = "";
            for (int i = 0; i < files.Length; i++)
                s += files[i];
            long crc = CRC.GetCrc32(s);
            return crc;
        }

        private void AddLevelButtons(string path)
        {
            if (!Directory.Exists(path))
            {
                return ;
            }
            string[] dirs = Directory.GetDirectories(path);

            // The back entry is always the first button, so it sits at the top.
            if (CurrentPath != DefaultPath)
                AddDirectoryButton(Game.GetString("back"));
            foreach (string d in dirs)
            {
                AddDirectoryButton(d);
            }

            string[] custLevelFiles = Directory.GetFiles(path, "*.level", SearchOption.TopDirectoryOnly);
            string[] luaFiles = Directory.GetFiles(path, "*.lua", SearchOption.TopDirectoryOnly);
            List<string> custLevels = new List<string>();
            List<string> lualevels = new List<string>();
            List<string> levelTitles = new List<string>();

            for (int i = 0; i < custLevelFiles.Length; i++)
            {
                // Only the length of the prefix is used, so both '/' and '\' separators are
                // stripped. For example, "Resources/Maps/abc.level" becomes "abc.level".
                custLevelFiles[i] = custLevelFiles[i].Substring((path + "/").Length);
                custLevels.Add(custLevelFiles[i]);
            }
            for (int i = 0; i < luaFiles.Length; i++)
            {
                luaFiles[i] = luaFiles[i].Substring((path + "/").Length);
                lualevels.Add(luaFiles[i]);
            }

            for (int i = 0; i < custLevels.Count; i++)
            {
                // Removes the extension, so "abc.level" becomes the title "abc".
                levelTitles.Add(custLevels[i].Remove(custLevels[i].Length - ".level".Length));
            }
            for (int i = 0; i < lualevels.Count; i++)
            {
                //remove the ".lua" part
                string title = lualevels[i].Remove(lualevels[i].Length - ".lua".Length);
                // When both abc.level and abc.lua exist, the Contains check keeps a single "abc"
                // entry.
                if (!levelTitles.Contains(title))
                    levelTitles.Add(title);
            }

            int numLvls = levelTitles.Count;

            levelTitles.Sort();

            string lvl;

            mLevels.AddRange(levelTitles);

            for (int i = 0; i < numLvls; i++)
            {
                // This changes only the label: "level12" is shown as "level 12", while the message
                // keeps the unchanged title.
                if (levelTitles[i].StartsWith("level"))
                {
                    lvl = levelTitles[i];
                    lvl = lvl.Insert(5, " ");
                }
                else
                {
                    lvl = levelTitles[i];
                }
                
                AddLevelButton(lvl, CurrentPath + "/" + levelTitles[i]);
            }

            // The pane is kept at least one pixel taller than its visible height. For example,
            // with Height 300 and three buttons (96), PaneHeight becomes 301.
            if (PaneHeight < Height + 1)
            {
                PaneHeight = Height + 1;

            }
        }

        private void AddLevelButton(string levelName, string filename)
        {
            // Each button's y is 32 × the number of buttons so far, so buttons stack in creation
            // order. The width leaves Manager.GeneralElementSize free at the right.
            Button b = new Button(Game.UI, this, new Rectangle(0, buttonHeight * mButtons.Count, Width - this.Manager.GeneralElementSize, buttonHeight));
            b.AnchorH = AnchorH.Left;
            b.AnchorV = default(AnchorV);

            b.Text = levelName;
            b.TextSize = 2;
            b.OnReleasedMessage = (new FrontEndCustomLevelMessage(filename)).WithDestinationWidget(this.Parent);
            mButtons.Add(b);
            AddWidget(b);
            PaneHeight += buttonHeight;
        }

        private void AddDirectoryButton(string directoryName)
        {
            Button b = new Button(Game.UI, this, new Rectangle(0, buttonHeight * mButtons.Count, Width - this.Manager.GeneralElementSize, buttonHeight));
            b.AnchorH = AnchorH.Left;
            b.AnchorV = default(AnchorV);
            // The label starts at the last separator and keeps it, so "Resources/Maps/Sub" is
            // shown as "/Sub". "back" has no separator and is shown whole.
            int i = directoryName.LastIndexOfAny(new char[] { '/', '\\' });

            if (i > 0)
            {
                b.Text = directoryName.Substring(i, directoryName.Length - i);
            }
            else
            {
                b.Text = directoryName;
            }

            b.TextSize = 2;
            // Folder buttons get this purple text colour; level buttons keep the default colour.
            b.TextColour = new ColorF(.25f,.10f,.35f,1f);
            b.OnReleasedMessage = (new FrontEndCustomLevelMessage(directoryName).WithDestinationWidget(this.Parent));
            mButtons.Add(b);
            AddWidget(b);
            PaneHeight += buttonHeight;
        }

        public void Refresh()
        {
            long crc = GetDirectoryCRC();
            mDirectoryCRC = crc;

            foreach (Button b in mButtons)
            {
                // Every button must come out of the pane before the list is cleared. PaneHeight is
                // zeroed next so the rebuild adds heights from nothing.
                RemoveWidget(b);
            }

            mButtons.Clear();

            PaneHeight = 0;

            mLevels = new List<string>();

            AddLevelButtons(CurrentPath);
        }

        public void Reset()
        {
            CurrentPath = DefaultPath;
            Refresh();
        }

        public override void Update()
        {
            // At 60 updates per second, this subtracts one second per 60 frames.
            mRefreshTimer -= 1f / 60f;

            if (mRefreshTimer < 0)
            {
                long crc = GetDirectoryCRC();
                if (crc != mDirectoryCRC)
                {
                    mDirectoryCRC = crc;
                    // Reset sends the view back to DefaultPath, so a change noticed while in a
                    // subfolder returns the player to the top.
                    Reset();
                }
                // Adding 2 instead of setting the timer keeps a steady two-second rhythm.
                mRefreshTimer += 2;
            }

            // The scroll bars are recalibrated every frame so they follow PaneHeight after each
            // rebuild.
            ScrollBarX.Recalibrate();
            ScrollBarY.Recalibrate();
            base.Update();
        }
    }
}
