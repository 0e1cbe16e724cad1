/*
 * Kinds of UI messages, from window dragging and closing to opening and saving files.
 */
using Jalromex.Drawing;

namespace Jalromex.UI
{
	public enum MessageType
    {
        None,
        WindowDragStart,
        WindowDragEnd,
        Close,
        Hide,
        User,
        OnResize,
        OpenFile,
		SaveFile,
    }
}
