/*
 * Runs the title screen. Each frame, Tick reads the choice made on the title menu, opens the
 * options window or a confirmation dialog, and returns that choice once before clearing it. Render
 * draws the backdrop, title, credits, status text and vignette in screen pixels. Confirming the
 * version check starts an asynchronous download on the shared WebClient. Its completion handler
 * parses the version digits and opens a result dialog, which a later Tick removes once it is
 * answered. Init activates the menu and adds the colour picker window to the UI, and Shutdown
 * reverses both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.UI;

namespace Eufloria {
    class MainMenu {
        /// <summary>
        /// One client serves every version check. Its completion event is wired once in the
        /// constructor, and IsBusy stops a second download from starting while one is still
        /// running.
        /// </summary>
        WebClient wc = new WebClient();
        private String mConnectionText = "";
        private enum VersionConnectionResult { NotYetAttempted, Error, NewVersion, CurrentVersion };
        /// <summary>
        /// Set only by DownloadComplete, and it chooses which result dialog is shown.
        /// </summary>
        private VersionConnectionResult mVCResult;
        /// <summary>
        /// Message of the last download error, shown in the error dialog.
        /// </summary>
        private string mConnectionException;
        TitleMenuNew mNewMenu = new TitleMenuNew();
        internal TitleMenuNew TitleMenu { get { return mNewMenu; } }
        
        /// <summary>
        /// Confirmation dialog shown before going online; it is non-null only while the game waits
        /// for an answer.
        /// </summary>
        private Dialog mReallyCheck;
        /// <summary>
        /// Dialog that reports the outcome of the check; while it exists, a new download result
        /// adds no second dialog.
        /// </summary>
        private Dialog mVersionResult;
        ColourPickerWindow mColourPickerWindow;

        public MainMenu() { wc.DownloadDataCompleted += DownloadComplete; }

        public void Init() { mNewMenu.Activate(); mColourPickerWindow = new ColourPickerWindow( Game.UI ); Game.UI.AddWindow( mColourPickerWindow ); }
        public void Shutdown() { mNewMenu.Deactivate(); Game.UI.RemoveWindow( mColourPickerWindow ); mColourPickerWindow = null; }

        /// <summary>
        /// Returns the title menu's choice for this frame, or VersionCheck on the frame the
        /// confirmation is accepted. In that case the method returns before the menu's own result
        /// is read or cleared, so that result is handled on the next call.
        /// </summary>
        public TitleMenuResult Tick() {
            TitleMenuResult returnResult = TitleMenuResult.Nothing;

            if ( mReallyCheck != null ) {
                if ( mReallyCheck.Result == Dialog.DialogResult.OK ) {
                    // WebClient does not allow overlapping operations, so the download is started
                    // only when the client is idle.
                    if ( !wc.IsBusy ) { wc.DownloadDataAsync( new Uri( "http://www.game-updates.example/files/gameversion.txt" ) ); }
                    Game.UI.RemoveWindow( mReallyCheck ); mReallyCheck = null;
                    return TitleMenuResult.VersionCheck;
                } else if ( mReallyCheck.Result == (Dialog.DialogResult.Cancel) ) { Game.UI.RemoveWindow( mReallyCheck ); mReallyCheck = null; }
            }

            // Any answer other than NotFinished closes the result dialog.
            if ( ( mVersionResult != null ) && ( mVersionResult.Result != Dialog.DialogResult.NotFinished ) ) {
                Game.UI.RemoveWindow( mVersionResult ); mVersionResult = null;
            }

            // The choice is acted on here and cleared below, so each menu selection takes effect
            // once.
            switch ( mNewMenu.Result ) {
                case TitleMenuResult.Options:
                    // Centring happens only while the window is hidden, so a window the player has
                    // moved keeps its place. Example: screen width 1280 and window width 400 give
                    // X = 640 - 200 = 440.
                    if ( Game.Instance.OptionsWindow.Hidden ) {
                        Game.Instance.OptionsWindow.X = Game.Instance.ScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
                        Game.Instance.OptionsWindow.Y = Game.Instance.ScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
                        Game.Instance.OptionsWindow.Update();
                    }
                    Game.Instance.OptionsWindow.Show();
                    break;
                // Any earlier confirmation is removed first, so choosing this option again never
                // stacks two dialogs.
                case TitleMenuResult.VersionCheck: if ( mReallyCheck != null ) Game.UI.RemoveWindow( mReallyCheck ); mReallyCheck = new Dialog( "CONNECT TO THE INTERNET AND CHECK FOR A NEW VERSION?", true, true ); Game.UI.AddWindow( mReallyCheck ); break;
                case TitleMenuResult.Nothing: break;
            }

            returnResult = mNewMenu.Result; mNewMenu.Result = TitleMenuResult.Nothing;
            return returnResult;
        }

        public void Render() {
            Jalromex.Core.ColorF color = Game.Instance.BackdropColour;
            Gl.glClearColor( color.R, color.G, color.B, 1f );

            Gl.glClear( Gl.GL_COLOR_BUFFER_BIT );
            Gl.glBlendFunc( Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA );
            Gl.glViewport( 0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight );
            Gl.glMatrixMode( Gl.GL_MODELVIEW ); Gl.glLoadIdentity();
            // The projection maps one unit to one pixel with y growing downward, because the top
            // edge is 0 and the bottom is ScreenHeight.
            Gl.glMatrixMode( Gl.GL_PROJECTION ); Gl.glLoadIdentity(); Gl.glOrtho( 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100, -100 );

            const float textSize = 2;
            // Twelve pixels of font height scaled by textSize 2 gives 24 pixels per line.
            const int lineSpacing = (int)( 12.0f * textSize );
            const int indentSize = 50;
            // Example: at width 1280, 1280 * 0.02 = 25.6 truncates to 25, so text starts at x =
            // 75.
            int xMargin = indentSize + (int)( Game.Instance.ScreenWidth * 0.02f );
            int titleHeight = Game.Instance.ScreenHeight / 4;
            // Narrow screens cap the title at y = 100; at 800x600 the quarter height of 150
            // becomes 100.
            if ( Game.Instance.ScreenWidth < 900 ) titleHeight = Math.Min( 100, titleHeight );

            Game.Font.PrintString( "EUFLORIA", xMargin, titleHeight, Color.DarkBlue, false, textSize * 2, true );
            Game.Font.PrintString( "v" + Game.Instance.MajorVersion + "." + Game.Instance.MinorVersion.ToString( "00" ) + " OPTIMUS beta PATCH 4. Please do not distribute.", 4, Game.Instance.ScreenHeight - lineSpacing * 2, Color.DarkBlue, false, textSize, true );
            Game.Font.PrintString( "----WORK IN PROGRESS---- For update news please visit WWW.GAME-UPDATES.EXAMPLE", 4, Game.Instance.ScreenHeight - lineSpacing, Color.DarkBlue, false, textSize, true );

            // Credits start at mid-height and step down one line per entry, with two blank lines
            // before the second group.
            int height = Game.Instance.ScreenHeight / 2;
            Game.Font.PrintString( "by", xMargin, height, Color.Black, textSize ); height += lineSpacing;
            Game.Font.PrintString( "JOHN SAMPLE", xMargin, height, Color.Maroon, textSize ); height += lineSpacing;
            Game.Font.PrintString( "PETER EXAMPLE", xMargin, height, Color.Maroon, textSize ); height += lineSpacing;

            height += lineSpacing; height += lineSpacing;
            Game.Font.PrintString( "music and sound by", xMargin, height, Color.Black, textSize ); height += lineSpacing;
            Game.Font.PrintString( "STUDIO ECHO", xMargin, height, Color.Maroon, textSize ); height += lineSpacing;

            int textWidth = Game.Font.GetStringWidth( mConnectionText, 1f );
            Jalromex.Core.ColorF textColor = new Jalromex.Core.ColorF( 0.0f, 0.0f, 0.0f, 0.8f );

            float TitleX = Game.Instance.ScreenWidth / 2;
            // The status text is centred horizontally, 14 pixels from the top at depth -20, with
            // 80% opacity.
            Game.Font.BatchString( mConnectionText, new Jalromex.Maths.Vector3f( TitleX - textWidth / 2, 14, -20 ), textColor, false, 1f );

            GLSprite vignette = Game.GetSprite( Game.TextureIndex.Background );
            if ( vignette != null ) {
                Gl.glDisable( Gl.GL_ALPHA_TEST );
                // The 512x512 source region of the background texture is stretched over the whole
                // screen, with its alpha taken from the game's vignette setting.
                vignette.Draw( new System.Drawing.Rectangle( 0, 0, 512, 512 ), new System.Drawing.Rectangle( 0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight ), System.Drawing.Color.FromArgb( Game.Instance.VignetteAlphaAsByte, 255, 255, 255 ), false, false, 0 );
            }

            Batcher.Instance.Flush();
            Batcher.Instance.Flush();
        }

        /// <summary>
        /// Raised by the WebClient when the download ends. It sets mVCResult and opens the matching
        /// dialog unless a result dialog is already showing.
        /// </summary>
        private void DownloadComplete( object sender, DownloadDataCompletedEventArgs args ) {
            int majornumber = Game.Instance.MajorVersion;
            int minornumber = Game.Instance.MinorVersion;

            wc.CancelAsync();

            if ( args.Error != null ) {
                mVCResult = VersionConnectionResult.Error;
                mConnectionException = args.Error.Message;
            } else if ( args.Result != null ) {
                Byte[] downloaded = (Byte[])args.Result;
                // The reply is read as digit characters. Index 0 is the major number, index 1 is
                // skipped, and indices 2 and 3 form a two-digit minor number; subtracting 48 turns
                // an ASCII digit into its value. Example: the bytes of "2.07" give major 2 and
                // minor 0 * 10 + 7 = 7.
                majornumber = downloaded[ 0 ] - 48;
                Byte left = (Byte)( downloaded[ 2 ] - 48 );
                Byte right = (Byte)( downloaded[ 3 ] - 48 );
                minornumber = (int)( ( left * 10 ) + right );
                // The result counts as new when either number is above the running one; otherwise
                // it counts as current.
                if ( ( majornumber > Game.Instance.MajorVersion ) || ( minornumber > Game.Instance.MinorVersion ) ) { mVCResult = VersionConnectionResult.NewVersion; } else { mVCResult = VersionConnectionResult.CurrentVersion; }
            } else { mVCResult = VersionConnectionResult.Error; mConnectionException = args.Error.Message; }

            switch ( mVCResult ) {
                case VersionConnectionResult.CurrentVersion:
                    if ( mVersionResult == null ) { mVersionResult = new Dialog( "YOUR VERSION IS UP-TO-DATE.", true, false ); Game.UI.AddWindow( mVersionResult ); }
                    break;
                case VersionConnectionResult.NewVersion:
                    if ( mVersionResult == null ) {
                        List<string> lines = new List<string>();
                        lines.Add( "A NEW VERSION IS AVAILABLE." );
                        lines.Add( "PLEASE DOWNLOAD FROM" );
                        // The minor number is zero-padded to two digits, so major 2 and minor 7
                        // put 207 in the file name.
                        lines.Add( "http://www.game-updates.example/files/Game" + majornumber + minornumber.ToString( "00" ) + ".exe" );
                        lines.Add( "NOTE: CASE SENSITIVE URL!" );
                        mVersionResult = new Dialog( lines, true, false ); Game.UI.AddWindow( mVersionResult );
                    }
                    break;
                case VersionConnectionResult.Error:
                    if ( mVersionResult == null ) { mVersionResult = new Dialog( "THERE WAS AN ERROR: " + mConnectionException, true, false ); Game.UI.AddWindow( mVersionResult ); }
                    break;
            }
        }
    }
}
