using System;
using System.Reflection;
using Jalromex.Input;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The keyboard and mouse recorders. Each frame runs the recorder's own Update, which reads
    /// SDL (nothing is down under Xvfb), and then sets the keys and buttons held this frame by
    /// reflection, since SDL's state cannot be faked.
    /// </summary>
    [Collection("GL")]
    public class EngineInputTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        KeyboardStateRecorder mKeys = new KeyboardStateRecorder();
        MouseStateRecorder mMouse = new MouseStateRecorder();

        void Frame(bool left, params Key[] keysDown)
        {
            mKeys.Update();
            bool[,] keys = (bool[,])typeof(KeyboardStateRecorder).GetField("mStates", Private).GetValue(mKeys);
            int current = (int)typeof(KeyboardStateRecorder).GetField("mCurrentState", Private).GetValue(mKeys);
            foreach (Key key in keysDown)
                keys[current, (int)key] = true;

            mMouse.Update();
            FieldInfo field = typeof(MouseStateRecorder).GetField("mState", Private);
            MouseStateSlice state = (MouseStateSlice)field.GetValue(mMouse);
            state.Current.LButtonDown = left;
            field.SetValue(mMouse, state);
        }

        [Fact]
        public void KeysAndButtonsAreJustPressedOnTheirFirstFrameDownAndJustReleasedOnTheFirstUp()
        {
            Frame(true, Key.A);
            Assert.True(mKeys.KeyJustPressed(Key.A) && mKeys.KeyHeld(Key.A));
            Assert.True(mMouse.LButtonJustPressed && mMouse.LButtonHeld);

            Frame(true, Key.A);
            Assert.True(mKeys.KeyHeld(Key.A) && !mKeys.KeyJustPressed(Key.A));
            Assert.True(mMouse.LButtonHeld && !mMouse.LButtonJustPressed);

            Frame(false);
            Assert.True(mKeys.KeyJustReleased(Key.A) && !mKeys.KeyHeld(Key.A));
            Assert.True(mMouse.LButtonJustReleased && !mMouse.LButtonHeld);
            Assert.False(mKeys.KeyJustPressed(Key.D) || mKeys.KeyJustReleased(Key.D));
        }

        [Fact]
        public void AWheelNotchOutlivesTheFrameUntilItIsReadOnce()
        {
            // The notch comes as an SDL button event, handed on here as SDL would.
            object notch = Activator.CreateInstance(typeof(MouseButtonEventArgs), Private, null, new object[] { MouseButton.WheelUp, true }, null);
            typeof(MouseStateRecorder).GetMethod("MouseButtonDown", Private).Invoke(mMouse, new object[] { null, notch });

            Frame(false);
            Assert.False(mMouse.WheelDown);
            Assert.True(mMouse.WheelUp);
            Assert.False(mMouse.WheelUp);
        }
    }
}
