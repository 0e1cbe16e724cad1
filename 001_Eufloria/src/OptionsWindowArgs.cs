using Jalromex.UI;

namespace Eufloria
{
    /// <summary>
    /// Carries the options window button that was used, plus the state of a check box.
    /// </summary>
    public class OptionsWindowArgs : UiEventArgs
    {
        public OptionsWindow.OptionsWindowButton Result;
        public bool Option;

        public OptionsWindowArgs(OptionsWindow.OptionsWindowButton result)
        {
            Result = result;
        }

        public OptionsWindowArgs(OptionsWindow.OptionsWindowButton result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
}
