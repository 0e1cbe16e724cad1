/*
 * Grows a single grass blade as a tree segment that carries one leaf at its tip. When the root
 * stalk first finishes growing with AutoExpand set, it splits once: it adds a second stalk segment
 * at its end and moves the leaf onto it. That second segment grows from zero length to the root's
 * length at constant thickness. Rendering fades the blade out as the scale rises, and the whole
 * blade, leaf included, is skipped at or above a fixed scale. The base is built with no Structure,
 * so the health and colour blending in TreeElement.Update never runs for these segments.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class GrassStalk : TreeElement
    {
        int mOwner;

        public GrassStalk(Grass grass,
            float initialAngle, float normalAngle, float targetLength, float targetThickness, float growthTime, Vector3f position, Attributes attribs, Asteroid asteroid, int owner)
            : base(null, new Random(), normalAngle, targetLength, targetThickness, growthTime, position)
        {
            mOwner = owner;
            // Stiffness 4 is positive, so the hinge is built with the stiffness overload; friction
            // varies per stalk between 0.75 and 0.85.
            SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f, 0.5f, 4f);
            
            // The angle offset is set straight to its target so that AddChild's Parent setter
            // places the leaf relative to the final bend. ResetGrowthTime then turns off gradual
            // bending so the offset stays fixed.
            mCurrentAngle = initialAngle;
            mAngleOffset = normalAngle;
            ResetGrowthTime();
            // A null grass gives a bare segment; OnFinishedGrowing relies on this to build the
            // second segment without a new leaf.
            if (grass != null)
            {
                AddChild(new GrassLeaf(grass, GrassLeaf.Type.Body, initialAngle, 0, 30f, 10, 20, End, attribs, asteroid, owner));
                AutoExpand = true;
            }
        }

        public override void OnFinishedGrowing(float duration)
        {
            // Only the root splits: the new stalk gets Depth 1 from AddChild, so when its own hook
            // runs it does nothing. Clearing AutoExpand afterwards stops a second split.
            if (Depth == 0)
            {
                SetGrowthTime(duration);
                // The new segment starts at length zero and targets the root's current length, so
                // over the duration it doubles the blade. Restarting the root's timer gives it
                // zero length growth once it has reached its target.
                GrassStalk stalk = new GrassStalk(null, mCurrentAngle, 0, mCurrentLength, mCurrentThickness, mGrowthTime, End, null, null, mOwner);
                // Children[0] is the leaf; AddChild re-parents it and sets its depth before the
                // root's child list is cleared.
                stalk.AddChild(Children[0]);
                Children.Clear();
                // The thickness is overwritten and its rate zeroed after the constructor computed
                // a rate from the default 0.1, so the new segment keeps the root's thickness.
                stalk.mCurrentThickness = CurrentThickness;
                stalk.mGrowthRateThickness = 0;
                AddChild(stalk);
                AutoExpand = false;
            }
        }

        public override void Render(float scale)
        {
            float volumeScaleStart = 0.25f;
            float volumeScaleEnd = 0.4f;
            // Alpha is 1 up to scale 0.25, then falls linearly to 0 at 0.4; for example, scale
            // 0.325 gives 1 - 0.075/0.15 = 0.5.
            if (scale < volumeScaleEnd)
            {
                float a = 0;
                if (scale > volumeScaleStart)
                {
                    a = (1 - ((scale - volumeScaleStart) / (volumeScaleEnd - volumeScaleStart)));
                }
                else
                {
                    a = 1;
                }
                Game.DrawLine(Start, End, new ColorF(0, 0, 0, a), CurrentThickness);
                base.Render(scale);
            }
        }    
    }
}
