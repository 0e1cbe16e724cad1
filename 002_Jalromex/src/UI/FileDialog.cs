/*
 * A window that lists the folders and files of BasePath matching FileMask and lets the user pick a
 * name. Populate rebuilds both lists, colour-codes the folders and sizes the scroll bar. Update
 * reads the list's selection: a coloured entry moves into or out of a folder, and any other entry
 * copies its name into the text entry. The SELECT button or the Return key calls Completed, which
 * sends a FileDialogSelect holding Result to the caller widget and then removes the window.
 * SetFilename splits a path into BasePath and entry text.
 */
namespace Jalromex.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using SdlDotNet.Input;
    using Jalromex.Core;
    using Jalromex.Drawing;
    using Jalromex.Input;
    using Jalromex.Maths;

    public class FileDialog : Window
    {
        private string mBasePath = "./";
        private string mFileMask = "*.*";
        private string mFilename = "";
        /// <summary>
        /// Widget that receives the FileDialogSelect message when a name is chosen.
        /// </summary>
        private Widget mCaller = null;
        private ScrollBarY mScrollBarY = null;
        private TextListWidget mTextWidget = null;
        private TextEntryWidget mTextEntryWidget = null;
        private int mTextBarHeight;
        private int mFileAreaHeight;
        private Pane mInnerPane;
        public int TextSpacing = 0;
        public int TextXOffset = 0;
        private List<string> mFileList = new List<string>();
        private List<string> mDirectoryList = new List<string>();

        public string BasePath
        {
            get { return this.mBasePath; }
            // Every assignment relists the folder, so changing BasePath or FileMask refreshes the
            // view at once.
            set { this.mBasePath = value; Populate(); }
        }

        public string FileMask
        {
            get { return this.mFileMask; }
            set { this.mFileMask = value; Populate(); }
        }

        public string Filename
        {
            get { return this.mFilename; }
            set { this.mFilename = value; }
        }

        public FileDialog(UI ui, Widget parent,
            Widget caller, System.Drawing.Rectangle rect)
            : base(ui, parent, rect)
        {
            this.mCaller = caller;
            this.Name = "FileDialog";
            this.Resizeable = false;

            int border = this.Manager.BaseWindowImage.Border;
            int doubleBorder = border * 2;
            // One line of text plus two button borders, e.g. 14 + 2 * 3 = 20 pixels.
            this.mTextBarHeight = ui.Font.LineHeight + (ui.BaseButtonPressedImage.Border * 2);
            this.mFileAreaHeight = rect.Height - this.mTextBarHeight;

            // Add the File Listing
            this.mInnerPane = new Pane(ui, this.Pane, new Rectangle(
                0, 0, 0, this.Pane.Height - mTextBarHeight));
            this.mInnerPane.AnchorH = AnchorH.Fill;
            this.mInnerPane.AnchorV = AnchorV.Fill;
            // The inner pane fills the window but stops mTextBarHeight above the bottom, leaving
            // room for the entry box and button.
            this.mInnerPane.AnchorOffsetBottom = (uint)mTextBarHeight;
            this.Pane.AddWidget(mInnerPane);

            Rectangle textRect = new Rectangle(0, 0, 0, 0);
            this.mTextWidget = new TextListWidget(ui, this.mInnerPane, textRect);
            this.mTextWidget.AnchorH = AnchorH.Fill;
            this.mTextWidget.AnchorV = AnchorV.Fill;
            // The list stops 16 pixels short of the right edge, the width given to the scroll bar
            // below.
            this.mTextWidget.AnchorOffsetRight = 16;
            this.mTextWidget.LineSpacing = 6;
            this.mTextWidget.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            this.mInnerPane.AddWidget(this.mTextWidget);

            System.Drawing.Rectangle scrollRect = new System.Drawing.Rectangle(
                0, 0, 0, this.Pane.Height);
            this.mScrollBarY = new ScrollBarY(ui, this.mInnerPane, scrollRect);
            this.mScrollBarY.Width = 16;
            this.mScrollBarY.AnchorH = AnchorH.Right;
            this.mScrollBarY.AnchorV = AnchorV.Fill;
            this.mInnerPane.AddWidget(this.mScrollBarY);

            // The listing is filled before the entry box exists; Populate does not touch the entry
            // box.
            this.Populate();

            // OK Button
            string buttonText = "SELECT";
            int stringPixelLength = Manager.Font.GetStringWidth(buttonText);
            // The button is 16 pixels wider than its label, e.g. a 48-pixel label gives a 64-pixel
            // button, and the entry box stops that far from the right edge.
            int buttonPixelWidth = stringPixelLength + 16;
            Rectangle entryRect = new Rectangle(0, 0, this.Width - 16, this.mTextBarHeight);
            this.mTextEntryWidget = new TextEntryWidget(ui, this, entryRect, true, true, true);
            this.mTextEntryWidget.AnchorH = AnchorH.Fill;
            this.mTextEntryWidget.AnchorV = AnchorV.Bottom;
            this.mTextEntryWidget.AnchorOffsetRight = (uint)buttonPixelWidth;
            this.Pane.AddWidget(this.mTextEntryWidget);

            Button b = new Button(ui, this, new Rectangle(0, 0, buttonPixelWidth, this.mTextBarHeight));
            // Releasing the button sends FileDialogFinish back to this dialog, and ReceiveMessage
            // turns it into Completed.
            b.OnReleasedMessage = new FileDialogFinish().WithDestinationWidget(this);
            b.AnchorH = AnchorH.Right;
            b.AnchorV = AnchorV.Bottom;
            b.Text = buttonText;
            this.Pane.AddWidget(b);

            // resizing minimum constraints
            this.MinimumWidth = 200;
            this.MinimumHeight = 300;
        }

        public override void Update()
        {
            base.Update();

            this.Title = string.Format("Contents of {0}:", this.BasePath);
            // Scrolling moves the text up by the scroll bar's start position.
            this.mTextWidget.OffsetY = -this.mScrollBarY.StartY;

            if (mTextWidget.Result != null)
            {
                // Populate wraps folder names in colour codes, so a leading '{' marks a folder; a
                // file whose name starts with '{' is handled the same way.
                if (mTextWidget.Result.StartsWith("{"))
                {
                    string foldername = this.Manager.Font.Deformat(mTextWidget.Result);
                    this.mTextWidget.Deselect();

                    // '../' means back a directory
                    if (foldername == "../" || foldername == "..\\")
                    {
                        // Going up cuts at the last separator: "maps/levels" becomes "maps", "./"
                        // becomes ".", and a path with no separator becomes empty.
                        if (!this.BasePath.Contains("/") && !this.BasePath.Contains("\\"))
                        {
                            this.BasePath = "";
                        }
                        else
                        {
                            this.BasePath = this.BasePath.Substring(0,
                                this.BasePath.LastIndexOfAny(new char[2] { '\\', '/' }));
                        }
                        this.Populate();
                    }
                    else
                    {
                        // Below the top level, folder names keep their leading separator: "./" +
                        // "maps" gives "./maps", then "./maps" plus a separator and "levels" gives
                        // the next level down.
                        this.BasePath += foldername;
                        this.Populate();
                    }
                }
                else
                {
                    this.mTextEntryWidget.Text = mTextWidget.Result;
                    this.mTextWidget.Deselect();
                }
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            bool b = base.HandleInput(keys, mouse);

            // Return completes even with an empty entry box, unlike the SELECT button.
            if (keys.KeyJustPressed(Key.Return))
            {
                this.Completed();
            }

            // Always reports the input as handled, whatever the base window returned.
            return true;
        }

        private void Populate()
        {
            string foldername = this.BasePath;
            this.mFileList.Clear();

            // prevent an invalid base path
            if (!Directory.Exists(foldername))
            {
                // A missing folder is listed as "./", but BasePath keeps its value, so the title
                // and Result still use it.
                foldername = "./";
            }

            // store the files
            string[] collection = Directory.GetFiles(foldername, this.FileMask);
            for (int i = 0; i < collection.Length; i++)
            {
                // Strips the folder prefix: for "./maps" and "./maps/a.xml" this leaves "/a.xml",
                // and the leading separator is then removed to give "a.xml".
                collection[i] = collection[i].Remove(0, foldername.Length);
                if (collection[i].StartsWith("\\") || collection[i].StartsWith("/"))
                {
                    collection[i] = collection[i].Substring(1);
                }
            }
            this.mFileList.AddRange(collection);

            // add the folders
            this.mDirectoryList.Clear();
            collection = Directory.GetDirectories(foldername);
            mDirectoryList.AddRange(collection);

            // hide the SVN folders
            if (mDirectoryList.Count > 0)
            {
                // Only the first listed folder is tested, and the match is on ".svn" anywhere in
                // its path.
                if (mDirectoryList[0].Contains(".svn"))
                {
                    mDirectoryList.Remove(mDirectoryList[0]);
                }
            }

            // remove the ending
            for (int i = 0; i < this.mDirectoryList.Count; i++)
            {
                this.mDirectoryList[i] = this.mDirectoryList[i].Remove(0, foldername.Length);
            }

            // add back folder custom
            if (foldername.Length > 1)
            {
                // The back entry appears for any listed folder name longer than one character,
                // including "./"; going up from an empty BasePath keeps it empty.
                this.mDirectoryList.Insert(0, "../");
            }

            // switch to color codes for the folders
            for (int i = 0; i < this.mDirectoryList.Count; i++)
            {
                // The leading colour code is what Update uses to tell folders from files.
                this.mDirectoryList[i] = "{c33ff33}" + this.mDirectoryList[i] + "{cffffff}";
            }

            // Calculate the amount of data in pixels to display
            int totalEntries = (this.mFileList.Count + this.mDirectoryList.Count);
            // Scroll range in pixels: e.g. 10 entries with a 14-pixel line and 6-pixel spacing
            // give 10 * 20 = 200.
            this.mScrollBarY.DataHeight = totalEntries * (Manager.Font.LineHeight + mTextWidget.LineSpacing);
            this.mScrollBarY.Recalibrate();

            // display the file contents
            this.mTextWidget.Clear();
            // Folders come first, then files, each in the order the file system returned them.
            this.mTextWidget.AddStrings(this.mDirectoryList);
            this.mTextWidget.AddStrings(this.mFileList);
        }

        /// <summary>
        /// Cuts characters from the middle until the text fits, widening the gap right then left in
        /// turn. For "abcdefghij", left starts at 5 and right at 6; the first pass gives
        /// "abcde...hij" and the second "abcd...hij". The loop body runs at least once, and once
        /// the gap reaches either end it returns the last string built even if that is still too
        /// wide.
        /// </summary>
        private string ShortenString(int desiredPixelWidth, string toShorten)
        {
            string res = toShorten;
            int width = Manager.Font.GetStringWidth(res);
            int textLength = toShorten.Length;
            int iters = 0;
            int left = (textLength) / 2;
            int right = left + 1;

            // check that the button is smaller than the desired width
            do
            {
                // left and right expand
                iters++;
                if (iters % 2 == 0) left--;
                else right++;
                if (left < 0 || right >= textLength) {
                    break;
                }
                res = string.Format("{0}...{1}", toShorten.Substring(0, left), toShorten.Substring(right));
                width = Manager.Font.GetStringWidth(res);
            }
            while (width > desiredPixelWidth);

            // double truncation not needed
            return res;
        }

        public void Completed()
        {
            // Sends the result to the caller first, then removes the window.
            this.Manager.SendMessage(this, new FileDialogSelect()
                .WithFilename(this.Result).WithDestinationWidget(this.mCaller));
            this.Manager.RemoveWindow(this);
        }

        public string Result
        {
            get
            {
                // An empty BasePath gives the bare name, relative to the current directory.
                if (this.BasePath.Length == 0)
                {
                    return this.mTextEntryWidget.Text;
                }
                // Example: BasePath "./maps" and text "level1" give "./maps/level1".
                return this.BasePath + '/' + this.mTextEntryWidget.Text;
            }
        }

        public void SetFilename(string resourcePath)
        {
            // Example: "maps\level1.xml" becomes "maps/level1.xml", giving BasePath "maps" and
            // entry text "level1".
            resourcePath = resourcePath.Replace('\\', '/');
            if (resourcePath.Contains("/"))
            {
                this.BasePath = resourcePath.Substring(0,
                    resourcePath.LastIndexOf('/'));
            }
            else
            {
                this.BasePath = "";
            }
            this.Populate();

            // Only a ".xml" ending is trimmed; other extensions stay in the entry box.
            if (resourcePath.EndsWith(".xml")) resourcePath = resourcePath.Remove(resourcePath.Length - 4);
            this.mTextEntryWidget.Text = resourcePath.Substring(
                resourcePath.LastIndexOf('/') + 1,
                resourcePath.Length - (resourcePath.LastIndexOf('/') + 1));
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is FileDialogFinish)
            {
                // The button completes only once a name has been entered.
                if (!string.IsNullOrEmpty(this.mTextEntryWidget.Text))
                    this.Completed();
            }

            // The message is passed on to the base window in every case.
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
