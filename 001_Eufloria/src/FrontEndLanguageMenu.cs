/*
 * A front-end window that lists one button per available language inside a scrolling pane. Each
 * button sends a FrontEndLanguageMessage carrying its index to the menu. The menu stores that
 * index in the settings, saves them, switches the language and shows a restart notice dialog. The
 * Done button hides the menu and the dialog and reopens the options window. Reset rebuilds the
 * button list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

using Jalromex.Core;
using Jalromex.UI;

namespace Eufloria
{
    /// <summary>
    /// Carries the index of the chosen language from a pane button to the menu.
    /// </summary>
    internal class FrontEndLanguageMessage : UiEventArgs
    {
        public int LanguageIndex;

        public FrontEndLanguageMessage(int index)
        {
            LanguageIndex = index;
        }
    }

    internal class FrontEndLanguagePane : ScrollPane
    {
        private List<Button> mButtons = new List<Button>();
        /// <summary>
        /// Each language button is 32 pixels high, so button i sits at y = 32 × i.
        /// </summary>
        private int buttonHeight = 32;

        public FrontEndLanguagePane(FrontEndLanguageMenu parent)
            : base(Game.UI, parent, new Rectangle(4, 24, parent.Width - 8, parent.Height))
        {
            // PaneHeight starts at zero and grows by one button height per language.
            PaneHeight = 0;
            AnchorH = AnchorH.Fill;
            AnchorV = AnchorV.Fill;
            // The top and bottom offsets leave room for the title above and the Done button below.
            AnchorOffsetBottom = 63;
            AnchorOffsetTop = 48;
            AnchorOffsetLeft = 4;
            AnchorOffsetRight = 4;
            AddLanguageButtons();
        }

        private void AddLanguageButtons()
        {
            int numLanguages = Game.GetNumLanguages();
            for (int i = 0; i < numLanguages; ++i)
            {
                AddLanguageButton(Game.GetLanguageName(i), i);
            }
            // The scrolling area is kept at least one pixel taller than the visible pane. For
            // example, three languages give 96, which is raised to Height + 1 when the pane is
            // taller than that.
            if (PaneHeight < Height + 1)
            {
                PaneHeight = Height + 1;
            }
        }

        private void AddLanguageButton(string languageName, int index)
        {
            // Buttons stack by their count so far. Their width is reduced by
            // Manager.GeneralElementSize, leaving room beside them.
            Button button = new Button(Game.UI, this, new Rectangle(0, buttonHeight * mButtons.Count, Width - Manager.GeneralElementSize, buttonHeight));
            button.AnchorH = AnchorH.Left;
            button.AnchorV = AnchorV.Free;
            button.Text = languageName;
            button.TextSize = 2.0f;
            // The message goes to the pane's parent, the menu, which handles it in ReceiveMessage.
            button.OnReleasedMessage = (new FrontEndLanguageMessage(index)).WithDestinationWidget(Parent);
            mButtons.Add(button);
            AddWidget(button);
            PaneHeight += buttonHeight;
        }

        /// <summary>
        /// Old buttons are removed and PaneHeight is zeroed before rebuilding. Otherwise the new
        /// buttons would stack below the old ones and the height would keep growing.
        /// </summary>
        public void Reset()
        {
            foreach (Button button in mButtons)
            {
                RemoveWidget(button);
            }
            mButtons.Clear();
            PaneHeight = 0;
            AddLanguageButtons();
        }

        public override void Update()
        {
            // The scroll bars are recalibrated every frame so they track PaneHeight and the pane's
            // anchored size.
            ScrollBarX.Recalibrate();
            ScrollBarY.Recalibrate();
            base.Update();
        }
    }

    internal class FrontEndLanguageMenu : Window
    {
        private FrontEndLanguagePane mCPane;
        private Dialog mDialog;

        public FrontEndLanguageMenu()
            : base(Game.UI, null, new Rectangle(0, 0, 400, 400))
        {
            Title = Game.GetString("SetLanguage");
            CentreTitle = true;
            TitleTextSize = 2.0f;
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            Hide();

            mCPane = new FrontEndLanguagePane(this);
            AddWidget(mCPane);

            Button done = new Button(Game.UI, this, new Rectangle(0, 0, 150, 50));
            AddWidget(done);
            done.AnchorH = AnchorH.Centre;
            done.AnchorV = AnchorV.Bottom;
            done.AnchorOffsetBottom = 8;
            done.Text = Game.GetString("Done");
            done.TextSize = 2.0f;
            // Done addresses a hide event to the menu itself, which handles it in ReceiveMessage.
            done.OnReleasedMessage = (new HideEventArgs()).WithDestinationWidget(this);

            mDialog = new Dialog(Game.GetString("SetLanguageRestart"));
            // With CloseOnOK off, the dialog stays open until the menu's Update sees a result.
            mDialog.CloseOnOK = false;
            mDialog.Hide();
            Manager.AddWindow(mDialog);
        }

        public void Reset()
        {
            mCPane.Reset();
        }

        public override void Update()
        {
            // Once the dialog reports a result, it is reset to NotFinished and hidden, so the next
            // language change can show it again.
            if (mDialog.Result != Dialog.DialogResult.NotFinished)
            {
                mDialog.Result = Dialog.DialogResult.NotFinished;
                mDialog.Hide();
            }
            ReceiveMessage(this, new OnResizeEventArgs());
            base.Update();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // Hiding is handled here and the message is consumed. A language message is handled
            // and then still passed on to the base class.
            if (message is HideEventArgs)
            {
                mDialog.Hide();
                Hide();
                Game.Instance.OptionsWindow.Show();
                return true;
            }
            if (message is FrontEndLanguageMessage)
            {
                FrontEndLanguageMessage languageMessage = (FrontEndLanguageMessage)message;
                // The index is stored and saved to the settings file before the game switches
                // language.
                Globals.P.Language = languageMessage.LanguageIndex;
                Game.Instance.SaveSettings();
                Game.SetLanguage(languageMessage.LanguageIndex);
                mDialog.Show();
                Manager.MoveWindowToTop(mDialog);
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
