/*
 * Walks a tree and grows a 2D box around every element's start and end points, each padded by 50
 * units on all sides; the box is read from Result after the walk. The first element processed
 * overwrites whatever the box held before. Reset re-arms that first-element step, so a new walk
 * starts fresh.
 */
using System;
using Jalromex.Maths;

namespace Eufloria
{
    class TreeWalkerBoundingBoxFinder : TreeWalker
    {
        public BoundingBox2D Result
        {
            get { return mResult; }
        }
        BoundingBox2D mResult = new BoundingBox2D();

        bool mFirstResult = true;

        public TreeWalkerBoundingBoxFinder(TreeElement baseElement)
            : base(baseElement)
        {
        }

        public override void Reset()
        {
            base.Reset();
            mFirstResult = true;
        }

        public override void ProcessElement(TreeElement element)
        {
            // A first element running from (0,0) to (100,20) gives mins of (-50,-50) and maxs of
            // (150,70).
            float w = 50;
            if (mFirstResult)
            {
                Vector2f mins = mResult.Mins;
                Vector2f maxs = mResult.Maxs;
                mins.X = element.Start.X - w;
                mins.X = Math.Min(mins.X, element.End.X - w);
                maxs.X = element.Start.X + w;
                maxs.X = Math.Max(maxs.X, element.End.X + w);

                mins.Y = element.Start.Y - w;
                mins.Y = Math.Min(mins.Y, element.End.Y - w);
                maxs.Y = element.Start.Y + w;
                maxs.Y = Math.Max(maxs.Y, element.End.Y + w);

                mResult.Mins = mins;
                mResult.Maxs = maxs;
            }
            else
            {
                // Later elements only widen the box and never shrink it.
                Vector2f mins = mResult.Mins;
                Vector2f maxs = mResult.Maxs;
                mins.X = Math.Min(mins.X, element.Start.X - w);
                mins.X = Math.Min(mins.X, element.End.X - w);
                maxs.X = Math.Max(maxs.X, element.Start.X + w);
                maxs.X = Math.Max(maxs.X, element.End.X + w);

                mins.Y = Math.Min(mins.Y, element.Start.Y - w);
                mins.Y = Math.Min(mins.Y, element.End.Y - w);
                maxs.Y = Math.Max(maxs.Y, element.Start.Y + w);
                maxs.Y = Math.Max(maxs.Y, element.End.Y + w);

                mResult.Mins = mins; 
                mResult.Maxs = maxs;
            }
            mFirstResult = false;
            base.ProcessElement(element);
        }
    }
}
