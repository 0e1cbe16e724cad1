/*
 * Message types for a window: VarDirWindowArgs carries an integer result and a flag that stays
 * false with the one-argument constructor, and VarDirWindowSaveArgs carries a filename.
 */
using Jalromex.UI;
using Jalromex.Core;

namespace Eufloria
{
    public class VarDirWindowArgs : UiEventArgs
    {
        public int Result;
        public bool Option;
        public VarDirWindowArgs(int result)
        {
            Result = result;
        }
        public VarDirWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
    public class VarDirWindowSaveArgs : UiEventArgs
    {
        public string Filename;
        public VarDirWindowSaveArgs(string filename)
        {
            Filename = filename;
        }
    }
}
