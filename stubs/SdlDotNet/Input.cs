// Replacement for SdlDotNet.Input (SdlDotNet 6.1 API) over SDL 1.2 through DllImport: key codes,
// keyboard state and names, mouse position and buttons, and the input event arguments.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SdlDotNet.Input
{
    /// <summary>
    /// SDL 1.2 key codes (SDLKey). Only the keys the program names are named here; every other
    /// code from 0 to 322 is still a valid Key value.
    /// </summary>
    public enum Key
    {
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Minus = 45,
        Equals = 61,
        BackQuote = 96,
        A = 97,
        D = 100,
        F = 102,
        R = 114,
        S = 115,
        T = 116,
        W = 119,
        Delete = 127,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F9 = 290,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Undo = 322
    }

    /// <summary>
    /// SDL 1.2 mouse button numbers.
    /// </summary>
    public enum MouseButton
    {
        PrimaryButton = 1,
        MiddleButton = 2,
        SecondaryButton = 3,
        WheelUp = 4,
        WheelDown = 5
    }

    public static class Keyboard
    {
        /// <summary>
        /// SDL's name for the key, e.g. "a", "space", "[+]".
        /// </summary>
        public static string KeyboardCharacter(Key key)
        {
            return Sdl.SDL_GetKeyName((int)key);
        }

        /// <summary>
        /// When on, key-down events carry the typed character (KeyboardEventArgs.UnicodeCharacter).
        /// </summary>
        public static bool UnicodeEnabled
        {
            set { Sdl.SDL_EnableUNICODE(value ? 1 : 0); }
        }
    }

    /// <summary>
    /// A snapshot of which keys are down, taken by Update from SDL's key state.
    /// </summary>
    public class KeyboardState
    {
        private byte[] mKeys = new byte[0];

        public KeyboardState(bool update)
        {
            if (update)
                Update();
        }

        public void Update()
        {
            int count;
            IntPtr keys = Sdl.SDL_GetKeyState(out count);
            if (mKeys.Length != count)
                mKeys = new byte[count];
            Marshal.Copy(keys, mKeys, 0, count);
        }

        public bool this[Key key]
        {
            get
            {
                int index = (int)key;
                return index >= 0 && index < mKeys.Length && mKeys[index] != 0;
            }
        }
    }

    public class KeyboardEventArgs : EventArgs
    {
        private char mUnicodeCharacter;

        internal KeyboardEventArgs(char unicodeCharacter)
        {
            mUnicodeCharacter = unicodeCharacter;
        }

        /// <summary>
        /// The character typed, on key-down with Keyboard.UnicodeEnabled; otherwise '\0'.
        /// </summary>
        public char UnicodeCharacter { get { return mUnicodeCharacter; } }
    }

    public static class Mouse
    {
        /// <summary>
        /// The pointer's position in the window; setting it moves the pointer.
        /// </summary>
        public static Point MousePosition
        {
            get
            {
                int x, y;
                Sdl.SDL_GetMouseState(out x, out y);
                return new Point(x, y);
            }
            set { Sdl.SDL_WarpMouse((ushort)value.X, (ushort)value.Y); }
        }

        public static bool IsButtonPressed(MouseButton button)
        {
            int x, y;
            return (Sdl.SDL_GetMouseState(out x, out y) & (1 << ((int)button - 1))) != 0;
        }
    }

    public class MouseButtonEventArgs : EventArgs
    {
        private MouseButton mButton;
        private bool mButtonPressed;

        internal MouseButtonEventArgs(MouseButton button, bool buttonPressed)
        {
            mButton = button;
            mButtonPressed = buttonPressed;
        }

        public MouseButton Button { get { return mButton; } }

        /// <summary>
        /// True for a press, false for a release.
        /// </summary>
        public bool ButtonPressed { get { return mButtonPressed; } }
    }
}
