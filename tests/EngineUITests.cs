/*
 * Drives the UI library headlessly: each test builds a fresh UI, adds windows and widgets, then
 * feeds it mouse and keyboard frames and checks focus, highlights, selection, layout and pixels
 * drawn into GLWindow. Frame is the centre of it. It writes the private state of the two input
 * recorders by reflection, so the current frame becomes the previous one, and then calls
 * UI.Update. Click and the tests build presses and releases out of these frames. Input edges
 * therefore depend on the order of Frame calls within a test.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.Maths;
using Jalromex.UI;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never draw into or
    /// read pixels from GLWindow at the same time as other tests in the collection.
    /// </summary>
    [Collection("GL")]
    public class EngineUITests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so both recorders start empty per test and
        /// only carry state between the Frame calls of that test.
        /// </summary>
        MouseStateRecorder mMouse = new MouseStateRecorder();
        KeyboardStateRecorder mKeys = new KeyboardStateRecorder();

        /// <summary>
        /// Every base image is the same white 16 by 16 box, so widget colours and pixel reads are
        /// predictable; the UI spans the whole GLWindow.
        /// </summary>
        static UI NewUI()
        {
            UI ui = new UI(new Rectangle(0, 0, GLWindow.Width, GLWindow.Height), new BitmapFont(GLWindow.DataFile("TestFont.fnt")));
            GraphicBox box = new GraphicBox(GLWindow.NewSurface(16, 16, Color.White), 4);
            ui.SetBaseWindowImage(box);
            ui.SetBaseResizeableWindowImage(box);
            ui.SetBaseButtonImage(box);
            ui.SetBaseButtonPressedImage(box);
            ui.SetBaseButtonHighlightImage(box);
            return ui;
        }

        /// <summary>
        /// Runs one UI frame with the mouse at (x, y) and the left button as given; the frame
        /// before is what the recorder held so far.
        /// </summary>
        bool Frame(UI ui, int x, int y, bool left, params Key[] keysDown)
        {
            // The slice is read, edited and written back with SetValue; if MouseStateSlice is a
            // value type, editing the object returned by GetValue alone would leave the recorder
            // unchanged.
            FieldInfo field = typeof(MouseStateRecorder).GetField("mState", BindingFlags.NonPublic | BindingFlags.Instance);
            MouseStateSlice state = (MouseStateSlice)field.GetValue(mMouse);
            // Keeping the last frame in Previous lets the UI compare two frames, which is why a
            // click needs a pressed frame followed by a released one.
            state.Previous = state.Current;
            state.Current.X = x;
            state.Current.Y = y;
            state.Current.LButtonDown = left;
            field.SetValue(mMouse, state);

            // The keyboard table has two rows, and the mCurrentState field picks the current one;
            // that index is never changed here, so the same row is always rewritten.
            bool[,] keys = (bool[,])typeof(KeyboardStateRecorder).GetField("mStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mKeys);
            int current = (int)typeof(KeyboardStateRecorder).GetField("mCurrentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mKeys);
            // For each of the first 323 slots, last frame's key moves to the other row and the
            // current one is cleared. A key held across frames must therefore be passed again each
            // time, as LeftShift is in the text entry test.
            for (int i = 0; i < 323; i++)
            {
                keys[1 - current, i] = keys[current, i];
                keys[current, i] = false;
            }
            foreach (Key key in keysDown)
                keys[current, (int)key] = true;

            // The result is used as "the UI took this input": it is true over a window and false
            // at a point outside every window.
            return ui.Update(mKeys, mMouse);
        }

        /// <summary>
        /// Presses and releases at one point over two frames; the release frame also updates
        /// Previous, so a following Frame starts with the button up.
        /// </summary>
        void Click(UI ui, int x, int y)
        {
            Frame(ui, x, y, true);
            Frame(ui, x, y, false);
        }

        /// <summary>
        /// The rectangle is relative to the window's pane, so tests locate the button through
        /// WorldPosition rather than assuming screen coordinates.
        /// </summary>
        static Button AddButton(UI ui, Window window)
        {
            Button button = new Button(ui, window.Pane, new Rectangle(0, 0, 40, 20));
            button.Tooltip = "press me";
            window.Pane.AddWidget(button);
            return button;
        }

        /// <summary>
        /// Both windows share one rectangle and each button sits at its pane origin, so a single
        /// point hits both buttons and only the stacking order decides which one is pressed.
        /// </summary>
        [Fact]
        public void TopWindowTakesTheClickUntilAnotherIsMovedToTop()
        {
            UI ui = NewUI();
            Window a = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            Window b = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            ui.AddWindow(a);
            ui.AddWindow(b);
            Button aButton = AddButton(ui, a);
            Button bButton = AddButton(ui, b);
            Point inButtons = new Point(aButton.WorldPosition.X + 5, aButton.WorldPosition.Y + 5);

            Assert.True(Frame(ui, inButtons.X, inButtons.Y, true));
            Assert.True(bButton.Pressed);
            Assert.False(aButton.Pressed);
            // The release frame keeps the next press from being seen as a continuation of this
            // one.
            Frame(ui, inButtons.X, inButtons.Y, false);

            ui.MoveWindowToTop(a);
            Frame(ui, inButtons.X, inButtons.Y, true);
            Assert.True(aButton.Pressed);
            Frame(ui, inButtons.X, inButtons.Y, false);

            // A click outside every window is left to the game.
            Assert.False(Frame(ui, 150, 110, true));
        }

        /// <summary>
        /// a is added first and b is moved to the top afterwards, yet a still takes the press
        /// because of AlwaysOnTop.
        /// </summary>
        [Fact]
        public void AlwaysOnTopWindowStaysAboveAWindowMovedToTop()
        {
            UI ui = NewUI();
            Window a = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            Window b = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            a.AlwaysOnTop = true;
            ui.AddWindow(a);
            ui.AddWindow(b);
            Button aButton = AddButton(ui, a);
            AddButton(ui, b);

            ui.MoveWindowToTop(b);
            Frame(ui, aButton.WorldPosition.X + 5, aButton.WorldPosition.Y + 5, true);
            Assert.True(aButton.Pressed);
        }

        /// <summary>
        /// The frames are hover only, with the button up, so the highlight comes from the mouse
        /// entering the button and not from a press; the tooltip falls back to an empty string on
        /// exit.
        /// </summary>
        [Fact]
        public void MouseEnterAndExitHighlightTheButtonAndSetTheTooltip()
        {
            UI ui = NewUI();
            Window window = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            ui.AddWindow(window);
            Button button = AddButton(ui, window);

            Frame(ui, button.WorldPosition.X + 5, button.WorldPosition.Y + 5, false);
            Assert.True(button.Highlighted);
            Assert.Equal("press me", ui.Tooltip);

            Frame(ui, 150, 110, false);
            Assert.False(button.Highlighted);
            Assert.Equal("", ui.Tooltip);
        }

        /// <summary>
        /// AddWindowDeferred only queues the window, so ContainsWindow is false until the next
        /// Update adds it.
        /// </summary>
        [Fact]
        public void CloseButtonFadesTheWindowOutAndRemovesIt()
        {
            UI ui = NewUI();
            Window window = new Window(ui, null, new Rectangle(0, 0, 100, 100));
            window.Name = "Closing";
            ui.AddWindowDeferred(window);
            Assert.False(ui.ContainsWindow("Closing"));
            Frame(ui, 0, 0, false);
            Assert.True(ui.ContainsWindow("Closing"));

            // The close button sits in the top-right corner, inside the border.
            Click(ui, 100 - 4 - 8, 4 + 8);
            // Closing hides the window at once, but it stays in the list while it fades. The loop
            // allows at most 100 frames for its removal.
            Assert.True(window.Hidden);
            for (int i = 0; i < 100 && ui.ContainsWindow("Closing"); i++)
                Frame(ui, 0, 0, false);
            Assert.False(ui.ContainsWindow("Closing"));
        }

        /// <summary>
        /// Typing goes to the focus widget even though the mouse is at (140, 110), which lies
        /// outside the entry and below the 100-high window.
        /// </summary>
        [Fact]
        public void ClickedTextEntryTakesFocusAndTypedKeys()
        {
            UI ui = NewUI();
            Window window = new Window(ui, null, new Rectangle(0, 0, 150, 100));
            ui.AddWindow(window);
            TextEntryWidget entry = new TextEntryWidget(ui, window.Pane, new Rectangle(0, 0, 100, 20), true, true, true);
            window.Pane.AddWidget(entry);

            Click(ui, entry.WorldPosition.X + 5, entry.WorldPosition.Y + 5);
            Assert.Same(entry, ui.FocusWidget);

            // Shift with A gives "A". The next frame keeps Shift and drops A, so A is not typed
            // again. The third frame releases Shift and presses D, giving a lowercase "d".
            Frame(ui, 140, 110, false, Key.LeftShift, Key.A);
            Frame(ui, 140, 110, false, Key.LeftShift);
            Frame(ui, 140, 110, false, Key.D);
            Assert.Equal("Ad", entry.Text);

            // Return finishes the entry and hands the focus back to its parent.
            Frame(ui, 140, 110, false, Key.Return);
            Assert.True(entry.Finished);
            Assert.Same(window.Pane, ui.FocusWidget);
        }

        [Fact]
        public void ScrollBarStepsAndDragsWithinItsTrack()
        {
            UI ui = NewUI();
            Window window = new Window(ui, null, new Rectangle(0, 0, 150, 120));
            ui.AddWindow(window);
            ScrollBarY bar = new ScrollBarY(ui, window.Pane, new Rectangle(0, 0, 16, 80));
            window.Pane.AddWidget(bar);
            // 80 high with 16 square buttons leaves a 48 track; 240 of data shows a third of it.
            bar.DataHeight = 240;
            // Worked numbers, in integer arithmetic: the bottom button click gives 10 * 250 / 48 =
            // 52. The drag clamps the scroller's top at 48 - 16 = 32 in the track, giving 32 * 250
            // / 48 = 166.
            Vector2i at = bar.WorldPosition;

            Click(ui, at.X + 8, at.Y + 80 - 8);
            Assert.Equal(10 * 250 / 48, bar.StartY);

            // Grab the scroller and drag it far past the end: it stops at the bottom of the track.
            Frame(ui, at.X + 8, at.Y + 16 + 12, true);
            Frame(ui, at.X + 8, at.Y + 200, true);
            Frame(ui, at.X + 8, at.Y + 200, false);
            Assert.Equal((48 - 16) * 250 / 48, bar.StartY);

            // Far taller data gets the 6 pixel scroller; dragged to the bottom it shows the end.
            bar.DataHeight = 10000;
            // The scroller was left 32 pixels into the track, so 3 pixels further lands on the
            // 6-pixel scroller; at the bottom StartY is 10000 + 10 - 80 = 9930.
            Frame(ui, at.X + 8, at.Y + 16 + 32 + 3, true);
            Frame(ui, at.X + 8, at.Y + 200, true);
            Frame(ui, at.X + 8, at.Y + 200, false);
            Assert.Equal(10000 + 10 - 80, bar.StartY);
        }

        /// <summary>
        /// Panes start 40 below the window's top, so a point 5 above a pane's top, offset by its
        /// TabX, hits that pane's tab.
        /// </summary>
        [Fact]
        public void ClickingATabSelectsIt()
        {
            UI ui = NewUI();
            TabWindow window = new TabWindow(ui, null, new Rectangle(0, 20, 150, 100));
            ui.AddWindow(window);
            TabPane first = new TabPane(ui, window, new Rectangle(0, 40, 150, 60));
            TabPane second = new TabPane(ui, window, new Rectangle(0, 40, 150, 60));
            window.AddTab(first, true);
            window.AddTab(second);
            // One Update runs before CurrentTab is checked; AddTab with true is what makes the
            // first tab current.
            Frame(ui, 0, 0, false);
            Assert.Same(first, window.CurrentTab);

            // The tabs sit in a row above the panes, 64 wide and overlapping by one.
            Click(ui, second.WorldPosition.X + second.TabX + 10, second.WorldPosition.Y - 5);
            Assert.Same(second, window.CurrentTab);

            // The tab left after the selected one is removed is current, and so is a tab added to
            // an emptied window.
            window.RemoveTab(second);
            Assert.Same(first, window.CurrentTab);
            // The frame after Clear lets the emptied window settle before a tab is added to it
            // again.
            window.Clear();
            Frame(ui, 0, 0, false);
            window.AddTab(second);
            Assert.Same(second, window.CurrentTab);
        }

        [Fact]
        public void TabWindowDrawsItsSelectedPane()
        {
            UI ui = NewUI();
            // A half-transparent window image lets the pane drawn under the window show through.
            ui.SetBaseWindowImage(new GraphicBox(GLWindow.NewSurface(16, 16, Color.FromArgb(128, 255, 255, 255)), 4));
            TabWindow window = new TabWindow(ui, null, new Rectangle(0, 20, 150, 100));
            ui.AddWindow(window);
            window.AddTab(new TabPane(ui, window, new Rectangle(0, 40, 150, 60)) { Title = "A" }, true);
            window.AddTab(new TabPane(ui, window, new Rectangle(0, 40, 150, 60)) { Title = "B" });
            for (int i = 0; i < 60; i++)
                Frame(ui, 0, 0, false);

            GLWindow.Clear();
            ui.Draw();
            // Window alone gives half white; the selected pane under it adds a quarter more.
            GLWindow.AssertColour(Color.FromArgb(128, 128, 128), GLWindow.ReadPixel(75, 40));
            GLWindow.AssertColour(Color.FromArgb(191, 191, 191), GLWindow.ReadPixel(75, 100));
        }

        /// <summary>
        /// The list's own scroll bar decides which line is shown at the top, so the expected index
        /// is derived from StartY and not fixed.
        /// </summary>
        [Fact]
        public void TextListSelectsAndHighlightsTheLineShownUnderTheClick()
        {
            UI ui = NewUI();
            Window window = new Window(ui, null, new Rectangle(0, 0, 150, 120));
            ui.AddWindow(window);
            TextListWidget list = new TextListWidget(ui, window.Pane, new Rectangle(0, 0, 100, 50));
            list.TextColour = new Jalromex.Core.ColorF(1, 0, 0, 1);
            window.Pane.AddWidget(list);
            // Lines of spaces draw no glyphs, so only the highlight colours them.
            for (int i = 0; i < 20; i++)
                list.AddString("      ");
            for (int i = 0; i < 60; i++)
                Frame(ui, 0, 0, false);
            int lineHeight = ui.Font.LineHeight;
            Vector2i at = list.WorldPosition;

            // Scrolled to the end, the top line shown is the one clicked, and it is highlighted.
            list.ScrollBarY.Scroll(1.0f);
            Click(ui, at.X + 2, at.Y + lineHeight / 2);
            Assert.Equal((int)System.Math.Ceiling((float)list.ScrollBarY.StartY / lineHeight), list.SelectedItem);
            GLWindow.Clear();
            ui.Draw();
            GLWindow.AssertColour(Color.FromArgb(255, 153, 153), GLWindow.ReadPixel(at.X + 2, at.Y + lineHeight / 2));

            // At twice the size the second line lies twice as far down.
            list.TextScale = 2;
            list.Clear();
            list.AddStrings(new[] { "      ", "      ", "      " });
            Click(ui, at.X + 2, at.Y + 3 * lineHeight + 1);
            Assert.Equal(1, list.SelectedItem);
        }

        /// <summary>
        /// A one-pixel pane that stands in as the dialog's caller. It keeps the file name of any
        /// FileDialogSelect message, then lets the base class handle the message too.
        /// </summary>
        class Caller : Pane
        {
            public string Chosen = null;
            public Caller(UI ui) : base(ui, null, new Rectangle(0, 0, 1, 1)) { }
            public override bool ReceiveMessage(Widget source, UiEventArgs message)
            {
                if (message is FileDialogSelect)
                    Chosen = ((FileDialogSelect)message).Filename;
                return base.ReceiveMessage(source, message);
            }
        }

        [Fact]
        public void FileDialogListsTheFolderAndSendsTheChosenFile()
        {
            // A random name under the temp folder keeps runs apart; the folder holds one
            // subfolder, one file matching the mask and one that does not.
            string folder = Path.Combine(Path.GetTempPath(), "filedialog-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.xml"), "");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "");

            UI ui = NewUI();
            Caller caller = new Caller(ui);
            FileDialog dialog = new FileDialog(ui, null, caller, new Rectangle(0, 0, 150, 110));
            ui.AddWindow(dialog);
            dialog.FileMask = "*.xml";
            dialog.BasePath = folder;
            Frame(ui, 0, 0, false);

            // Folders come first ("../" and "sub"), then the files that match the mask, one line
            // each 10 high plus 6 apart.
            Vector2i list = dialog.Pane.WorldPosition;
            // The rows are "../", "sub" and then "a.xml", so 2 * 16 + 5 is inside the third row.
            Click(ui, list.X + 5, list.Y + 2 * 16 + 5);
            Frame(ui, 0, 0, false, Key.Return);

            // The path is joined with a forward slash, so the expected string is built that way
            // too.
            Assert.Equal(folder + "/a.xml", caller.Chosen);
            Assert.False(ui.ContainsWindow("FileDialog"));

            // Scrolled to the end of a longer listing, its last entries still show: white text
            // over a black window.
            for (int i = 0; i < 20; i++)
                File.WriteAllText(Path.Combine(folder, "c" + i + ".xml"), "");
            ui.SetBaseWindowImage(new GraphicBox(GLWindow.NewSurface(16, 16, Color.Black), 4));
            dialog = new FileDialog(ui, null, caller, new Rectangle(0, 0, 150, 110));
            ui.AddWindow(dialog);
            dialog.FileMask = "*.xml";
            dialog.BasePath = folder;
            ((ScrollBarY)typeof(FileDialog).GetField("mScrollBarY", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Scroll(1.0f);
            for (int i = 0; i < 60; i++)
                Frame(ui, 0, 0, false);
            GLWindow.Clear();
            ui.Draw();
            list = dialog.Pane.WorldPosition;
            bool shown = false;
            // On the black window image only drawn text can have green above 200, so any such
            // pixel in the listing's top-left area shows that entries are visible.
            for (int x = list.X + 2; x < list.X + 80; x++)
                for (int y = list.Y + 2; y < list.Y + 40; y++)
                    shown |= GLWindow.ReadPixel(x, y).G > 200;
            Assert.True(shown);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FileDialogSelectWithAnEmptyEntryDoesNothing()
        {
            UI ui = NewUI();
            Caller caller = new Caller(ui);
            FileDialog dialog = new FileDialog(ui, null, caller, new Rectangle(0, 0, 150, 110));
            ui.AddWindow(dialog);
            dialog.BasePath = Path.GetTempPath();
            Frame(ui, 0, 0, false);

            // SELECT sits in the pane's bottom-right corner, right of the file name entry.
            Rectangle pane = dialog.Pane.WorldRect;
            // With no name typed, SELECT must neither send a message to the caller nor close the
            // dialog.
            Click(ui, pane.Right - 5, pane.Bottom - 5);
            Assert.Null(caller.Chosen);
            Assert.True(ui.ContainsWindow("FileDialog"));
        }
    }
}
