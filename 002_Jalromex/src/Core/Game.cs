/*
 * Abstract base for one running game: it owns the window and OpenGL viewport, the shared input
 * recorders and the per-frame loop. The constructor registers the single instance and sets the
 * first video mode. Run calls Initialise, hooks SDL's Quit, Tick and VideoResize events, then
 * starts the event loop. Each tick updates input, handles F9 screenshots and the Alt+Enter
 * fullscreen toggle, and calls Update, PreRender, Render and PostRender in that order. Every mode
 * change goes through SetVideoMode, which reapplies the viewport via GLSetup.
 */
using System;
using System.Text;
using System.IO;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using System.Drawing;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Globalization;
using Tao.OpenGl;
using System.Windows.Forms;
using SdlDotNet.Audio;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Debugging;
using Jalromex.Core;
using Jalromex.Input;
using System.Drawing.Imaging;
using SdlDotNet.Input;

namespace Jalromex.Core
{
    public abstract class Game : Program
    {
        #region Fields

        /// <summary>
        /// Set by the constructor; a second Game throws, so Instance always refers to the first one
        /// built.
        /// </summary>
        private static Game mInstance = null;
        private int mScreenWidth;
        private int mScreenHeight;
        /// <summary>
        /// Lower bounds applied only when the user resizes the window, in OnResize.
        /// </summary>
        private int mScreenWidthMin = 320;
        private int mScreenHeightMin = 240;
        /// <summary>
        /// Size of the GL viewport, which GLSetup centres in the screen; mViewportOffsetX and Y
        /// hold its corner.
        /// </summary>
        private int mViewportWidth;
        private int mViewportHeight;
        private bool mFullscreen = false;
        private bool mResizeable = false;
        /// <summary>
        /// When true, GLSetup keeps the viewport size even if the screen size changes;
        /// ResetVideoMode sets it to the opposite of mResizeable.
        /// </summary>
        private bool mLockViewportSize = true;
        private int mViewportOffsetX;
        private int mViewportOffsetY;

        /// <summary>
        /// Window size remembered while fullscreen, restored by ApplyFullScreen on leaving it.
        /// </summary>
        private int mStoredWindowScreenWidth;
        private int mStoredWindowScreenHeight;
        /// <summary>
        /// Static recorders shared by the whole program and refreshed once at the start of each
        /// tick.
        /// </summary>
        private static Jalromex.Input.MouseStateRecorder mMouse = new Jalromex.Input.MouseStateRecorder();
        private static Jalromex.Input.KeyboardStateRecorder mKeyboard = new Jalromex.Input.KeyboardStateRecorder();
        /// <summary>
        /// Each of the four pads is built with its own index, 0 to 3.
        /// </summary>
        private static Jalromex.Input.Controller360 mJoy1 = new Jalromex.Input.Controller360(0);
        private static Jalromex.Input.Controller360 mJoy2 = new Jalromex.Input.Controller360(1);
        private static Jalromex.Input.Controller360 mJoy3 = new Jalromex.Input.Controller360(2);
        private static Jalromex.Input.Controller360 mJoy4 = new Jalromex.Input.Controller360(3);

        /// <summary>
        /// Once set by Quit, OnTick returns at once, so no further updates or rendering run.
        /// </summary>
        private bool mQuit = false;
        /// <summary>
        /// Arguments of the latest tick, kept so code outside OnTick can read the frame timing.
        /// </summary>
        protected static TickEventArgs mTickArgs;

        /// <summary>
        /// Running total of SecondsElapsed over all ticks.
        /// </summary>
        private float mGlobalGameTime = 0;

        #endregion

        #region Properties

        public abstract string Title { get; }
        public static Game Instance   {         get { return mInstance; }        }
        public int ScreenWidthMin { set { mScreenWidthMin = value; }     }
        public int ScreenHeightMin {   set   {     mScreenHeightMin = value;    }      }
        public int ScreenWidth {      get { return mScreenWidth; }  }
        public int ScreenHeight { get { return mScreenHeight; }      }
        public int ViewportWidth {      get { return mViewportWidth; }   }
        public int ViewportHeight {get { return mViewportHeight; }    }
        public int ViewportOffsetX { get { return mViewportOffsetX; }     }
        public int ViewportOffsetY { get { return mViewportOffsetY; }    }
        public static Jalromex.Input.MouseStateRecorder Mouse { get { return mMouse; } }
        public static Jalromex.Input.KeyboardStateRecorder Keys { get { return mKeyboard; } }
        public static Jalromex.Input.Controller360 Joy1 { get { return mJoy1; } }
        public static Jalromex.Input.Controller360 Joy2 { get { return mJoy2; } }
        public static Jalromex.Input.Controller360 Joy3 { get { return mJoy3; } }
        public static Jalromex.Input.Controller360 Joy4 { get { return mJoy4; } }
        /// <summary>
        /// Setting this switches mode straight away through ApplyFullScreen.
        /// </summary>
        public bool Fullscreen { get { return mFullscreen; }     set   {  mFullscreen = value;    ApplyFullScreen();   } }
        public bool LockViewportSize    {      get { return mLockViewportSize; }        set { mLockViewportSize = value; }    }
        public static TickEventArgs TickArgs{ get { return mTickArgs; } }
        #endregion


        #region Methods

        public Game(int screenWidth, int screenHeight, bool fullscreen, bool resizeable)
        {
            // Singleton guard: the check must run before mInstance is assigned.
            if (mInstance != null) throw new Exception("Only allowed one Game.");
            mInstance = this;
            // Make sure things like thousand seperators and periods 
            // never end up in numbers.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // The constructor already opens the window, so Title must be usable at this point
            // because SetVideoMode sets the caption.
            ResetVideoMode(screenWidth, screenHeight, fullscreen, resizeable);
        }

        public void Run()
        {
            // Initialise runs before the handlers are hooked, so setup finishes before the first
            // Tick or resize arrives.
            Initialise();
            SdlDotNet.Core.Events.Quit += new EventHandler<SdlDotNet.Core.QuitEventArgs>(Quit);
            SdlDotNet.Core.Events.Tick += new EventHandler<TickEventArgs>(OnTick);
            SdlDotNet.Core.Events.VideoResize += new EventHandler<SdlDotNet.Graphics.VideoResizeEventArgs>(OnResize);
            SdlDotNet.Core.Events.Fps = 60;
            SdlDotNet.Core.Events.TargetFps = 60;
            // Starts SDL's event loop, which raises the Quit, Tick and VideoResize events hooked
            // above.
            Events.Run();
        }

        /// <summary>
        /// Keeps the current fullscreen and resizeable settings and only changes the size.
        /// </summary>
        public void ResetVideoMode(int screenWidth, int screenHeight)
        {
            ResetVideoMode(screenWidth, screenHeight, mFullscreen, mResizeable);
        }

        protected void ResetVideoMode(int screenWidth, int screenHeight, bool fullscreen, bool resizeable)
        {
            // The stored window size is also reset so a later exit from fullscreen returns to this
            // size.
            mScreenHeight = mStoredWindowScreenHeight = screenHeight;
            mScreenWidth = mStoredWindowScreenWidth = screenWidth;

            mViewportWidth = mScreenWidth;
            mViewportHeight = mScreenHeight;

            mFullscreen = fullscreen;
            mResizeable = resizeable;
            // A fixed-size window keeps its viewport locked; a resizeable one lets the viewport
            // follow the screen.
            mLockViewportSize = !mResizeable;

            SetVideoMode();
        }

        public virtual void Initialise()
        {
            Mixer.Initialize();
        }

        private void OnResize(object sender, VideoResizeEventArgs args)
        {
            //Restrict resize to desktop area.
            mScreenWidth = Math.Max(mScreenWidthMin, args.Width);
            // With the 320x240 default minimum, a drag to 200x150 gives 320x240; a width larger
            // than the working area is cut to that width.
            mScreenHeight = Math.Max(mScreenHeightMin, args.Height);

            mScreenWidth = Math.Min(mScreenWidth, Screen.PrimaryScreen. WorkingArea.Width);
            mScreenHeight = Math.Min(mScreenHeight, Screen.PrimaryScreen.WorkingArea.Height);


            SetVideoMode();
        }

        public virtual void Shutdown()
        {

        }

        private void Quit(object sender, QuitEventArgs e)
        {
            Quit();
        }

        public void Quit()
        {
            // Shutdown runs first so subclasses can clean up while the window still exists.
            Shutdown();
            mQuit = true;
            Events.QuitApplication();
        }

        protected void SetVideoMode()
        {
            // The window is only marked resizable when it is both windowed and resizeable; in
            // fullscreen the actual surface size is read back since the mode may differ from what
            // was asked.
            Video.SetVideoMode(mScreenWidth, mScreenHeight, 32, !mFullscreen && mResizeable, true, mFullscreen, true, true);
            if (mFullscreen)
            {
                mScreenWidth = Video.Screen.Width;
                mScreenHeight = Video.Screen.Height;
            }

            string ConsoleOutput;
            ConsoleOutput = ("Changing video mode to " + mScreenWidth + "x" + mScreenHeight + " 32 bit");
            if (mFullscreen) ConsoleOutput += " fullscreen";
            ConsoleOutput += ".";

            System.Console.WriteLine(ConsoleOutput);
            

            // GLSetup must follow the mode change because it uses the new screen size, and
            // OnVideoResize is called last so listeners see the final viewport.
            GLSetup();
            Video.WindowCaption = Title;
            if (OnVideoResize != null)
            {
                OnVideoResize();
            }
        }

        public virtual void GLSetup()
        {
            GLSurface.Mode2D = true;

            // Unlocked viewports always match the whole screen; locked ones keep their size and
            // are only re-centred.
            if (!mLockViewportSize)
            {
                mViewportWidth = ScreenWidth;
                mViewportHeight = ScreenHeight;
            }
            
            
            int w = mViewportWidth;
            int h = mViewportHeight;
            int halfScreenWidth = ScreenWidth / 2;
            int halfScreenHeight = ScreenHeight / 2;
            // Centres the viewport: on an 800x600 screen with a locked 640x480 viewport the
            // offsets are 400 - 320 = 80 and 300 - 240 = 60. A viewport larger than the screen
            // gives negative offsets.
            mViewportOffsetX = halfScreenWidth - (w / 2);
            mViewportOffsetY = halfScreenHeight - (h / 2);
            string ConsoleOutput;
            ConsoleOutput = ("Setting viewport at "
                + mViewportOffsetX + "," + mViewportOffsetY
                + " with size " + w + "," + h + ".");

            System.Console.WriteLine(ConsoleOutput);
            // Check Extensions
            string extentions = Gl.glGetString(Gl.GL_EXTENSIONS);
            System.Console.WriteLine(extentions);
            Boolean thisHasM = extentions.Contains("GL_ARB_multitexture");
            int[] texunits = { 0 };
            Gl.glGetIntegerv(Gl.GL_MAX_TEXTURE_UNITS, texunits);
            int howmany2 = texunits[0];
            System.Console.WriteLine("Texture Units available = " + howmany2.ToString());

            //Set the view port to the centre of the screen

            Gl.glViewport(mViewportOffsetX, mViewportOffsetY, w, h);
        }

        private void OnTick(object sender, TickEventArgs args)
        {
            if (mQuit) return;
            // Runs before the keyboard update below, so F9 is read from the state recorded on the
            // previous tick.
            HandleScreenshots();

            mTickArgs = args;
            mGlobalGameTime += mTickArgs.SecondsElapsed;
            mMouse.Update();
            // Mouse positions are shifted into viewport space, so (0, 0) is the viewport's corner
            // rather than the window's.
            mMouse.X -= mViewportOffsetX;
            mMouse.Y -= mViewportOffsetY;
            mKeyboard.Update();
            mJoy1.Update();
            mJoy2.Update();
            mJoy3.Update();
            mJoy4.Update();
            float delta = args.SecondsElapsed;
            float delta1k = args.SecondsElapsed * 1000;

            // Alt must be held and Return newly pressed, so holding both toggles only once.
            if ((mKeyboard.KeyHeld(Key.LeftAlt) || mKeyboard.KeyHeld(Key.RightAlt)) &&  mKeyboard.KeyJustPressed(Key.Return))
            {
                mFullscreen = !mFullscreen;
                ApplyFullScreen();
            }
            Update(delta);
            // Checked again because Update may call Quit; rendering is then skipped.
            if (mQuit) return;
            PreRender();
            Render();
            PostRender();            
        }

        private void ApplyFullScreen()
        {         
            if (mFullscreen)
            {
                // The window size is saved before it is replaced, so leaving fullscreen can
                // restore it.
                mStoredWindowScreenWidth = mScreenWidth;
                mStoredWindowScreenHeight = mScreenHeight;
                Size[] modes = Video.ListModes();
                int lastMode = modes.Length - 1;
                // Uses the last listed mode; its size is taken only when its aspect ratio is not
                // exactly 4:3. For example 1280x1024 (1.25) is used, while 1024x768 equals 4f/3 in
                // float and keeps the current size.
                float ar = (float)modes[lastMode].Width / (float)modes[lastMode].Height;
                if (ar != 4f / 3)
                {
                    mScreenWidth = modes[lastMode].Width;
                    mScreenHeight = modes[lastMode].Height;
                }
            }
            else
            {
                mScreenWidth = mStoredWindowScreenWidth;
                mScreenHeight = mStoredWindowScreenHeight;
            }
            SetVideoMode();
        }

        public virtual void Update(float time) { }

        public virtual void Render()
        {
        }

        protected virtual void PreRender()
        {
            // The depth mask must be on or glClear leaves the depth buffer untouched.
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
        }

        protected virtual void PostRender()
        {
            // Vector shapes and debug text are drawn after the game's Render, so they sit on top,
            // and the swap comes last to show the finished frame.
            VectorRenderer.Render();
            DebugText.Render();
            Video.GLSwapBuffers();
        }
        public float GlobalGameTime
        {
            get { return mGlobalGameTime; }
        }       
        protected void HandleScreenshots()
        {
            if (Keys.KeyJustPressed(Key.F9))
            {
                // Names have the form Title-YYYY-MM-DD-NNNN; the counter is the number of files
                // already matching today's prefix plus one, so with two earlier shots the next is
                // 0003 and the first of the day is 0001.
                string filename = Title + "-" + DateTime.Today.Year + "-" + DateTime.Today.Month.ToString("00") + "-" + DateTime.Today.Day.ToString("00");
                if (!System.IO.Directory.Exists("Screenshots"))
                    System.IO.Directory.CreateDirectory("Screenshots");
                string[] fileNames = System.IO.Directory.GetFiles("Screenshots", filename + "*.*");
                int num = 0;
                if (fileNames != null)
                    num = fileNames.Length + 1;
                filename = filename + "-" + num.ToString("0000");
                Surface s = new Surface(Video.Screen.Width, Video.Screen.Height);

                s.Lock();
                // Reads the whole window, not just the viewport, in BGRA order to match the
                // surface's pixel layout.
                Gl.glReadPixels(0, 0, Video.Screen.Width, Video.Screen.Height, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, s.Pixels);
                s.Unlock();

                // GL returns rows bottom-up, so the image is flipped to come out upright.
                s = s.CreateFlippedVerticalSurface();

                System.Drawing.Bitmap clone = s.Bitmap;
                ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);

                // Create an Encoder object based on the GUID
                // for the Quality parameter category.
                if (jgpEncoder != null)
                {
                    System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);

                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 100L);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    clone.Save("Screenshots/" + filename + ".jpg", jgpEncoder, myEncoderParameters);
                }
                else
                {
                    // Falls back to BMP when no JPEG codec is found.
                    s.SaveBmp("Screenshots/" + filename + ".bmp");
                }
            }
        }
        /// <summary>
        /// Searches the installed decoders for one whose FormatID matches the format's Guid,
        /// returning null if none does.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {

            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        #endregion
    }
}
