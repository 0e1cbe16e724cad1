/*
 * Lists the stages a path request can be in, with NotFound as zero and default.
 */
using System.Runtime.CompilerServices;

namespace Jalromex.AI
{
	public enum PathStatus
    {
        NotFound=0,
        Created,
        Pending,
        Processing,
        CompletedSuccess,
        CompletedFailure
    }
}
