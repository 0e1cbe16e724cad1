/*
 * A single-line text box that appends typed characters while it has focus and finishes when Enter
 * is pressed. In any-character mode it reads the Unicode characters queued by its own keyboard
 * listener. It treats backspace and line or form feeds as editing keys and drops other control
 * codes. In the other mode it scans the keys just pressed and accepts only key codes found in the
 * valid list. Both modes skip codes on the disallowed list. Text starts null, which Draw treats as
 * nothing to show, and Reset returns it to that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Input;

using SdlDotNet.Input;

namespace Jalromex.UI
{
	public class TextEntryWidget : Widget
	{
		bool mFinished = false;
		string mText = "";
		bool mAllowAny = false;

		/// <summary>
		/// Held as ints: in key-scan mode they are compared with Key codes, and in Unicode mode
		/// with characters, each char widened to its code.
		/// </summary>
		List<int> mValidChars = new List<int>();
		List<int> mInvalidChars = new List<int>();

		float mTextScale = 1.0f;
		public float TextScale
		{
			get { return mTextScale; }
			set { mTextScale = value; }
		}

		ColorF mTextColour = new ColorF(0, 0, 0, 1);
		public ColorF TextColour
		{
			get { return mTextColour; }
			set { mTextColour = value; }
		}

		/// <summary>
		/// Each widget owns a listener that subscribes to key-down events as soon as the widget is
		/// built.
		/// </summary>
		KeyboardUnicodeListener mKeyboard = new KeyboardUnicodeListener();

		public TextEntryWidget(UI ui, Widget parent, Rectangle localRect)
			: base(ui, parent, localRect)
		{
			mText = null; //Notes that it shouldn't be drawn.
			// Only this constructor sets any-character mode; the other constructors leave
			// mAllowAny false and use the key scan.
			mAllowAny = true;
		}

		public TextEntryWidget(UI ui, Widget parent, Rectangle localRect, List<int> validChars)
			: base(ui, parent, localRect)
		{
			mText = null;
			mAllowOther = true;
			mAllowLetters = true;
			mAllowNumbers = true;
			SetValidChars(validChars);
		}
		public void SetValidChars(List<int> validChars)
		{
			mValidChars.Clear();
			AddValidChars(validChars);
		}
		public void AddValidChars(List<int> validChars)
		{
			mValidChars.AddRange(validChars);
		}
		public void AddValidChar(int validChar)
		{
			mValidChars.Add(validChar);
		}
        public void DisallowChar(int invalidChar)
        {
            mInvalidChars.Add(invalidChar);
        }
		public void DisallowChars(List<int> invalidChars)
		{
			mInvalidChars.AddRange(invalidChars);
		}
		public void SetDisallowedChars(List<int> invalidChars)
		{
			mInvalidChars.Clear();
			DisallowChars(invalidChars);
		}

		public TextEntryWidget(UI ui, Widget parent, Rectangle localRect, bool allowChars, bool allowNumbers, bool allowOther)
			: base(ui, parent, localRect)
		{
			mText = null;

			this.mAllowOther = allowOther;
			this.mAllowLetters = allowChars;
			this.mAllowNumbers = allowNumbers;


			
			if(allowChars)
			{
				// Characters are stored as their codes, and HandleInput matches these codes
				// against Key values when the keys are scanned.
				char[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
				int[] intLetters = new int[letters.Length];
				for (int i = 0; i < letters.Length; i++)
				{
					intLetters[i] = (int)letters[i];
				}
				mValidChars.AddRange(intLetters);
			}
			if(allowNumbers)
			{
				char[] numbers = "1234567890".ToCharArray();
				int[] intNumbers = new int[numbers.Length];
				for (int i = 0; i < numbers.Length; i++)
				{
					intNumbers[i] = (int)numbers[i];
				}
				mValidChars.AddRange(intNumbers);
			}
			if(allowOther)
			{
				char[] numbers = "_-[]{}.,() ;:<>/+=\"'#~?$%^&*!£".ToCharArray();
				int[] intNumbers = new int[numbers.Length];
				for (int i = 0; i < numbers.Length; i++)
				{
					intNumbers[i] = (int)numbers[i];
				}
				mValidChars.AddRange(intNumbers);
			}
		}
		
		bool mAllowNumbers;
		bool mAllowLetters;
		bool mAllowOther;

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			if (Manager.FocusWidget == this)
			{
				if (mAllowAny)
				{
					// The initial value only satisfies the ref parameter; Read overwrites it
					// before the character is used.
					char c = '.';
					while(mKeyboard.Read(ref c))
					{
						switch(c)
						{
							case '\0':
							case '\a':
							case '\t':
							case '\v':
							case '\x1b':
								// These control codes are discarded without touching the text.
								continue;
							case '\b':
								OnBackspacePressed();
								break;

							case '\n':
							case '\f':
							case '\r':
								OnEnterPressed();
								break;

							default:
                                // Appending to a null mText yields a one-character string, because
                                // C# treats a null string as empty when concatenating.
                                if (!mInvalidChars.Contains(c))
                                    mText += c;
                                break;
						}

					}
				}
				else
				{
					if (keys.KeyJustPressed(Key.Delete) || keys.KeyJustPressed(Key.Backspace))
					{
						OnBackspacePressed();
					}

					// Every key code from 0 through Key.Undo is tested each frame, so several keys
					// pressed in one frame are appended in key-code order, not in typing order.
					for (int key = 0; key <= (int)Key.Undo; key++)
					{
						if (keys.KeyJustPressed((Key)key) && mValidChars.Contains(key) && !mInvalidChars.Contains(key))
						{
							string c = Keyboard.KeyboardCharacter((Key)key);
							if (key == (int)Key.Space)
								c = " ";
							if (keys.KeyHeld(Key.LeftShift)
								|| keys.KeyHeld(Key.RightShift))
							{
								// Shift is applied by upper-casing the mapped character, so only
								// letters change; shifted symbols are not produced.
								c = c.ToUpper();
							}
							// The first character replaces the null marker, which makes the text
							// visible to Draw.
							if (mText == null)
							{
								mText = c;
							}
							else
							{
								mText += c;
							}

						}
					}
				}
                if (keys.KeyJustPressed(Key.Return))
                {
                    OnEnterPressed();
                }
			}

			return base.HandleInput(keys, mouse);
		}

		public override void Update()
		{
			// Characters HandleInput did not read this frame (the box hidden or without the
			// focus) were not typed for it.
			char c = '.';
			while (mKeyboard.Read(ref c)) { }
			base.Update();
		}

		void OnBackspacePressed()
		{
			// A null text means nothing has been typed, so there is nothing to delete.
			if (mText == null)
				return;
			if (mText.Length > 0)
				mText = mText.Remove(mText.Length - 1);
		}

		void OnEnterPressed()
		{
			// Focus goes back to the parent so that further keys stop reaching this box; Finished
			// stays true until Reset.
			if (Parent != null)
				Manager.FocusWidget = Parent;

			mFinished = true;
		}
		
		public bool Finished
		{
			get { return mFinished; }
		}
		
		public string Text
		{
			get { return mText; }
			set { mText = value; }
		}

		public void Reset()
		{
			mText = null;
			mFinished = false;
		}

		public override void Draw()
		{
			base.Draw();
			ColorF colour = Manager.WindowColour;
			colour.A *= DrawAlpha;
			if (Manager.FocusWidget == this)
				Manager.BaseButtonPressedImage.DrawInside(WorldRect, colour);
			else
				Manager.BaseButtonImage.DrawInside(WorldRect, colour);

			if (Text != null)
			{
				Vector2i pos = WorldPosition;
				colour = TextColour;
				colour.A *= DrawAlpha;
				// The text is inset by the pressed image's border in both states, so it does not
				// shift when focus changes.
				Manager.Font.PrintString(Text, pos.X + Manager.BaseButtonPressedImage.Border, pos.Y + Manager.BaseButtonPressedImage.Border, colour.GetColor(), mTextScale);
			}
		}
	}
}
