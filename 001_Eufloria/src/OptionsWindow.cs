/*
 * Builds and runs a fixed 600 by 600 options window whose sliders and sticky check boxes mirror
 * the shared settings held in Globals.P. The constructor stacks the tool-tip and volume sliders
 * from the top, puts two columns of check boxes below them, and primes every control from the
 * stored settings. Update relabels the sliders every frame and copies their positions back into
 * Globals.P, while each check box sends a pressed or released message that ReceiveMessage turns
 * into a 1 or 0 setting. The Done button hides the window and saves the settings to a
 * user.settings file.
 */
using System;

using System.Text;
using Jalromex.UI;

namespace Eufloria
{
    public class OptionsWindow : Window
    {
        #region Things for messages

        /// <summary>
        /// Identifies which control raised an OptionsWindowArgs message; ReceiveMessage switches on
        /// the carried Result to pick the setting to change.
        /// </summary>
        public enum OptionsWindowButton
        {
            Done,
            MusicOnOff,
            AutoHide,
            FullScreen,
            Symbols,
            AccessibleColours,
            UpdateCheck,
            CameraLock,
            SetLanguage,      
        }
        #endregion
        #region Methods

        /// <summary>
        /// Takes a delay in milliseconds and scrolls by its fraction of the 2000-wide data range,
        /// so 500 ms scrolls to 0.25; Update later reads AbsoluteX back as milliseconds.
        /// </summary>
        public void SetToolTipTime ( int ms )
        {
            mToolTipTimeScroller.Scroll ( ( float ) ms / 2000 );
        }

        public void SetToolTipTime2 ( int ms )
        {
            mToolTipTimeScroller2.Scroll ( ( float ) ms / 2000 );
        }

        /// <summary>
        /// Takes the volume as a fraction, so 0.75 scrolls three quarters along the 2000-wide
        /// range; Update divides AbsoluteX by 2000 to store it and by 20 to show a percentage.
        /// </summary>
        public void SetMusicVolume ( float volume )
        {
            mMusicVolumeScroller.Scroll ( volume );
        }

        public void SetSoundEffectVolume ( float volume )
        {
            mSoundEffectVolumeScroller.Scroll ( volume );
        }

        public void SetAsteroidVolume(float volume)
        {
            mAsteroidVolumeScroller.Scroll(volume);
        }
        #endregion
        #region Controls
        ScrollBarX mToolTipTimeScroller, mToolTipTimeScroller2;
        TextWidget mToolTipTimeResult, mToolTipTimeResult2;
        ScrollBarX mMusicVolumeScroller, mSoundEffectVolumeScroller,  mAsteroidVolumeScroller;
        TextWidget mMusicVolumeResult, mSoundEffectVolumeResult, mAsteroidVolumeResult;
        /// <summary>
        /// Labels beside each check box; only mMusicText is rewritten after construction, the
        /// others keep the legend passed to AddButton.
        /// </summary>
        Label mAccessibleColoursText, mSymbolsText, mMusicText, mAutoHideText, mFullScreenText, mUpdateCheckText, mCameraLockText;
        /// <summary>
        /// Makes Update re-apply the stored settings to the sliders once, before its first
        /// write-back of slider positions into Globals.P.
        /// </summary>
        bool mFirstFrame = true;
        #endregion
        #region Initialisation

        /// <summary>
        /// The window starts hidden, cannot be moved, resized or closed from its title bar, and is
        /// only dismissed through the Done or SetLanguage buttons.
        /// </summary>
        public OptionsWindow ( UI manager )
            : base ( manager, null, new System.Drawing.Rectangle ( 0, 0, 600, 600 ) )
        {
            HasCloseButton = false;
            HasHideButton = false;
            Title = Game.GetString ( "Options" );
            CentreTitle = true;
            TitleTextSize = 2;
            Resizeable = false;
            Hidden = true;
            Moveable = false;
            AlwaysOnTop = true;

            // Button dimensions
            int buttonH = 60;

            // Done Button
            Button done = new Button ( manager, Pane, new System.Drawing.Rectangle ( 0, 0, 96, buttonH ) );
            done.AnchorH = AnchorH.Right;
            done.AnchorV = AnchorV.Bottom;
            done.Text = Game.GetString ( "Done" );
            done.TextSize = 2;
            // Both bottom buttons send their message straight to this window, where ReceiveMessage
            // hides it.
            done.OnReleasedMessage = new OptionsWindowArgs ( OptionsWindowButton.Done ).WithDestinationWidget ( this );
            Pane.AddWidget ( done );

            // Set language button
            done = new Button ( manager, Pane, new System.Drawing.Rectangle ( 0, 0, 192, buttonH ) );
            done.AnchorH = AnchorH.Centre;
            done.AnchorV = AnchorV.Bottom;
            done.Text = Game.GetString ( "SetLanguage" );
            done.TextSize = 2;
            done.OnReleasedMessage = new OptionsWindowArgs ( OptionsWindowButton.SetLanguage ).WithDestinationWidget ( this );
            Pane.AddWidget ( done );

            // Tool tip sliders
            int y = 10;

            // Each Add method takes the next free y and returns the y below what it added, so the
            // call order sets the vertical order.
            y = AddToolTips ( y );

            y = AddMusicAndSoundEffectSliders ( y );

            // Remembers the row below the sliders so the right-hand column of check boxes can
            // start at the same height as the left one.
            int maxY = y;

            // Options checkboxes
            AddButton ( ref done, ref y, out this.mMusicText, OptionsWindowButton.MusicOnOff, "placeholder line of text", true );
            // The same local is reused for every check box: AddButton replaces it with the new
            // box, which is pressed here when the saved setting is non-zero so it shows its
            // current state.
            if ( Globals.P.MusicOn.Int != 0 ) done.Press ();
            AddButton ( ref done, ref y, out this.mAutoHideText, OptionsWindowButton.AutoHide, Game.GetString ( "AutoHide" ), true );
            if ( Globals.P.AutoHide != 0 ) done.Press ();
            AddButton ( ref done, ref y, out this.mFullScreenText, OptionsWindowButton.FullScreen, Game.GetString ( "Fullscreen" ), true );
            if ( Globals.P.FullScreen != 0 ) done.Press ();
            AddButton ( ref done, ref y, out this.mSymbolsText, OptionsWindowButton.Symbols, Game.GetString ( "ShowSymbols" ), true );
            if ( Globals.P.DrawSymbols != 0 ) done.Press ();
            AddButton ( ref done, ref y, out this.mAccessibleColoursText, OptionsWindowButton.AccessibleColours, Game.GetString ( "AccessibleColours" ), true );
            if ( Globals.P.AccessibleColours != 0 ) done.Press ();

            // Rewinds to the top of the check box area; the next calls pass left as false, placing
            // these boxes in the right half.
            y = maxY;

            AddButton ( ref done, ref y, out this.mUpdateCheckText, OptionsWindowButton.UpdateCheck, Game.GetString ( "UpdateCheck" ), false );
            if ( Globals.P.UpdateCheck != 0 ) done.Press ();
            AddButton ( ref done, ref y, out this.mCameraLockText, OptionsWindowButton.CameraLock, Game.GetString ( "CameraLock" ), false );
            if ( Globals.P.CameraLock != 0 ) done.Press ();

            // Sends a resize message through the override, which passes it to the base class
            // because it is not an OptionsWindowArgs, so the anchored widgets are sized before the
            // window is shown.
            ReceiveMessage ( this, new OnResizeEventArgs ().WithDestinationWidget ( this ) );
        }

        int AddToolTips ( int y )
        {
            // Width 0 is a placeholder. Fill anchoring with 4 px offsets sizes the bar to the
            // pane once the resize message at the end of the constructor is handled.
            mToolTipTimeScroller = new ScrollBarX ( Manager, Pane, new System.Drawing.Rectangle ( 0, y, 0, 16 ) );
            mToolTipTimeScroller.Height = 16;
            // The 2000-wide data range makes one unit one millisecond, up to a two-second delay.
            mToolTipTimeScroller.DataWidth = 2000 - 0;
            mToolTipTimeScroller.AnchorH = AnchorH.Fill;
            mToolTipTimeScroller.AnchorOffsetLeft = 4;
            mToolTipTimeScroller.AnchorOffsetRight = 4;
            // The setting is stored in seconds, so it is scaled to milliseconds here; 0.7 s
            // becomes 700 and scrolls to 0.35.
            SetToolTipTime ( ( int ) ( Globals.P.ToolTipWait * 1000.0f ) );
            Pane.AddWidget ( mToolTipTimeScroller );
            y += mToolTipTimeScroller.Height + 4;
            // Result text sits under its slider, inset 8 px on each side; the 50 px height leaves
            // room for the two lines Update writes.
            mToolTipTimeResult = new TextWidget ( Manager, Pane, new System.Drawing.Rectangle ( 8, y, Width - 16, 50 ) );
            mToolTipTimeResult.TextColour = new Jalromex.Core.ColorF ( 1, 1, 1, 1 );
            mToolTipTimeResult.TextScale = 2;
            mToolTipTimeResult.Mask = false;
            Pane.AddWidget ( mToolTipTimeResult );
            y += mToolTipTimeResult.Height + 4;
            mToolTipTimeScroller2 = new ScrollBarX ( Manager, Pane, new System.Drawing.Rectangle ( 0, y, 0, 16 ) );
            mToolTipTimeScroller2.Height = 16;
            mToolTipTimeScroller2.DataWidth = 2000 - 0;
            mToolTipTimeScroller2.AnchorH = AnchorH.Fill;
            mToolTipTimeScroller2.AnchorOffsetLeft = 4;
            mToolTipTimeScroller2.AnchorOffsetRight = 4;
            SetToolTipTime2 ( ( int ) ( Globals.P.ToolTipWaitUI * 1000.0f ) );
            Pane.AddWidget ( mToolTipTimeScroller2 );
            y += mToolTipTimeScroller2.Height + 4;
            mToolTipTimeResult2 = new TextWidget ( Manager, Pane, new System.Drawing.Rectangle ( 8, y, Width - 16, 50 ) );
            mToolTipTimeResult2.TextColour = new Jalromex.Core.ColorF ( 1, 1, 1, 1 );
            mToolTipTimeResult2.TextScale = 2;
            mToolTipTimeResult2.Mask = false;
            Pane.AddWidget ( mToolTipTimeResult2 );
            y += mToolTipTimeResult2.Height + 4;
            return y;
        }

        /// <summary>
        /// Lays out three volume sliders, each followed by a 30 px text line, in the same pattern
        /// as the tool-tip sliders.
        /// </summary>
        int AddMusicAndSoundEffectSliders ( int y )
        {
            mMusicVolumeScroller = new ScrollBarX ( Manager, Pane, new System.Drawing.Rectangle ( 0, y, 0, 16 ) );
            mMusicVolumeScroller.Height = 16;
            mMusicVolumeScroller.DataWidth = 2000 - 0;
            mMusicVolumeScroller.AnchorH = AnchorH.Fill;
            mMusicVolumeScroller.AnchorOffsetLeft = 4;
            mMusicVolumeScroller.AnchorOffsetRight = 4;
            // The stored volume is already a 0 to 1 fraction, so it is passed to Scroll unscaled.
            SetMusicVolume ( Globals.P.MusicVolume );
            Pane.AddWidget ( mMusicVolumeScroller );
            y += mMusicVolumeScroller.Height + 4;
            mMusicVolumeResult = new TextWidget ( Manager, Pane, new System.Drawing.Rectangle ( 8, y, Width - 16, 30 ) );
            mMusicVolumeResult.TextColour = new Jalromex.Core.ColorF ( 1, 1, 1, 1 );
            mMusicVolumeResult.TextScale = 2;
            mMusicVolumeResult.Mask = false;
            Pane.AddWidget ( mMusicVolumeResult );
            y += mMusicVolumeResult.Height + 4;
            mSoundEffectVolumeScroller = new ScrollBarX ( Manager, Pane, new System.Drawing.Rectangle ( 0, y, 0, 16 ) );
            mSoundEffectVolumeScroller.Height = 16;
            mSoundEffectVolumeScroller.DataWidth = 2000 - 0;
            mSoundEffectVolumeScroller.AnchorH = AnchorH.Fill;
            mSoundEffectVolumeScroller.AnchorOffsetLeft = 4;
            mSoundEffectVolumeScroller.AnchorOffsetRight = 4;
            SetSoundEffectVolume ( Globals.P.SoundEffectVolume );
            Pane.AddWidget ( mSoundEffectVolumeScroller );
            y += mSoundEffectVolumeScroller.Height + 4;
            mSoundEffectVolumeResult = new TextWidget ( Manager, Pane, new System.Drawing.Rectangle ( 8, y, Width - 16, 30 ) );
            mSoundEffectVolumeResult.TextColour = new Jalromex.Core.ColorF ( 1, 1, 1, 1 );
            mSoundEffectVolumeResult.TextScale = 2;
            mSoundEffectVolumeResult.Mask = false;
            Pane.AddWidget ( mSoundEffectVolumeResult );
            y += mSoundEffectVolumeResult.Height + 4;


            mAsteroidVolumeScroller = new ScrollBarX(Manager, Pane, new System.Drawing.Rectangle(0, y, 0, 16));
            mAsteroidVolumeScroller.Height = 16;
            mAsteroidVolumeScroller.DataWidth = 2000 - 0;
            mAsteroidVolumeScroller.AnchorH = AnchorH.Fill;
            mAsteroidVolumeScroller.AnchorOffsetLeft = 4;
            mAsteroidVolumeScroller.AnchorOffsetRight = 4;
            SetAsteroidVolume(Globals.P.AsteroidVolume);
            Pane.AddWidget(mAsteroidVolumeScroller);
            y += mAsteroidVolumeScroller.Height + 4;
            mAsteroidVolumeResult = new TextWidget(Manager, Pane, new System.Drawing.Rectangle(8, y, Width - 16, 30));
            mAsteroidVolumeResult.TextColour = new Jalromex.Core.ColorF(1, 1, 1, 1);
            mAsteroidVolumeResult.TextScale = 2;
            mAsteroidVolumeResult.Mask = false;
            Pane.AddWidget(mAsteroidVolumeResult);
            y += mAsteroidVolumeResult.Height + 4;

            return y;
        }
        /// <summary>
        /// Adds one sticky 32 px check box plus its label at the current y, hands the new box back
        /// through b and the label through textWidget, and moves y down by the label height.
        /// </summary>
        void AddButton ( ref Button b, ref int y, out Label textWidget, OptionsWindowButton messageID, string legend, bool left )
        {
            int x = 0;
            if ( !left )
            {
                // The right column starts at half the window width, 300 px for this 600 px window.
                x = Width / 2;
            }
            // Label width fills the rest of the half column: 600 / 2 - 36 = 264 px, starting 34 px
            // right of the box.
            int halfBlockWidth = Width / 2 - 36;
            b = new Button ( Manager, Pane, new System.Drawing.Rectangle ( x, y, 32, 32 ) );
            b.Sticky = true;
            // Released and pressed send the same button id with false and true, which
            // ReceiveMessage stores as 0 and 1.
            b.OnReleasedMessage = new OptionsWindowArgs ( messageID, false ).WithDestinationWidget ( this );
            b.OnPressedMessage = new OptionsWindowArgs ( messageID, true ).WithDestinationWidget ( this );
            Pane.AddWidget ( b );
            // Set 2 px higher and 4 px taller than the 32 px box so the text sits level with it.
            textWidget = new Label ( Manager, Pane, new System.Drawing.Rectangle ( x + 34, y - 2, halfBlockWidth, 36 ) );
            textWidget.TextColour = new Jalromex.Core.ColorF ( 1, 1, 1, 1 );
            textWidget.TextSize = 2;
            Pane.AddWidget ( textWidget );
            textWidget.Text = legend;
            textWidget.AlignH = Jalromex.Drawing.BitmapFont.HorizontalJustification.Left;
            // Rows advance by the label height rather than the box height, keeping the 36 px rows
            // evenly spaced.
            y += textWidget.Height;
        }
        #endregion



        #region Main Methods
        /// <summary>
        /// Runs every frame: relabels the sliders from their current positions and writes those
        /// positions back into Globals.P, so dragging a slider changes the setting at once and Done
        /// only persists it.
        /// </summary>
        public override void Update ()
        {
            base.Update ();
            // Restores slider positions from the stored settings a single time, ahead of the
            // write-back below, so the first write-back copies the stored values rather than the
            // positions left over from construction.
            if ( mFirstFrame )
            {
                SetToolTipTime ( ( int ) ( Globals.P.ToolTipWait * 1000 ) );
                SetToolTipTime2 ( ( int ) ( Globals.P.ToolTipWaitUI * 1000 ) );
                SetMusicVolume ( Globals.P.MusicVolume );
                SetSoundEffectVolume ( Globals.P.SoundEffectVolume );
                SetAsteroidVolume(Globals.P.AsteroidVolume);
                mFirstFrame = false;
            }
            // Each text widget is cleared before its lines are added, otherwise the strings would
            // pile up frame after frame.
            mToolTipTimeResult.Clear();
            mToolTipTimeResult.AddString(Game.GetString("UITooltipDelay") + ": " + mToolTipTimeScroller.AbsoluteX.ToString() + "ms");
            mToolTipTimeResult.AddString(Game.GetString("Set0Disable"));
            mToolTipTimeResult2.Clear();
            mToolTipTimeResult2.AddString(Game.GetString("AstTooltipDelay") + ": " + mToolTipTimeScroller2.AbsoluteX.ToString() + "ms");
            mToolTipTimeResult2.AddString(Game.GetString("Set0Disable"));
            mMusicVolumeResult.Clear();
            // Divides by 20 to show a percentage of the 2000-wide range, so an AbsoluteX of 1500
            // shows as 75%.
            mMusicVolumeResult.AddString ( Game.GetString ( "MusicVol" ) + ": " + ( mMusicVolumeScroller.AbsoluteX / 20 ).ToString () + "%" );
            mSoundEffectVolumeResult.Clear();
            mSoundEffectVolumeResult.AddString ( Game.GetString ( "SEVol" ) + ": " + ( mSoundEffectVolumeScroller.AbsoluteX / 20 ).ToString () + "%" );
            mAsteroidVolumeResult.Clear();
            mAsteroidVolumeResult.AddString(Game.GetString("AstVol") + ": " + (mAsteroidVolumeScroller.AbsoluteX / 20).ToString() + "%");
            // Replaces the placeholder text given to AddButton with the localised format string
            // filled with On or Off, following the current MusicOn value.
            mMusicText.Text = string.Format(Game.GetString("MusicOnOff"), Globals.P.MusicOn.Int != 0 ? Game.GetString("On") : Game.GetString("Off"));

            // Milliseconds back to seconds: an AbsoluteX of 700 stores 0.7.
            Globals.P.ToolTipWait = ( float ) mToolTipTimeScroller.AbsoluteX / 1000.0f;
            // Volumes are stored as fractions, so 1500 becomes 0.75.
            Globals.P.MusicVolume = ( float ) mMusicVolumeScroller.AbsoluteX / 2000.0f;
            Globals.P.ToolTipWaitUI = ( float ) mToolTipTimeScroller2.AbsoluteX / 1000.0f;
            Globals.P.SoundEffectVolume = ( float ) mSoundEffectVolumeScroller.AbsoluteX / 2000.0f;
            Globals.P.AsteroidVolume = ( float ) mAsteroidVolumeScroller.AbsoluteX / 2000.0f;

        }

        /// <summary>
        /// Turns check box and button messages into setting changes; cases that return true stop
        /// there, while cases that break, and every other message, go on to the base class.
        /// </summary>
        public override bool ReceiveMessage ( Jalromex.UI.Widget SourceWidget, Jalromex.UI.UiEventArgs message )
        {
            if ( message is OptionsWindowArgs )
            {
                OptionsWindowArgs m = ( OptionsWindowArgs ) message;
                // Option is true when a sticky box was pressed and false when it was released.
                switch ( m.Result )
                {
                    case OptionsWindowButton.UpdateCheck:
                        Globals.P.UpdateCheck = m.Option ? 1 : 0;
                        break;
                    case OptionsWindowButton.MusicOnOff:
                        Globals.P.MusicOn.Set(m.Option ? 1 : 0);
                        return true;
                    case OptionsWindowButton.Done:
                        Hide ();
                        // Saves the settings directory to user.settings under the game's documents
                        // root; the window is already hidden whether or not the save succeeds.
                        string pFileName = Game.RootDocsDirectory + "user.settings";
                        try
                        {
                            Game.Vada.Save ( Globals.P.Dir, pFileName );
                        }
                        catch ( Exception pExcption )
                        {
                            // A failed save is reported in a dialog built from the localised
                            // format string and the exception message instead of being thrown on.
                            string pErrorMeesage = string.Format ( Game.GetString ( "OptionsSaveError" ), (pExcption.Message ) );
                            Game.UI.AddWindow ( new Dialog ( pErrorMeesage ) );
                        }
                        return true;
                    case OptionsWindowButton.AutoHide:
                        Globals.P.AutoHide = m.Option ? 1 : 0;
                        return true;
                    case OptionsWindowButton.FullScreen:
                        Globals.P.FullScreen = m.Option ? 1 : 0;
                        return true;
                    case OptionsWindowButton.AccessibleColours:
                        Globals.P.AccessibleColours = m.Option ? 1 : 0;
                        break;
                    case OptionsWindowButton.Symbols:
                        Globals.P.DrawSymbols = m.Option ? 1 : 0;
                        break;
                    case OptionsWindowButton.CameraLock:
                        Globals.P.CameraLock = m.Option ? 1 : 0;
                        // Also applies the choice to the live camera when a colony game exists: a
                        // setting of 1 selects HoldPoint zoom, anything else Magnetic.
                        if (Game.Instance.ColonyGame != null)
                        {
                            if (Globals.P.CameraLock == 1)
                            {
                                Game.Instance.ColonyGame.Camera.ZoomMode = Camera.CameraZoomMode.HoldPoint;
                            }
                            else
                            {
                                Game.Instance.ColonyGame.Camera.ZoomMode = Camera.CameraZoomMode.Magnetic;
                            }
                        }
                        break;
                    // Hides this window, shows the language menu and brings it to the front so it
                    // is not left under other windows.
                    case OptionsWindowButton.SetLanguage:
                        Hide();
                        Game.Instance.LanguageMenu.Show ();
                        Game.UI.MoveWindowToTop ( Game.Instance.LanguageMenu );
                        break;
                }
            }
            // Reached by the resize message sent from the constructor, by non-option messages and
            // by the option cases that break instead of returning.
            return base.ReceiveMessage ( SourceWidget, message );
        }
        #endregion
    }
}
