/*
 * Walks a tree and collects into Result the leaf of each branch element that has one, in visiting
 * order; every element is then passed on to the base walker.
 */
using System.Collections.Generic;
using Jalromex.Maths;

namespace Eufloria
{
    class TreeWalkerLeafFinder : TreeWalker
    {
        public List<TreeLeaf> Result{ get{ return mResult; } }
        List<TreeLeaf> mResult = new List<TreeLeaf>();

        public TreeWalkerLeafFinder(TreeElement baseElement)
            : base(baseElement)
        {
        }

        public override void ProcessElement(TreeElement element)
        {
            // Only TreeBranch elements are checked for a leaf here.
            if (element is TreeBranch)
            {
                TreeBranch branch = (TreeBranch)element;
                if(branch.Leaf != null)
                {
                    mResult.Add(branch.Leaf);
                }
            }
            base.ProcessElement(element);
        }
    }
}
