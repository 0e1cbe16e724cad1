/*
 * Queues the Unicode character of each key-down event and hands the characters out first in, first
 * out through Read, which returns false when the queue is empty.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Input;
using SdlDotNet.Core;

namespace Jalromex.Input
{
	class KeyboardUnicodeListener
	{
		List<char> mInput = new List<char>();

		public KeyboardUnicodeListener()
		{
			Keyboard.UnicodeEnabled = true;

			Events.KeyboardDown += new EventHandler<KeyboardEventArgs>(OnKeyboardDown);
		}

		private void OnKeyboardDown(object sender, KeyboardEventArgs args)
		{
			mInput.Add(args.UnicodeCharacter);
		}

		public bool Read(ref char result)
		{
			if (mInput.Count == 0)
				return false;

			result = mInput[0];
			mInput.RemoveAt(0);
			return true;
		}
	}
}
