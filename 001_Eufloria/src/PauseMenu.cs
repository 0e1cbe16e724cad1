/*
 * Five empty UiEventArgs subclasses that carry no data, so receivers tell them apart only by type.
 */
using Jalromex.Core;
using Jalromex.UI;

namespace Eufloria
{
    public class PauseMenuResume : UiEventArgs { }
    public class PauseMenuOptions : UiEventArgs { }
    public class PauseMenuHelp : UiEventArgs { }
    public class PauseMenuAchieve : UiEventArgs { }
    public class PauseMenuQuit : UiEventArgs { }

}
