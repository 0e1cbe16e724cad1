using SdlDotNet.Input;

namespace Jalromex.Input
{
	/// <summary>
	/// Represents the state of a keyboard.
	/// </summary>
	public class KeyboardStateRecorder
	{
		private KeyboardState mCurrentKeyboardState = new SdlDotNet.Input.KeyboardState(true);
		/// <summary>
		/// Two frames of key state, current and previous, for 323 key codes. Key values at or above
		/// 323 index out of range.
		/// </summary>
		private bool[,] mStates = new bool[2, 323];
		private int mCurrentState = 0;
		private int mPreviousState = 1;
		
		public KeyboardStateRecorder()
		{
		}
		
		/// <summary>
		/// Clears both frames, so no key reads as held or just pressed until the next Update.
		/// </summary>
		public void FlushData() {
			for(int i = 0; i < 323; i++) {
				mStates[0, i] = false;
				mStates[1, i] = false;
			}
		}
		
		/// <summary>
		/// Updates the state of the keyboard.
		/// </summary>
		public void Update()
		{
			mCurrentKeyboardState.Update();
			
			// Flips which row is current, so the previous frame's data is kept without copying it.
			mCurrentState = (mCurrentState == 0 ? 1 : 0);
			mPreviousState = (mCurrentState == 0 ? 1 : 0);
			
			for(int i = 0; i < 323; i++)
			{
				mStates[mCurrentState, i] = mCurrentKeyboardState[(SdlDotNet.Input.Key)i];
			}
		}
		
		/// <summary>
		/// Gets a reference to wether or not a button is held.
		/// </summary>
		/// <param name="key"> The button to check</param>
		/// <returns> Returns wether or not a button is held</returns>
		public bool KeyHeld(SdlDotNet.Input.Key key)
		{
			return mStates[mCurrentState, (int)key];
		}
		
		/// <summary>
		/// Gets a reference to wether or not a button was just pressed down this frame.
		/// </summary>
		/// <param name="key"> The button to check</param>
		/// <returns> Returns wether or not a button was just pressed down this frame.</returns>
		public bool KeyJustPressed(SdlDotNet.Input.Key key)
		{
			// True only on the first frame the key is down. It needs Update once per frame to
			// work.
			return (mStates[mCurrentState, (int)key] && !mStates[mPreviousState, (int)key]);
		}
		
		/// <summary>
		/// Gets a reference to wether or not a button was just released this frame.
		/// </summary>
		/// <param name="key"> The button to check</param>
		/// <returns> Returns wether or not a button was just released this frame.</returns>
		public bool KeyJustReleased(SdlDotNet.Input.Key key)
		{
			return (!mStates[mCurrentState, (int)key] && mStates[mPreviousState, (int)key]);
		}
	}
}
