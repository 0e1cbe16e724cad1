/*
 * A fixed-size window showing a layer's width and height, each as a label reading "Name (was
 * value)" beside an entry box, with an OK button. The constructor lays out both rows using the -1
 * defaults. The LayerIndex, CurrentWidth and CurrentHeight setters then rewrite the title, label
 * and entry text. CreatePropertyInput builds one row and hands its two widgets back through ref
 * parameters. ReceiveMessage removes the window when a CloseEventArgs arrives.
 */
namespace Jalromex.UI
{
    using System.Drawing;
    using SdlDotNet.Graphics.Primitives;
    using Jalromex.Core;
    using Jalromex.Input;
    using Jalromex.Maths;

    public class LayerPropertiesDialog : Window
    {
        private int mLayerIndex = -1;
        private int mCurrentWidth = -1;
        private int mCurrentHeight = -1;
        private int mTitleBarHeight;
        private int mTextBarHeight;
        private TextWidget mWidthNameWidget = null;
        private TextWidget mHeightNameWidget = null;
        private TextEntryWidget mWidthEntryWidget = null;
        private TextEntryWidget mHeightEntryWidget = null;

        public LayerPropertiesDialog(UI ui, Widget parent, System.Drawing.Rectangle rect)
            : base(ui, parent, rect)
        {
            // prevent resizing
            this.Resizeable = false;
            // The title is built from LayerIndex while the constructor runs, before any caller can
            // set it, so it shows -1 until the LayerIndex setter builds it again.
            this.Title = string.Format("Properties of layer {0}", LayerIndex);
            this.mTitleBarHeight = ui.Font.LineHeight + 4;
            // One line of text plus two button borders; it sets each row's height and the gap
            // between rows.
            this.mTextBarHeight = ui.Font.LineHeight + (ui.BaseButtonPressedImage.Border * 2);

            // CurrentWidth and CurrentHeight are read here, inside the constructor, so both rows
            // start at -1; their setters refresh the rows once the real values are assigned.
            this.CreatePropertyInput(ui, ref this.mWidthNameWidget, ref this.mWidthEntryWidget,
                10, rect.Size.Width - 70, 30, "Width", CurrentWidth.ToString());
            // Rows sit 10 pixels apart: with a 20-pixel bar the width row is at y 30 and the
            // height row at 30 + 20 + 10 = 60. Entry boxes start 70 pixels in from the right edge,
            // leaving 10 pixels after each 60-pixel box.
            this.CreatePropertyInput(ui, ref this.mHeightNameWidget, ref this.mHeightEntryWidget,
                10, rect.Size.Width - 70, 30 + this.mTextBarHeight + 10, "Height", CurrentHeight.ToString());

            // Add the OK button
            int buttonWidth = 60;
            int buttonHeight = mTextBarHeight + 8;
            // Centred horizontally and placed 5 pixels above the bottom: in a 300-wide window the
            // 60-wide button sits at x 150 - 30 = 120.
            Button okButton = new Button(this.Manager, this, new System.Drawing.Rectangle(
                rect.Size.Width / 2 - buttonWidth / 2, rect.Size.Height - buttonHeight - 5,
                buttonWidth, buttonHeight));
            okButton.OnReleasedMessage = new CloseEventArgs();
            okButton.Name = "OK";
            okButton.Sticky = false;
            okButton.Text = "OK";
            okButton.Tooltip = "Apply the property changes";
            this.Pane.AddWidget(okButton);
        }

        public int LayerIndex
        {
            get { return this.mLayerIndex; }
            set
            {
                this.mLayerIndex = value;
                // The title is rebuilt from the new value on each assignment.
                this.Title = string.Format("Properties of layer {0}", LayerIndex);
            }
        }

        public int CurrentWidth
        {
            get { return this.mCurrentWidth; }
            set
            {
                this.mCurrentWidth = value;
                // Assigning the property overwrites whatever was typed into the box.
                this.mWidthEntryWidget.Text = value.ToString();
                // The label text is kept in Tooltip and redrawn by clearing the widget and adding
                // it again: setting 64 shows "Width (was 64)".
                this.mWidthNameWidget.Tooltip = string.Format("{0} (was {1})", "Width", value);
                this.mWidthNameWidget.Clear();
                this.mWidthNameWidget.AddString(this.mWidthNameWidget.Tooltip);
            }
        }

        public int CurrentHeight
        {
            get { return this.mCurrentHeight; }
            set
            {
                this.mCurrentHeight = value;
                // Mirrors CurrentWidth for the height row.
                this.mHeightEntryWidget.Text = value.ToString();
                this.mHeightNameWidget.Tooltip = string.Format("{0} (was {1})", "Height", value);
                this.mHeightNameWidget.Clear();
                this.mHeightNameWidget.AddString(this.mHeightNameWidget.Tooltip);
            }
        }

        private void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget,
            int x1, int x2, int y, string widgetGroupName, string initialValue)
        {
            // Same format the setters use, so the label reads the same before and after they run.
            string fullName = string.Format("{0} (was {1})", widgetGroupName, initialValue);

            // Add the width name label
            System.Drawing.Rectangle widthNameRect = new System.Drawing.Rectangle(x1, y,
                60, this.mTextBarHeight + 2);
            // Assigned through ref so the caller's field holds the new widget, which the setters
            // later write to.
            nameWidget = new TextWidget(ui, this, widthNameRect);
            nameWidget.Name = this.Name + widgetGroupName + "Name";
            nameWidget.Tooltip = fullName;
            nameWidget.AddString(fullName);
            this.Pane.AddWidget(nameWidget);

            // Add the width entry box
            System.Drawing.Rectangle widthEntryRect = new System.Drawing.Rectangle(x2, y,
                60, this.mTextBarHeight + 2);
            entryWidget = new TextEntryWidget(ui, this, widthEntryRect, false, true, false);
            entryWidget.Name = this.Name + widgetGroupName + "TextEntry";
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
            // Always reports input as handled, whatever the base window returned.
            bool b = base.HandleInput(keys, mouse);
            return true;
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is CloseEventArgs)
            {
                // Any exception from RemoveWindow is swallowed, and the message still counts as
                // handled.
                try
                {
                    this.Manager.RemoveWindow(this);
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
