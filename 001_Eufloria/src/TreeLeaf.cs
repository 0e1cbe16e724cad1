/*
 * Leaf of a tree, drawn as a seedling unless a flower occupies it. Render cross-fades between a
 * low-detail and a full-detail seedling according to the given scale, and draws the seedling at
 * the leaf's current growth. While the colony game is still initialising, CheckExpansion snaps the
 * leaf to its full-grown length, thickness, angle and end point.
 */
using System;

using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;

namespace Eufloria
{
    class TreeLeaf : TreeElement
    {
        public Flower Flower;
        public TreeLeaf(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            // The first hinge value is random, between 0.9 and 0.95; the other two are fixed.
            SetHinge(0.9f + (float)(r.NextDouble() * 0.05f), 3.5f, 3.0f);
            CheckExpansion();
        }

        public override void Update(float time, float baseAngle, Vector3f basePosition)
        {
            base.Update(time, baseAngle, basePosition);
        }

        public override void SnapToRest()
        {
            base.SnapToRest();
        }

        public override void Render(float scale) // 0 - 1
        {
            // A leaf carrying a flower draws nothing of its own, not even base.Render.
            if (Flower != null)
                return;
            float drop_out_begin = 0.1f;

            float lod_b1_begin = 0.15f;
            float lod_b1_end = 0.2f;

            float lod_b2_end = 0.4f;


            Game.StartProfile(32, "Low LOD");
            // Growth fraction: the seedling is drawn at this size, with 1 - growth passed
            // alongside it.
            float growth = (CurrentLength / mTargetLength);
            // Low detail draws nothing at or below scale 0.1, fades in up to 0.15, stays full to
            // 0.2 and fades out by 0.4. For example, scale 0.3 gives blend1 = 1 - 0.1 / 0.2 = 0.5.
            if (scale > drop_out_begin)
            {
                float blend1 = 0.0f;
                if (scale > lod_b1_end)
                {
                    if (scale < lod_b2_end)
                    {
                        blend1 = 1.0f - (scale - lod_b1_end) / (lod_b2_end - lod_b1_end);
                    }
                    else
                    {
                        blend1 = 0.0f;
                    }
                }
                else
                {
                    blend1 = 1.0f;
                    if (scale < lod_b1_begin)
                    {
                        blend1 = (scale - drop_out_begin) / (lod_b1_begin - drop_out_begin);
                    }
                }
                if (blend1 > 0)
                {
                    Agent.DrawSeedlingLow(mTree.ParentAsteroid.Attribs,
                    growth, Start, mTree.ParentAsteroid.Owner, 0, 1 - growth,
                    1.0f, CurrentAngle + Utils.PI, blend1);
                }

            }
            Game.StopProfile();
            Game.StartProfile(33, "High LOD");
            if (scale > drop_out_begin)
            {
                // High detail fades in from 0.2 to 0.4, so at scale 0.3 blend is 0.5 and the two
                // levels cross-fade. Between 0.1 and 0.2 blend is negative, so nothing is drawn.
                drop_out_begin = 0.2f;
                lod_b2_end = 0.4f;
                float blend;
                if (scale < lod_b2_end)
                {
                    blend = (scale - drop_out_begin) / (lod_b2_end - drop_out_begin);
                }
                else
                {
                    blend = 1.0f;
                }

                if (blend > 0)
                {
                    // Enhanced trees first get a size-35 spot sprite, tinted with leaf colour 2 at
                    // half alpha times the enhancement alpha.
                    if (mTree.Enhanced)
                    {
                        ColorF en_colour = mTree.GetLeafColour(2);
                        en_colour.A = 0.5f * blend * mTree.EnhancementAlpha;
                        Game.DrawSprite(Game.TextureIndex.Spot, Start, 35, 1.0f, en_colour);
                    }
                    ColorF top = mTree.GetLeafColour(0);
                    ColorF inner = mTree.GetLeafColour(2);
                    ColorF outer = mTree.GetLeafColour(3);
                    ColorF border = mTree.GetLeafColour(4);
                    // Each colour's alpha is scaled by blend, so the full-detail seedling fades
                    // with it.
                    top.A *= blend;
                    inner.A *= blend;
                    outer.A *= blend;
                    border.A *= blend;

                    Agent.DrawSeedling(mTree.ParentAsteroid.Attribs,
                        growth, Start, mTree.ParentAsteroid.Owner,
                        0, 1 - growth, 1.0f, CurrentAngle + Utils.PI, top, inner, outer, border);
                }
            }
            Game.StopProfile();

            base.Render(scale);
        }
        #region Growth and expansion

        public override void CheckExpansion()
        {
            // Runs only while a colony game exists but is not yet initialised; otherwise only the
            // base check runs.
            if (Game.Instance.ColonyGame != null && !Game.Instance.ColonyGame.Initialised)
            {

                mGrowthTimer = mGrowthTime;
                mCurrentLength = mTargetLength;
                mCurrentThickness = mTargetThickness;
                mFinishedGrowing = true;
                mAngleOffset = mAngleOffsetTarget;
                // With a parent, the leaf's angle follows the parent's and the leaf starts at the
                // parent's end.
                if (mParent != null)
                {
                    mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
                    Start = mParent.End;
                }
                mEndPosition = Start;
                // End point is start plus length along the angle; for example, start (0, 0), angle
                // 0 and length 10 give (10, 0, 0).
                Vector3f heading = new Vector3f((float)Math.Cos(mCurrentAngle), (float)Math.Sin(mCurrentAngle), 0);
                mEndPosition = mEndPosition + heading * mCurrentLength;
            }
            base.CheckExpansion();
        }

        #endregion
    }
}
