/*
 * Branch at the base of a tree. It is built with a fixed growth time of 5, and each time a growth
 * phase finishes it takes the next duration as its growth time.
 */
using System;

using Jalromex;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Eufloria
{
    class TreeBaseStalk : TreeBranch
    {
        public TreeBaseStalk(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position, bool leaves)
            : base(tree, r, angleOffset, targetLength, targetThickness, 5, position, leaves)
        {}
        public override void OnFinishedGrowing(float nextDuration)
        {
            mGrowthTime = nextDuration;
            base.OnFinishedGrowing(nextDuration);
        }
    }
}
