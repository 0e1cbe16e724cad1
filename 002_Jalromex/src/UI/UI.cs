using System.Collections.Generic;
using System.Drawing;
using Jalromex.Audio;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.Maths;

namespace Jalromex.UI
{
	/// <summary>
	/// The window manager. Windows are kept in a list from bottom to top, and every window with
	/// AlwaysOnTop set is kept above every window without it. Each frame Update offers the input
	/// to the windows from the top down until one takes it, sends the widget under the mouse its
	/// mouse messages, and updates the windows; Draw draws them from the bottom up.
	/// </summary>
	public class UI
	{
		List<Window> mWindows = new List<Window>();
		/// <summary>
		/// Windows waiting to be added at the start of the next Update.
		/// </summary>
		List<Window> mDeferredWindows = new List<Window>();

		Rectangle mRect;
		BitmapFont mFont;
		Widget mFocusWidget = null;
		/// <summary>
		/// The widget the mouse was over at the last Update, which gets the exit message when the
		/// mouse leaves it.
		/// </summary>
		Widget mMouseOverWidget = null;
		string mTooltip = "";

		GraphicBox mBaseWindowImage = null;
		GraphicBox mBaseResizeableWindowImage = null;
		GraphicBox mBaseButtonImage = null;
		GraphicBox mBaseButtonPressedImage = null;
		GraphicBox mBaseButtonHighlightImage = null;

		ColorF mWindowColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
		ColorF mTitleTextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
		int mGeneralElementSize = 16;
		/// <summary>
		/// Share of the remaining distance a fading widget's alpha moves each Update.
		/// </summary>
		float mFadeSpeed = 0.2f;

		SoundManager mSoundManager = null;
		/// <summary>
		/// Made on the first widget sound; each sound file is loaded into it the first time it
		/// plays.
		/// </summary>
		SoundBank mSounds = null;

		public UI(Rectangle rect, BitmapFont font)
		{
			mRect = rect;
			mFont = font;
		}

		#region Properties

		/// <summary>
		/// The screen area; windows anchored to it use its size.
		/// </summary>
		public Rectangle Rect { get { return mRect; } set { mRect = value; } }
		public BitmapFont Font { get { return mFont; } }
		/// <summary>
		/// The widget keyboard input goes to; a click gives it to the widget clicked.
		/// </summary>
		public Widget FocusWidget { get { return mFocusWidget; } set { mFocusWidget = value; } }
		/// <summary>
		/// The tooltip of the widget under the mouse at the last Update, "" when there is none.
		/// </summary>
		public string Tooltip { get { return mTooltip; } }
		public int GeneralElementSize { get { return mGeneralElementSize; } set { mGeneralElementSize = value; } }
		public float FadeSpeed { get { return mFadeSpeed; } }
		public ColorF WindowColour { get { return mWindowColour; } }
		public ColorF TitleTextColour { get { return mTitleTextColour; } }
		/// <summary>
		/// Plays the sounds widgets ask for; without one they are silent.
		/// </summary>
		public SoundManager SoundManager { set { mSoundManager = value; } }

		public GraphicBox BaseWindowImage { get { return mBaseWindowImage; } }
		public GraphicBox BaseResizeableWindowImage { get { return mBaseResizeableWindowImage; } }
		public GraphicBox BaseButtonImage { get { return mBaseButtonImage; } }
		public GraphicBox BaseButtonPressedImage { get { return mBaseButtonPressedImage; } }
		public GraphicBox BaseButtonHighlightImage { get { return mBaseButtonHighlightImage; } }

		public void SetBaseWindowImage(GraphicBox image) { mBaseWindowImage = image; }
		public void SetBaseResizeableWindowImage(GraphicBox image) { mBaseResizeableWindowImage = image; }
		public void SetBaseButtonImage(GraphicBox image) { mBaseButtonImage = image; }
		public void SetBaseButtonPressedImage(GraphicBox image) { mBaseButtonPressedImage = image; }
		public void SetBaseButtonHighlightImage(GraphicBox image) { mBaseButtonHighlightImage = image; }

		#endregion

		#region Window list

		/// <summary>
		/// Puts the window on top; a window already held is left where it is.
		/// </summary>
		public void AddWindow(Window window)
		{
			if (!mWindows.Contains(window))
				mWindows.Add(window);
		}

		/// <summary>
		/// Adds the window at the start of the next Update, for code that may run while the
		/// windows are being updated.
		/// </summary>
		public void AddWindowDeferred(Window window)
		{
			mDeferredWindows.Add(window);
		}

		public void RemoveWindow(Window window)
		{
			mWindows.Remove(window);
			mDeferredWindows.Remove(window);
		}

		/// <summary>
		/// Puts a held window above the others (a window without AlwaysOnTop stays below those
		/// with it).
		/// </summary>
		public void MoveWindowToTop(Window window)
		{
			if (mWindows.Remove(window))
				mWindows.Add(window);
		}

		public bool ContainsWindow(string name)
		{
			Window window;
			return GetWindow(name, out window);
		}

		/// <summary>
		/// Finds a held window by its Name; window is null when there is none.
		/// </summary>
		public bool GetWindow(string name, out Window window)
		{
			foreach (Window w in mWindows)
			{
				if (w.Name == name)
				{
					window = w;
					return true;
				}
			}
			window = null;
			return false;
		}

		/// <summary>
		/// The windows from the bottom up: those without AlwaysOnTop, then those with it, each in
		/// list order. A copy, so windows may add and remove windows while it is walked.
		/// </summary>
		List<Window> WindowsInOrder()
		{
			List<Window> ordered = new List<Window>();
			foreach (Window window in mWindows)
			{
				if (!window.AlwaysOnTop)
					ordered.Add(window);
			}
			foreach (Window window in mWindows)
			{
				if (window.AlwaysOnTop)
					ordered.Add(window);
			}
			return ordered;
		}

		#endregion

		/// <summary>
		/// Runs the UI for a frame and returns true when a window took the input.
		/// </summary>
		public bool Update(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			foreach (Window window in mDeferredWindows)
			{
				AddWindow(window);
			}
			mDeferredWindows.Clear();

			bool used = false;
			List<Window> windows = WindowsInOrder();
			for (int i = windows.Count - 1; i >= 0; i--)
			{
				if (!windows[i].Hidden && windows[i].HandleInput(keys, mouse))
				{
					used = true;
					break;
				}
			}

			SendMouseMessages(mouse.GetState());

			foreach (Window window in WindowsInOrder())
			{
				window.Update();
			}

			return used;
		}

		/// <summary>
		/// The widget under the mouse gets enter when the mouse comes onto it (the one it left
		/// gets exit), move while the mouse moves on it, click when a button goes down and release
		/// when one comes up.
		/// </summary>
		void SendMouseMessages(MouseStateSlice state)
		{
			Widget over = GetWidgetUnder(new Vector2i(state.X, state.Y));

			if (over != mMouseOverWidget)
			{
				if (mMouseOverWidget != null)
					mMouseOverWidget.ReceiveMessage(null, new OnMouseExitArgs(state));
				if (over != null)
					over.ReceiveMessage(null, new OnMouseEnterArgs(state));
				mMouseOverWidget = over;
			}
			else if (over != null && (state.DeltaX != 0 || state.DeltaY != 0))
			{
				over.ReceiveMessage(null, new OnMouseMoveArgs(state));
			}

			if (over != null)
			{
				if (state.LButtonJustPressed || state.MButtonJustPressed || state.RButtonJustPressed)
					over.ReceiveMessage(null, new OnMouseClickArgs(state));
				if (state.LButtonJustReleased || state.MButtonJustReleased || state.RButtonJustReleased)
					over.ReceiveMessage(null, new OnMouseReleaseArgs(state));
				mTooltip = over.Tooltip;
			}
			else
			{
				mTooltip = "";
			}
		}

		/// <summary>
		/// The top-most shown widget at point in the top-most shown window holding it.
		/// </summary>
		Widget GetWidgetUnder(Vector2i point)
		{
			List<Window> windows = WindowsInOrder();
			for (int i = windows.Count - 1; i >= 0; i--)
			{
				if (!windows[i].Hidden)
				{
					Widget widget = windows[i].GetTopMostWidgetUnder(point, true);
					if (widget != null)
						return widget;
				}
			}
			return null;
		}

		/// <summary>
		/// Draws the windows from the bottom up; hidden ones still draw while fading out.
		/// </summary>
		public void Draw()
		{
			foreach (Window window in WindowsInOrder())
			{
				if (!window.Hidden || window.DrawAlpha > 0.01f)
				{
					window.Draw();
				}
			}
		}

		/// <summary>
		/// Delivers a message to the widget it names (nothing happens when it names none); a
		/// sound message plays its file instead.
		/// </summary>
		public void SendMessage(Widget sourceWidget, UiEventArgs message)
		{
			if (message is UiSoundEventArgs)
			{
				PlaySound(((UiSoundEventArgs)message).Filename);
			}
			else if (message.DestinationWidget != null)
			{
				message.DestinationWidget.ReceiveMessage(sourceWidget, message);
			}
		}

		void PlaySound(string filename)
		{
			if (mSoundManager == null)
				return;

			if (mSounds == null)
			{
				mSounds = mSoundManager.CreateNewSoundBank("UI", 4);
				mSounds.Load();
			}

			// AddSound loads the file into the loaded bank once, and says false if it is missing.
			if (mSounds.AddSound(filename, filename))
				mSounds.PlaySound(filename);
		}

		/// <summary>
		/// The title as it fits in width pixels at scale 1, cut short with "..." when it does not.
		/// </summary>
		public string ShrinkTitle(string title, int width)
		{
			if (mFont.GetStringWidth(title) <= width)
				return title;

			while (title.Length > 0 && mFont.GetStringWidth(title + "...") > width)
			{
				title = title.Substring(0, title.Length - 1);
			}
			return title + "...";
		}
	}
}
