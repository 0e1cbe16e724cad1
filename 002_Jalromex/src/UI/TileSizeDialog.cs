/*
 * Dialog window that shows a layer's current tile width and height beside text entry fields, with
 * an OK button that closes it. The constructor lays out two label/entry rows and the button from
 * the font line height and the button border. The LayerIndex, CurrentWidth and CurrentHeight
 * setters then rewrite the title, labels, tooltips and entry text. Pressing OK sends a
 * CloseEventArgs, which ReceiveMessage turns into removal from the window manager.
 */
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class TileSizeDialog : Window
    {
        /// <summary>
        /// All three start at -1, which is what the dialog shows until their setters run.
        /// </summary>
        private int mLayerIndex = -1;
        private int mCurrentWidth = -1;
        private int mCurrentHeight = -1;

        private int mTitleBarHeight;
        private int mTextBarHeight;

        private TextWidget mWidthNameWidget = null;
        private TextWidget mHeightNameWidget = null;
        private TextEntryWidget mWidthEntryWidget = null;
        private TextEntryWidget mHeightEntryWidget = null;

        public int LayerIndex
        {
            get
            {
                return mLayerIndex;
            }
            set
            {
                mLayerIndex = value;
                Title = string.Format("Size of tiles in tileset of layer {0}", mLayerIndex);
            }
        }

        public int CurrentWidth
        {
            get
            {
                return mCurrentWidth;
            }
            set
            {
                // The label and its tooltip are rebuilt from the new value, so 32 gives Width (was
                // 32). The entry is reset to 32, discarding any typed edit.
                mCurrentWidth = value;
                mWidthNameWidget.Tooltip = string.Format("{0} (was {1})", "Width", mCurrentWidth);
                mWidthNameWidget.Clear();
                mWidthNameWidget.AddString(mWidthNameWidget.Tooltip);
                mWidthEntryWidget.Text = mCurrentWidth.ToString();
            }
        }

        public int CurrentHeight
        {
            get
            {
                return mCurrentHeight;
            }
            set
            {
                mCurrentHeight = value;
                mHeightNameWidget.Tooltip = string.Format("{0} (was {1})", "Height", mCurrentHeight);
                mHeightNameWidget.Clear();
                mHeightNameWidget.AddString(mHeightNameWidget.Tooltip);
                mHeightEntryWidget.Text = mCurrentHeight.ToString();
            }
        }

        public TileSizeDialog(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
            Resizeable = false;
            // These properties are read inside the constructor, before any caller can set them.
            // Setting them later updates the title, labels, tooltips and entry fields.
            Title = string.Format("Size of tiles in tileset of layer {0}", this.LayerIndex);

            mTitleBarHeight = ui.Font.LineHeight + 4;
            // Row height is one text line plus the button image border on both sides: line height
            // 14 and border 3 give 20.
            mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;
            // Labels sit 10 px from the left and entries start 70 px from the right edge, each 60
            // px wide, so entries end 10 px short of that edge. The height row goes one bar plus
            // 10 px lower, at y = 60 with a 20 px bar.
            CreatePropertyInput(ui, ref mWidthNameWidget, ref mWidthEntryWidget, 10, rect.Size.Width - 70, 30, "Width", CurrentWidth.ToString());
            CreatePropertyInput(ui, ref mHeightNameWidget, ref mHeightEntryWidget, 10, rect.Size.Width - 70, 30 + mTextBarHeight + 10, "Height", CurrentHeight.ToString());

            #region OK Button
            int buttonWidth = 60;
            int buttonHeight = mTextBarHeight + 8;

            // Centred horizontally, 5 px above the bottom edge: in a 200 by 150 window with a 20
            // px bar, the 60 by 28 button sits at (70, 117).
            Button okButton = new Button(ui, this, new Rectangle(rect.Size.Width / 2 - buttonWidth / 2, rect.Size.Height - buttonHeight - 5, buttonWidth, buttonHeight));
            // Releasing the button sends this message to the dialog, where ReceiveMessage closes
            // the window.
            okButton.OnReleasedMessage = new CloseEventArgs();
            okButton.Name = Name + "Ok";
            okButton.Parent = this;
            okButton.Sticky = false;
            okButton.Text = "OK";
            okButton.Tooltip = "Apply the changes";
            this.Pane.AddWidget(okButton);
            #endregion
        }

        /// <summary>
        /// Creates a label and an entry side by side on row y and hands them back through the ref
        /// parameters. This is how the constructor fills the four widget fields that the property
        /// setters later update.
        /// </summary>
        private void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget,
            int x1, int x2, int y,
            string widgetGroupName, string initialValue)
        {
            string tooltip = string.Format("{0} (was {1})", widgetGroupName, initialValue);

            Rectangle sizeInput = new Rectangle(x1, y, 60, mTextBarHeight + 2);
            nameWidget = new TextWidget(ui, this, sizeInput);

            nameWidget.Name = Name + widgetGroupName + "Name";
            nameWidget.Tooltip = tooltip;
            nameWidget.AddString(tooltip);
            this.Pane.AddWidget(nameWidget);

            Rectangle sizeInput2 = new Rectangle(x2, y, 60, mTextBarHeight + 2);
            entryWidget = new TextEntryWidget(ui, this, sizeInput2, false, true, false);
            entryWidget.Name = Name + widgetGroupName + "TextEntry";
            entryWidget.Tooltip = string.Format("Enter the new value for {0}", widgetGroupName);
            entryWidget.Text = initialValue;
            this.Pane.AddWidget(entryWidget);
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool ret = base.HandleInput(keys, mouse);
            // Reports true whatever the base call returned.
            return true;
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is CloseEventArgs)
            {
                // Remove ourselves from the window manager otherwise
                // window will hang around
                try
                {
                    // Any exception from RemoveWindow is caught and ignored, and the message is
                    // still reported as handled.
                    Manager.RemoveWindow(this);
                }
                catch
                {
                }
                return true;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
