/*
 * Declares an empty dialog class with only a parameterless constructor.
 */
using System.Windows.Forms;

namespace Eufloria
{
    class GameMessageDialog
    {
        
        public GameMessageDialog()
        {
        }
    }
}
