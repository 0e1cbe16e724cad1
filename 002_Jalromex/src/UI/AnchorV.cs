/*
 * Vertical placement choices for a UI element: free, fill, top, bottom or centre.
 */
namespace Jalromex.UI
{
    public enum AnchorV
    {
        Free,
        Fill,
        Top,
        Bottom,
        Centre
    }
}
