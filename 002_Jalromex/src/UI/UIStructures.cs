using System;

namespace Jalromex.UI
{
    public class ButtonEventArgs : UiEventArgs
    {
        public enum Event { Pressed, Released }
        /// <summary>
        /// Public mutable field set once by the constructor; any holder can still overwrite it.
        /// </summary>
        public Event TheEvent;

        public ButtonEventArgs(Event EventType)
        {
            this.TheEvent = EventType;
        }
    }
}
