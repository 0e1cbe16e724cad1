/*
 * A tree element drawn as a missile, with two levels of detail blended by camera scale. The
 * low-detail form shows between 0.1 and 0.4, and the full form, tinted with the tree's leaf
 * colours, shows from 0.35 upwards. The two cross-fade between 0.35 and 0.4. When a SuperSeedling
 * is assigned to Mine, nothing is drawn. CheckExpansion jumps straight to full growth while the
 * colony game exists but is not yet initialised.
 */
using System;

using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;

namespace Eufloria
{
    internal class TreeDefenseLeaf : TreeElement
    {
        /// <summary>
        /// While this is set, Render returns at once, base rendering included.
        /// </summary>
        public SuperSeedling Mine = null;

        public TreeDefenseLeaf(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness, 
            float growthTime, Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            SetHinge(0.9f + (float)(r.NextDouble() * 0.05f), 3.5f, 3.0f);
        }

        public override void Render(float scale)
        {
            if (Mine != null)
            {
                return;
            }
            float minScale = 0.1f;
            float alpha = 1.0f;
            float lowScale = 0.21f;
            float midScale = 0.35f;
            float highScale = 0.4f;

            // How far the leaf has grown, as a fraction of its target length. It is passed as the
            // missile's size and as 1 − lengthPortion.
            float lengthPortion = CurrentLength / mTargetLength;
            // Low
            Game.StartProfile(32, "Low LOD");
            // The low-detail alpha rises from 0.1 to 0.21, stays at 1 until 0.35, then falls to
            // zero at 0.4. For example, at 0.375 it is 0.5, and the high-detail alpha below is
            // also 0.5.
            if (scale > minScale)
            {
                if (scale > midScale)
                {
                    if (scale < highScale)
                    {
                        alpha = 1.0f - (scale - midScale) / (highScale - midScale);
                    }
                    else
                    {
                        alpha = 0.0f;
                    }
                }
                else
                {
                    alpha = 1.0f;
                    if (scale < lowScale)
                    {
                        alpha = (scale - minScale) / (lowScale - minScale);
                    }
                }
                if (alpha > 0.0f)
                {
                    Missile.DrawMissileLow(mTree.ParentAsteroid.Attribs, lengthPortion, Start, mTree.ParentAsteroid.Owner, 0.0f, 1.0f - lengthPortion, 1.0f, CurrentAngle + (float)Math.PI, alpha);
                }
            }
            Game.StopProfile();

            // Each level of detail is wrapped in its own profile start and stop pair.
            Game.StartProfile(33, "High LOD");
            // High
            minScale = 0.35f;
            alpha = 1.0f;
            highScale = 0.4f;
            if (scale > minScale)
            {
                if (scale < highScale)
                {
                    alpha = (scale - minScale) / (highScale - minScale);
                }
                else
                {
                    alpha = 1.0f;
                }

                if (alpha > 0.0f)
                {
                    // The five leaf colours have their alpha multiplied by the fade, so the full
                    // missile fades in on the tree's palette.
                    ColorF col0 = mTree.GetLeafColour(0);
                    ColorF col1 = mTree.GetLeafColour(1);
                    ColorF col2 = mTree.GetLeafColour(2);
                    ColorF col3 = mTree.GetLeafColour(3);
                    ColorF col4 = mTree.GetLeafColour(4);

                    col0.A *= alpha;
                    col1.A *= alpha;
                    col2.A *= alpha;
                    col3.A *= alpha;
                    col4.A *= alpha;

                    Missile.DrawMissile(mTree.ParentAsteroid.Attribs, lengthPortion, Start, mTree.ParentAsteroid.Owner, 0.0f, 1.0f - lengthPortion, 1.0f,
                        CurrentAngle + (float)Math.PI, col0, col1, col2, col3, col4);
                }
            }
            Game.StopProfile();

            base.Render(scale);
        }
        public override void CheckExpansion()
        {
            // Handle the front end
            if (Game.Instance.ColonyGame != null && !Game.Instance.ColonyGame.Initialised)
            {
                mGrowthTimer = mGrowthTime;
                mCurrentLength = mTargetLength;
                mCurrentThickness = mTargetThickness;
                mFinishedGrowing = true;
                mAngleOffset = mAngleOffsetTarget;
                if (mParent != null)
                {
                    mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
                    Start = mParent.End;
                }
                mEndPosition = Start;
                Vector3f v = new Vector3f((float)Math.Cos(mCurrentAngle), (float)Math.Sin(mCurrentAngle), 0.0f);
                mEndPosition += v * mCurrentLength;
            }
            // The base check still runs after the snap.
            base.CheckExpansion();
        }
    }
}
