/*
 * Shows a fixed, centred window that holds the custom level pane and a button that sends a
 * front-end event back to the main menu state. The pane's buttons send FrontEndCustomLevelMessage
 * to this window. A "back" entry trims the pane's shared static path to its parent folder, a
 * directory name moves into that folder, and any other name becomes the chosen level. Once a level
 * is chosen, each Update asks the game to fade to it as a custom level until Reset clears the
 * choice.
 */
using System;
using System.Text;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Core;
using System.IO;

namespace Eufloria
{
    /// <summary>
    /// A window containing only a list of all custom levels.
    /// 
    /// When selected from the main menu, the level chosen is played next.
    /// </summary>
    class FrontEndCustomLevelMenu : Window
    {
        public FrontEndCustomLevelMenu(FrontEnd parent)
            : base(Game.UI, parent, new Rectangle(0, 0, 400, 400))
        {
            Title = Game.GetString("PlayCustomMap");
            CentreTitle = true;
            TitleTextSize = 2;
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;

            AnchorH = AnchorH.Centre;
            AnchorV = AnchorV.Centre;

            // The window is built hidden and must be shown from outside before it appears.
            Hide();

            mCPane = new FrontEndCustomLevelPane(this);
            AddWidget(mCPane);

            Button b = new Button(Game.UI, this, new Rectangle(0, 0, 150, 50));

            AddWidget(b);

            b.AnchorH = AnchorH.Centre;
            b.AnchorV = AnchorV.Bottom;
            b.AnchorOffsetBottom = 8;

            b.Text = Game.GetString("MainMenu");
            b.TextSize = 2;
            // This message goes to the parent FrontEnd, not to this window, so ReceiveMessage here
            // never sees it.
            b.OnReleasedMessage = (new FrontEndEvent(FrontEnd.State.MainMenu)).WithDestinationWidget(this.Parent);
        }

        FrontEndCustomLevelPane mCPane;


        public void Reset()
        {
            mCPane.Reset();
            // Clearing mLevel stops the fade request in Update and lets ReceiveMessage accept
            // clicks again.
            mLevel = null;
        }

        /// <summary>
        /// Null while the player is browsing. Otherwise it holds the path the pane built for the
        /// chosen level, which is CurrentPath + "/" + title with no extension.
        /// </summary>
        string mLevel;

        public override void Update()
        {
            if (mLevel != null)
            {
                Game.Instance.FadeToLevel(Game.LevelType.Custom, -1, mLevel, false);
            }

            base.Update();
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // The null check makes every click after the first choice do nothing, so the sound
            // plays once and the choice can't change mid-fade.
            if (message is FrontEndCustomLevelMessage && mLevel == null)
            {
                FrontEndCustomLevelMessage m = (FrontEndCustomLevelMessage)message;
                string lvl = m.Filename;
                if (lvl == Game.GetString("back"))
                {
                    char[] seps = new char[] { '/', '\\' };
                    // This cuts at the last separator, so "Resources/Maps/Sub" becomes
                    // "Resources/Maps". The pane only adds a back entry when CurrentPath differs
                    // from DefaultPath.
                    FrontEndCustomLevelPane.CurrentPath = FrontEndCustomLevelPane.CurrentPath.Substring(0, FrontEndCustomLevelPane.CurrentPath.LastIndexOfAny(seps));
                    mCPane.Refresh();
                }
                else if (Directory.Exists(lvl))
                {
                    FrontEndCustomLevelPane.CurrentPath = lvl;
                    mCPane.Refresh();
                }
                else
                {
                    mLevel = m.Filename;
                    Game.Instance.MiscSounds.PlaySound("playstory", (int)Globals.P.SoundEffectVolume);
                }
            }
            // Every message, handled or not, still goes on to the base window.
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
