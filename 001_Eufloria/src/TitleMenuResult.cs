/*
 * The choices a title menu can report, including quitting and play.
 */
using Jalromex.Maths;
using Jalromex;
using LuaInterface;
using System.Windows.Forms;

namespace Eufloria
{
    public enum TitleMenuResult
    {
        Nothing,
        Quit,
        ShowHelp,
        Play,
        Options,
        VersionCheck
    }
}
