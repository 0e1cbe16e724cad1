/*
 * Collects a line of typed text from keyboard state sampled each frame. The constructor builds a
 * whitelist of key codes from the allowed character groups. Each Update removes the last character
 * on Delete or Backspace and appends the character for every whitelisted key just pressed,
 * upper-cased while Shift is held. Return marks the dialog finished. Draw renders the box with the
 * title and text centred. Reset clears the text and the finished flag so the dialog can be reused.
 */
using System.Collections.Generic;

using System.Drawing;
using System;
using Jalromex.Core;
using Jalromex.Input;

namespace Jalromex.UI.Legacy
{
    public class TextEntryDialog
    {
        string mTitle;
        string mText;
        bool mFinished = false;

        bool mAllowNumbers;
        bool mAllowLetters;
        bool mAllowOther;

        /// <summary>
        /// Update checks each key index i against these codes. A key is therefore accepted only
        /// when its numeric Key value equals one of these character codes.
        /// </summary>
        List<int> mValidChars = new List<int>();

        /// <summary>
        /// TextEntryDialog
        /// </summary>
        /// <param name="title">Title text of the dialog</param>
        /// <param name="allowChars">Whether or not to allow A-Z</param>
        /// <param name="allowNumbers">Whether or not to allow 0-9</param>
        /// <param name="allowOther">Whether or not to allow other punctuation</param>
        public TextEntryDialog(string title, bool allowChars, bool allowNumbers, bool allowOther)
        {
            mTitle = title;
            // null means nothing has been typed yet. Backspacing away the last character leaves ""
            // rather than null.
            mText = null;
            mAllowOther = allowOther;
            mAllowLetters = allowChars;
            mAllowNumbers = allowNumbers;

            char[] charss;
            int[] ints;
            if (allowChars)
            {
                // Both cases are listed, so both sets of codes are accepted.
                charss = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
                ints = new int[charss.Length];
                for (int i = 0; i < charss.Length; i++)
                {
                    ints[i] = (int)charss[i];
                }
                mValidChars.AddRange(ints);
            }

            if (allowNumbers)
            {
                charss = "1234567890".ToCharArray();
                ints = new int[charss.Length];
                for (int i = 0; i < charss.Length; i++)
                {
                    ints[i] = (int)charss[i];
                }
                mValidChars.AddRange(ints);
            }

            if (allowOther)
            {
                charss = "_-[]{}.,()".ToCharArray();
                ints = new int[charss.Length];
                for (int i = 0; i < charss.Length; i++)
                {
                    ints[i] = (int)charss[i];
                }
                mValidChars.AddRange(ints);
            }
        }

        public void Update(KeyboardStateRecorder controllers)
        {
            if (!mFinished)
            {
                // There is no cursor, so characters are only ever removed from the end.
                if (controllers.KeyJustPressed(SdlDotNet.Input.Key.Delete) || controllers.KeyJustPressed(SdlDotNet.Input.Key.Backspace))
                {
                    if(mText != null && mText.Length > 0)
                        mText = mText.Remove(mText.Length - 1);
                }

                // 323 matches the size of the recorder's state table. Keys first pressed in the
                // same frame are appended in ascending key-code order, not in the order they were
                // typed.
                for (int i = 0; i < 323; i++)
                {
                    if (controllers.KeyJustPressed((SdlDotNet.Input.Key)i))
                    {
                        if (mValidChars.Contains(i))
                        {
                            string str = SdlDotNet.Input.Keyboard.KeyboardCharacter((SdlDotNet.Input.Key)i);
                            
                            // ToUpper changes only letters; digits and punctuation stay as
                            // KeyboardCharacter returned them.
                            if (controllers.KeyHeld(SdlDotNet.Input.Key.LeftShift) || controllers.KeyHeld(SdlDotNet.Input.Key.RightShift))
                            {
                                str = str.ToUpper();
                            }

                            if (mText == null)
                            {
                                mText = str;
                            }
                            else
                            {
                                mText += str;
                            }
                        }
                    }
                }
            }
            // Return is checked outside the !mFinished guard. It only sets the flag, which stays
            // true until Reset.
            if (controllers.KeyJustPressed(SdlDotNet.Input.Key.Return))
                mFinished = true;
        }

        public void Draw(GraphicBox box, Drawing.BitmapFont font, Rectangle centreRect)
        {
            Draw(box, font, centreRect, new ColorF(1.0f, 1.0f, 1.0f, 1.0f));
        }

        public void Draw(GraphicBox box, Drawing.BitmapFont font, Rectangle centreRect, ColorF color)
        {
            box.Draw(centreRect, color);

            // The title is centred horizontally. With rect X 100, width 200 and title width 60, x
            // = 100 + 100 − 30 + 1 = 171.
            font.PrintString(mTitle, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mTitle) / 2 + 1, centreRect.Y + 1, Color.White, true);

            if (mText != null)
            {
                // The typed text is centred horizontally at the rectangle's vertical middle.
                font.PrintString(mText, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mText) / 2 + 1, centreRect.Y + centreRect.Height / 2 + 1, Color.White, true);
            }
        }

        public bool Finished
        {
            get { return mFinished; }
        }

        public string Result
        {
            get { return mText; }
            set { mText = value; }
        }

        public string Title { get { return mTitle; } set { mTitle = value; } }

        /// <summary>
        /// The title and the character whitelist are kept.
        /// </summary>
        public void Reset()
        {
            mText = null;
            mFinished = false;
        }
    }
}
