/*
 * UI event arguments carrying a selection window's integer result and an optional flag.
 */
using Jalromex.UI;

namespace Eufloria
{


	public class SelectionWindowArgs : UiEventArgs
	{
		public int Result;
		public bool Option;


		public SelectionWindowArgs(int result)
		{
			Result = result;
		}


		public SelectionWindowArgs(int result, bool option)
		{
			Result = result;
			Option = option;
		}
	}
}
