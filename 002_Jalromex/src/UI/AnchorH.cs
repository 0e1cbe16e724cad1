/*
 * Horizontal placement choices for a UI element: free, fill, left, right or centre.
 */
namespace Jalromex.UI
{
    public enum AnchorH
    {
        Free,
        Fill,
        Left,
        Right,
        Centre
    }
}
