using System;
using System.Collections.Generic;

namespace Jalromex.Core
{
    /// <summary>
    /// A List whose items can be marked for removal while it is being iterated; the removals are
    /// applied later by ProcessDeferred.
    /// </summary>
    public class DeferredList<T> : List<T>
    {
        private List<T> mDeferredRemovals = new List<T>();

        /// <summary>
        /// Queues an item to be removed at the next ProcessDeferred. The list is unchanged until then.
        /// </summary>
        public void RemoveDeferred(T item)
        {
            mDeferredRemovals.Add(item);
        }

        /// <summary>
        /// Removes every queued item, then empties the queue.
        /// </summary>
        public void ProcessDeferred()
        {
            foreach (T item in mDeferredRemovals)
            {
                Remove(item);
            }
            mDeferredRemovals.Clear();
        }
    }
}
