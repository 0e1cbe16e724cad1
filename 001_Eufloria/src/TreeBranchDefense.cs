/*
 * Defines the branch element used by defence trees and the stalk they grow from. Growth follows
 * the same fork, lengthen and stiffen cycle as an ordinary branch. It takes its thickness step
 * from the defence settings and always attaches TreeDefenseLeaf leaves. TreeBaseStalkDefense is
 * the first element of the tree. It fixes its initial growth time at 5 seconds and refreshes
 * mGrowthTime before each later stage.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class TreeBranchDefense : TreeElement
    {
        private TreeDefenseLeaf mLeaf = null;
        public TreeDefenseLeaf Leaf
        {
            get { return mLeaf; }
            set { mLeaf = value; }
        }

        public bool MakeLeaves = true;

        public TreeBranchDefense(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f, 0.5f, 4);
        }

        /// <summary>
        /// Stops after MaxAge stages. Unlike the plain branch, only length and thickness snap to
        /// their targets here, not the angle offset.
        /// </summary>
        public override void OnFinishedGrowing(float nextDuration)
        {
            if (Age >= MaxAge)
            {
                return;
            }

            if (Age != 0)
            {
                mCurrentLength    = mTargetLength;
                mCurrentThickness = mTargetThickness;
            }

            Age++;
            if (Children.Count < 2)
            {
                float fan = 0.4f;
                float min = fan / 2;
                float other = 0.4f - min;

                // Two children are added only while fewer than two exist, one on each side at 0.2
                // to 0.6 radians, with dir swapping which random draw lands on which side.
                int dir = (mRandom.Next() % 2) == 0 ? -1 : 1;
                AddBranch(-(other + (float)mRandom.NextDouble() * fan) * dir, nextDuration);
                AddBranch((other + (float)mRandom.NextDouble() * fan) * dir, nextDuration);
            }


            // Length target grows 30% per stage, the hinge gains 2 stiffness and friction drops by
            // 0.05 to 0.12, floored at 0.001.
            mTargetLength += mTargetLength * 0.3f;
            
            mHinge.Stiffness += 2;


            float jointFriction = mHinge.JointFriction - (0.05f + (float)mRandom.NextDouble() * 0.07f);

            if (jointFriction < 0.001f)
                jointFriction = 0.001f;
            mHinge.JointFriction = jointFriction;

            // The thickness step comes from the defence settings.
            mTargetThickness += Globals.StructuresDefense.OnGrowthThickness;

            SetGrowthTime(nextDuration);
        }

        /// <summary>
        /// Child length is an integer from 15 to 39, and the child can grow one stage fewer. The
        /// existing leaf moves to the first child. A child finding no leaf gets a new 20 by 20
        /// defence leaf grown over the full growth time.
        /// </summary>
        protected void AddBranch(float branchAngle, float growthTime)
        {
            float length = mRandom.Next(15, 40);
            TreeBranchDefense branch =
                    new TreeBranchDefense(mTree, mRandom, branchAngle, length,
                            mCurrentThickness, growthTime, End);
            AddChild(branch);
            int maxAge = MaxAge - 1;
            if (maxAge < 0)
            {
                maxAge = 0;
            }
            branch.MaxAge = maxAge;

            if (mLeaf != null)
            {
                branch.Leaf = mLeaf;
                mLeaf = null;
                branch.GradualBend = true;
            }
            else
            {
                branch.Leaf = new TreeDefenseLeaf(mTree, mRandom, 0.0f,
                        20.0f, 20.0f, growthTime, End);
                branch.GradualBend = false;
            }
        }
        protected override void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            // The leaf is updated before the child branches.
            if (mLeaf != null)
            {
                mLeaf.Update(time, baseAngle, basePosition);
            }
            base.UpdateChildren(time, baseAngle, basePosition);
        }




        public override void Render(float scale)
        {
            // Not drawn below zoom 0.1, and alpha fades in linearly up to zoom 0.25.
            float limit0 = 0.1f;
            if (scale < limit0)
            {
                return;
            }

            Game.StartProfile(0, "calculate alpha");

            float limit1 = 0.25f;
            float alpha  = 1.0f;
            if (scale < limit1)
            {
                alpha = (scale - limit0) / (limit1 - limit0);
            }
            else
            {
                alpha = 1;
            }

            float prevThickness = CurrentThickness;
            if (mParent != null)
            {
                prevThickness = mParent.CurrentThickness;
            }

            Game.StopProfile();

            Game.StartProfile(1, "draw lines");


            // Badness reddens the colours, using the worst of this branch and its children for the
            // end and of this branch and its parent for the start, clamped to 0..1.
            float badness = BadHealth;
            foreach(TreeElement branch in mChildren)
            {
                badness = Math.Max(badness, branch.BadHealth);
            }

            float prevBadness = BadHealth;
            if (Parent != null)
            {
                prevBadness = Math.Max(prevBadness, Parent.BadHealth);
            }

            ColorF prevColour;
            if (Parent != null)
                prevColour = Parent.RealColour;
            else
                prevColour = RealColour;
            prevColour.R = Math.Min(prevColour.R + prevBadness, 1.0f);
            prevColour.G = Math.Max(prevColour.G - prevBadness, 0.0f);
            prevColour.B = Math.Max(prevColour.B - prevBadness, 0.0f);
            prevColour.A = alpha;


            ColorF curColour = RealColour;
            curColour.R = Math.Min(curColour.R + badness, 1.0f);
            curColour.G = Math.Max(curColour.G - badness, 0.0f);
            curColour.B = Math.Max(curColour.B - badness, 0.0f);
            curColour.A = alpha;



            // A plain half-thickness line below zoom 0.5, otherwise a tapered line from the
            // parent's thickness to this one's, times 5.
            if (scale < 0.5)
            {
                Game.DrawLine(Start, End, prevColour, curColour, CurrentThickness / 2);
            }
            else
            {
                Game.DrawLineTest(Start, End, prevColour, curColour, prevThickness * 5, CurrentThickness * 5);
            }

            Game.StopProfile();
            Game.StartProfile(2, "draw leaves");

            if (mLeaf != null)
            {
                mLeaf.Render(scale);
            }

            Game.StopProfile();
            base.Render(scale);
        }
        

        public override void CheckExpansion()
        {
            // Before the colony game is initialised, growth, angle and leaf are completed
            // instantly.
            if ((Game.Instance.ColonyGame != null) && !Game.Instance.ColonyGame.Initialised)
            {
                mGrowthTimer = mGrowthTime;
                mCurrentLength = mTargetLength;
                mCurrentThickness = mTargetThickness;
                mFinishedGrowing = true;
                mAngleOffset = mAngleOffsetTarget;
                if (mParent != null)
                {
                    mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
                }

                if (mLeaf != null)
                {
                    mLeaf.CheckExpansion();
                }
            }

            base.CheckExpansion();
        }
        

        public override void SnapToRest()
        {
            base.SnapToRest();
            if (mLeaf != null)
            {
                mLeaf.SnapToRest();
            }
        }
    }

    //! A stem that a structure within an asteroid grows from.
    class TreeBaseStalkDefense : TreeBranchDefense
    {
        /// <summary>
        /// The growthTime argument is not passed on; the base always receives 5 seconds.
        /// </summary>
        public TreeBaseStalkDefense(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness,
                             float growthTime, Vector3f position) : base(tree, r, angleOffset, targetLength, targetThickness, 5.0f, position)
        {
        }

        public override void OnFinishedGrowing(float nextDuration)
        {

            // Set before the base's age check, so it updates even when the stalk has reached
            // MaxAge and the base returns early.
            mGrowthTime = nextDuration;

            base.OnFinishedGrowing(nextDuration);
            
        }
    }
}
