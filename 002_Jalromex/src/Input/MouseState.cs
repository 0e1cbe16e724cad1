/*
 * One mouse reading: position, the three buttons and wheel movement up or down.
 */
namespace Jalromex.Input
{
    public struct MouseState
    {
        public int X;
        public int Y;
        public bool LButtonDown;
        public bool MButtonDown;
        public bool RButtonDown;
        public bool WheelDown;
        public bool WheelUp;
    }
}
