/*
 * Carries an integer result and a boolean option on a UI event; the one-argument constructor
 * leaves Option false.
 */
using Jalromex.UI;

namespace Eufloria
{
    public class GraphWindowArgs : UiEventArgs
    {
        public int Result;
        public bool Option;

        public GraphWindowArgs(int result)
        {
            Result = result;
        }

        public GraphWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
}
