using System.Collections.Generic;
using System.Drawing;
using Jalromex.UI;

namespace Eufloria
{
    /// <summary>
    /// Settings editor, shown and hidden with F2 while the debug keys are on. It lists one
    /// directory of the settings tree (Game.Vada) at a time, one button per entry: a directory
    /// button opens it and "../" goes back up; a value button puts the value in the entry box,
    /// where Set or Return changes it. Save writes the whole tree to the settings file last
    /// loaded.
    /// </summary>
    class NewVarDirWindow : Window
    {
        /// <summary>
        /// VarDirWindowArgs results below 0; a result of 0 or more is the index of an entry of
        /// the listed directory.
        /// </summary>
        const int cUp = -1;
        const int cSet = -2;

        /// <summary>
        /// Used when no settings file has been loaded yet; it is the file ReloadDefaults reads.
        /// </summary>
        const string cDefaultFile = "Resources/Default.xml";

        VarDir mDir;
        VarDir mSelected;

        ScrollPane mList;
        List<Button> mButtons = new List<Button>();
        TextEntryWidget mEntry;
        Button mSaveButton;
        int mButtonHeight = 20;

        public NewVarDirWindow(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            HasCloseButton = false;
            Resizeable = true;

            int barHeight = 32;
            int buttonWidth = 60;

            mList = new ScrollPane(manager, Pane, new Rectangle(0, 0, Pane.Width, Pane.Height - barHeight));
            mList.AnchorH = AnchorH.Fill;
            mList.AnchorV = AnchorV.Fill;
            mList.AnchorOffsetBottom = (uint)barHeight;
            Pane.AddWidget(mList);

            mEntry = new TextEntryWidget(manager, Pane, new Rectangle(0, 0, 0, barHeight));
            mEntry.AnchorH = AnchorH.Fill;
            mEntry.AnchorV = AnchorV.Bottom;
            // Leaves room on the right for the Set and Save buttons.
            mEntry.AnchorOffsetRight = (uint)(buttonWidth * 2);
            mEntry.TextScale = 1.5f;
            Pane.AddWidget(mEntry);

            Button set = new Button(manager, Pane, new Rectangle(0, 0, buttonWidth, barHeight));
            set.Text = "Set";
            set.AnchorH = AnchorH.Right;
            set.AnchorOffsetRight = (uint)buttonWidth;
            set.AnchorV = AnchorV.Bottom;
            set.OnReleasedMessage = new VarDirWindowArgs(cSet).WithDestinationWidget(this);
            Pane.AddWidget(set);

            mSaveButton = new Button(manager, Pane, new Rectangle(0, 0, buttonWidth, barHeight));
            mSaveButton.Text = "Save";
            mSaveButton.AnchorH = AnchorH.Right;
            mSaveButton.AnchorV = AnchorV.Bottom;
            Pane.AddWidget(mSaveButton);

            Open(Game.Vada);
        }

        /// <summary>
        /// Lists the given directory, replacing the buttons of the one listed before.
        /// </summary>
        void Open(VarDir dir)
        {
            mDir = dir;
            mSelected = null;
            mEntry.Text = null;

            foreach (Button b in mButtons)
            {
                mList.RemoveWidget(b);
            }
            mButtons.Clear();
            mList.PaneHeight = 0;

            if (mDir.Parent != null)
            {
                AddEntryButton(cUp);
            }
            for (int i = 0; i < mDir.Count; ++i)
            {
                AddEntryButton(i);
            }

            // The pane is kept at least one pixel taller than the view.
            if (mList.PaneHeight < mList.Height + 1)
            {
                mList.PaneHeight = mList.Height + 1;
            }
        }

        void AddEntryButton(int index)
        {
            Button b = new Button(Manager, mList, new Rectangle(0, mButtonHeight * mButtons.Count, mList.Width - Manager.GeneralElementSize, mButtonHeight));
            b.AnchorH = AnchorH.Left;
            b.OnReleasedMessage = new VarDirWindowArgs(index).WithDestinationWidget(this);
            mButtons.Add(b);
            mList.AddWidget(b);
            mList.PaneHeight += mButtonHeight;
        }

        /// <summary>
        /// A directory shows its name and a slash; a value shows its name, value and type.
        /// </summary>
        string EntryText(VarDir entry)
        {
            if (entry.Count > 0 || entry.Type == VarValType.None)
            {
                return entry.Name + "/";
            }
            return entry.Name + " = " + entry.String + " (" + entry.Type.ToString().ToLower() + ")";
        }

        string SaveFile
        {
            get
            {
                if (Game.Vada.LastLoadedFile != null)
                {
                    return Game.Vada.LastLoadedFile;
                }
                return cDefaultFile;
            }
        }

        /// <summary>
        /// Values can change while the window is open, so the button texts, the title and the save
        /// file are refreshed every frame it is shown; entries added to the directory since it was
        /// listed list it again.
        /// </summary>
        public override void Update()
        {
            if (Hidden)
            {
                base.Update();
                return;
            }

            int first = 0;
            if (mDir.Parent != null)
            {
                first = 1;
            }
            if (mButtons.Count != first + mDir.Count)
            {
                Open(mDir);
            }
            if (first == 1)
            {
                mButtons[0].Text = "../";
            }
            for (int i = 0; i < mDir.Count; ++i)
            {
                mButtons[first + i].Text = EntryText(mDir[i]);
            }

            string path = mDir.Name;
            for (VarDir d = mDir.Parent; d != null; d = d.Parent)
            {
                path = d.Name + "/" + path;
            }
            Title = "Settings " + path + " - show/hide with F2 - saves to " + SaveFile;
            mSaveButton.OnReleasedMessage = new VarDirWindowSaveArgs(SaveFile).WithDestinationWidget(this);

            // Return in the entry box sets the value, as the Set button does.
            if (mEntry.Finished)
            {
                string text = mEntry.Text;
                mEntry.Reset();
                mEntry.Text = text;
                SetSelected();
            }

            base.Update();
        }

        /// <summary>
        /// The text is parsed by VarDir.AutoSet, so the value keeps its type.
        /// </summary>
        void SetSelected()
        {
            if (mSelected != null && mEntry.Text != null)
            {
                mSelected.AutoSet(mEntry.Text);
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is VarDirWindowArgs)
            {
                int result = ((VarDirWindowArgs)message).Result;
                if (result == cUp)
                {
                    Open(mDir.Parent);
                }
                else if (result == cSet)
                {
                    SetSelected();
                }
                else
                {
                    VarDir entry = mDir[result];
                    if (entry.Count > 0 || entry.Type == VarValType.None)
                    {
                        Open(entry);
                    }
                    else
                    {
                        mSelected = entry;
                        mEntry.Text = entry.String;
                        Manager.FocusWidget = mEntry;
                    }
                }
                return true;
            }

            if (message is VarDirWindowSaveArgs)
            {
                Game.Vada.Save(((VarDirWindowSaveArgs)message).Filename);
                return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
