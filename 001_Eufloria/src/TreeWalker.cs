/*
 * Visits every node reachable from a base element depth-first, processing children before their
 * parent. A visited list stops a node shared by several parents from being processed twice in one
 * Walk, and Reset clears that list so each Walk starts fresh.
 */
using System.Collections.Generic;
using Jalromex.Core;

namespace Eufloria {
    /// <summary>
    /// Walk a DAG and perform some action on each element.
    /// </summary>
    class TreeWalker {
        private TreeElement mBaseElement;
        public TreeElement BaseElement { get { return mBaseElement; } set { mBaseElement = value; } }
		protected List<TreeElement> mVisitedElements = new List<TreeElement>();

        public TreeWalker( TreeElement baseElement ) {
            mBaseElement = baseElement;
        }

        public void Walk() { Reset(); ProcessElement( mBaseElement ); }
		public virtual void Reset() { mVisitedElements.Clear(); }
		public virtual void ProcessElement( TreeElement element ) {
			foreach( TreeElement member in element.Children ) {
				if( !mVisitedElements.Contains( member ) ) { ProcessElement( member ); }
			}
			mVisitedElements.Add( element );
        }
    }
}
