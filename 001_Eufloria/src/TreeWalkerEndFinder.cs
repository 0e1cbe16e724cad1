using System.Collections.Generic;
using Jalromex.Core;

namespace Eufloria {
    /// <summary>
    /// Find all the terminating nodes in a tree.
    /// Nodes with no children.
    /// </summary>
    class TreeWalkerEndFinder : TreeWalker {
        public List<TreeElement> Result { get { return mResult; } }
        private List<TreeElement> mResult = new List<TreeElement>();

        public TreeWalkerEndFinder( TreeElement baseElement ) : base( baseElement ) { }

        /// <summary>
        /// A leaf is recorded before the base walk marks it visited. The visited check one level up
        /// keeps it from being added twice.
        /// </summary>
        public override void ProcessElement( TreeElement element ) {
            if ( element.Children.Count == 0 ) { mResult.Add( element ); }
            base.ProcessElement( element );
        }
    }
}
