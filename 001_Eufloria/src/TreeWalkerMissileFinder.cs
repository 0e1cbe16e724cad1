/*
 * Walks a tree from a base element and collects the leaf of every defence branch that has one.
 */
using System.Collections.Generic;

using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;

namespace Eufloria
{
    class TreeWalkerMissileFinder : TreeWalker
    {
        public List<TreeDefenseLeaf> Result
        {
            get
            {
                return mResult;
            }
        }
        /// <summary>
        /// Never cleared here, so a second walk with the same instance adds to the earlier results.
        /// </summary>
        List<TreeDefenseLeaf> mResult = new List<TreeDefenseLeaf>();

        public TreeWalkerMissileFinder(TreeElement baseElement)
            : base(baseElement)
        {

        }
        public override void ProcessElement(TreeElement element)
        {
            if (element is TreeBranchDefense)
            {
                TreeBranchDefense defense = element as TreeBranchDefense;
                if (defense.Leaf != null)
                    mResult.Add(defense.Leaf);
            }
            // Base processing still runs for every element.
            base.ProcessElement(element);
        }
    }
}
