using System;
using Jalromex.Input;

namespace Jalromex.UI
{
    //The base to all EventArgs!
    public class UiEventArgs : EventArgs
    {
        /// <summary>
        /// Null until WithDestinationWidget is called; nothing in these classes sets it otherwise.
        /// </summary>
        public Widget DestinationWidget
        {
            get { return mDestinationWidget; }
        }
        /// <summary>
        /// Mutates this instance and returns it, so calls can be chained onto a constructor, e.g.
        /// new CloseEventArgs().WithDestinationWidget(w).
        /// </summary>
        public UiEventArgs WithDestinationWidget(Widget dest) { mDestinationWidget = dest; return this; }

        private Widget mDestinationWidget = null;
    }

	// moving the window
	public class WindowDragStartEventArgs : UiEventArgs { }
	public class WindowDragEndEventArgs : UiEventArgs { }

    // EARGS - pass this around when you want to call Close() on a widget
    public class CloseEventArgs : UiEventArgs { }
    // EARGS : hide
    public class HideEventArgs : UiEventArgs { }

    //The base to all mouse arguments
    public class OnMouseEventArgs : UiEventArgs
    {
        /// <summary>
        /// A snapshot handed in at construction, so handlers see the mouse as it was when the event
        /// was raised.
        /// </summary>
        public MouseStateSlice State; //The state of the mouse at the time of the event
        public OnMouseEventArgs(MouseStateSlice state)
        {
            State = state;
        }
    }

    public class OnMouseEnterArgs : OnMouseEventArgs { public OnMouseEnterArgs(MouseStateSlice state) : base(state) { } }
    public class OnMouseExitArgs : OnMouseEventArgs { public OnMouseExitArgs(MouseStateSlice state) : base(state) { } }
    public class OnMouseMoveArgs : OnMouseEventArgs { public OnMouseMoveArgs(MouseStateSlice state) : base(state) { } }
    public class OnMouseClickArgs : OnMouseEventArgs { public OnMouseClickArgs(MouseStateSlice state) : base(state) { } }
    public class OnMouseReleaseArgs : OnMouseEventArgs { public OnMouseReleaseArgs(MouseStateSlice state) : base(state) { } }
    public class OnMouseWheelArgs : OnMouseEventArgs { public OnMouseWheelArgs(MouseStateSlice state) : base(state) { } }

    //The meat of our (window) event arguments.
    public class OnResizeEventArgs : UiEventArgs 
	{
	}

    //The meat of our FileDialog event arguments.
    public class FileDialogFinish : UiEventArgs
    {
    }
    /// <summary>
    /// Filename stays null until WithFilename is called.
    /// </summary>
    public class FileDialogSelect : UiEventArgs
    {
        string mFilename;
        public string Filename { get { return mFilename; } }
        /// <summary>
        /// Like WithDestinationWidget, this sets the field on this instance and returns it for
        /// chaining.
        /// </summary>
        public FileDialogSelect WithFilename(string filename) { mFilename = filename; return this; }
    }

    public class UiSoundEventArgs : UiEventArgs
    {
        string mFilename;
        public string Filename { get { return mFilename; } }
        /// <summary>
        /// Sets the filename in place and returns this, so it can be chained with
        /// WithDestinationWidget.
        /// </summary>
        public UiSoundEventArgs WithFilename(string filename) { mFilename = filename; return this; }
    }
}
