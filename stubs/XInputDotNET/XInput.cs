// Stand-in for XInputDotNET, the game pad device: no pad is ever connected, so GetPadState
// answers null for every player slot.
namespace XInputDotNET
{
    /// <summary>
    /// One reading of a game pad, with the raw XInput values.
    /// </summary>
    public class GamePad
    {
        public ushort wButtons;
        public byte bLeftTrigger;
        public byte bRightTrigger;
        public short sThumbLX;
        public short sThumbLY;
        public short sThumbRX;
        public short sThumbRY;
    }

    /// <summary>
    /// Reads game pads.
    /// </summary>
    public static class XInput
    {
        /// <summary>
        /// Returns the state of the pad in the given slot (0..3), or null when none is connected.
        /// </summary>
        public static GamePad GetPadState(int playerIndex)
        {
            return null;
        }
    }
}
