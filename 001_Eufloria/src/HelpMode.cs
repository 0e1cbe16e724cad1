/*
 * Declares a type with no state and a constructor that does nothing.
 */
namespace Eufloria
{
    class HelpMode
    {
        public HelpMode()
        {
        }
    }
}
