/*
 * Models a tree of jointed segments, each with a base, angle, length and thickness that grow
 * linearly over a set time. Update runs top-down: each segment computes its angle, optionally
 * through a Hinge, derives its end point, then passes that end and angle to its children as their
 * base. External forces gather in a per-segment vector between updates. Each Update reads and then
 * clears that vector, so forces must be applied again every frame. A share of each child's force
 * is passed up to its parent for the parent's next update. Subclasses hook in through
 * OnFinishedGrowing, Render and CheckExpansion.
 */
using System;
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class TreeElement
    {
        protected Random mRandom;
        private int mDepth;
        private int mAge;
        private int mMaximumAge;
        protected Structure mTree;
        protected TreeElement mParent;
        protected List<TreeElement> mChildren = new List<TreeElement>();
        protected bool mInitialGrowth;
        /// <summary>
        /// Final bend relative to the parent's angle; mAngleOffset approaches it gradually while
        /// mInitialGrowth is set, otherwise it equals it at once.
        /// </summary>
        protected float mAngleOffsetTarget;
        protected float mAngleOffset;
        protected float mCurrentAngle;
        protected float mStartLength;
        protected float mCurrentLength;
        protected float mTargetLength;
        protected float mGrowthRateLength;
        protected float mStartThickness = 0.1f;
        protected float mCurrentThickness = 0.1f;
        protected float mTargetThickness;
        protected float mGrowthRateThickness;
        /// <summary>
        /// Time elapsed since the last SetGrowthTime, summed from Update's time steps; growth stops
        /// once it reaches mGrowthTime.
        /// </summary>
        protected float mGrowthTimer;
        protected float mGrowthTime;
        /// <summary>
        /// Game-clock time at which growth restarted; SnapToRest uses it instead of mGrowthTimer to
        /// compute progress directly.
        /// </summary>
        protected float mStartGrowthTime;
        protected bool mFinishedGrowing;
        private bool mAutoExpand = false;
        /// <summary>
        /// Slow-moving damage level inherited from the parent, whereas mHealthHit is a spike set by
        /// HitBy that decays each update.
        /// </summary>
        private float mBadHealth = 0;
        protected float mHealthHit;
        protected Hinge mHinge;
        private Vector3f mBasePosition = new Vector3f();
        protected Vector3f mEndPosition = new Vector3f();
        private ColorF mColour = new ColorF(0, 0, 0, 1);
        private ColorF mRealColour = new ColorF(0, 0, 0, 1);
        /// <summary>
        /// Force accumulated since the last Update; it is consumed by AngleUpdate and the wind
        /// step, then zeroed.
        /// </summary>
        private Vector3f mExternalForce = new Vector3f();

        public int Depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }

        public int Age
        {
            get { return mAge; }
            set { mAge = value; }
        }

        public int MaxAge
        {
            get { return mMaximumAge; }
            set { mMaximumAge = value; }
        }

        public TreeElement Parent
        {
            get { return mParent; }
            // The parent must be non-null here because its angle is read immediately to place this
            // segment.
            set
            {
                mParent = value;
                mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
            }
        }

        public List<TreeElement> Children
        {
            get { return mChildren; }
        }

        public bool GradualBend
        {
            set { mInitialGrowth = value; }
        }

        public float AngleOffset
        {
            get { return mAngleOffset; }
        }

        public float CurrentAngle
        {
            get { return mCurrentAngle; }
            set { mCurrentAngle = value; }
        }

        public float CurrentLength
        {
            get { return mCurrentLength; }
            set { mCurrentLength = value; }
        }

        public float CurrentThickness
        {
            get { return mCurrentThickness; }
        }

        public Vector3f Start
        {
            get { return mBasePosition; }
            set { mBasePosition = value; }
        }

        public Vector3f End
        {
            get { return mEndPosition; }
        }

        public bool FinishedGrowing
        {
            get { return mFinishedGrowing; }
        }

        public bool AutoExpand
        {
            get { return mAutoExpand; }
            set { mAutoExpand = value; }
        }

        public float HealthProportion
        {
            get { return mBadHealth; }
            set { mBadHealth = value; }
        }

        /// <summary>
        /// Reports whichever is worse, the inherited damage or the recent hit spike.
        /// </summary>
        public float BadHealth 
        {
            get { return Math.Max(mBadHealth, mHealthHit); } 
        }

        public ColorF Colour
        {
            get { return mColour; }
            set { mColour = value; }
        }

        public ColorF RealColour
        {
            get { return mRealColour; }
            set { mRealColour = value; }
        }
       
        public TreeElement(Structure tree, Random random, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
        {
            mTree = tree;
            mRandom = random;
            mTargetLength = targetLength;
            mTargetThickness = targetThickness;
            mAngleOffsetTarget = angleOffset;
            mAngleOffset = 0;
            SetGrowthTime(growthTime);
            // This comes after SetGrowthTime because that call clears the flag; new segments
            // therefore bend gradually by default.
            mInitialGrowth = true;
            mEndPosition = mBasePosition = position;
        }

        /// <summary>
        /// Restarts growth from the current length and thickness over the previous duration, with
        /// bending applied at once.
        /// </summary>
        public void ResetGrowthTime()
        {
            mInitialGrowth = false;
            SetGrowthTime(mGrowthTime);
        }

        /// <summary>
        /// Rates are the remaining distance divided by the duration. For example, current length
        /// 10, target 30 and time 4 give 5 per time unit. The duration must be positive for finite
        /// rates.
        /// </summary>
        public void SetGrowthTime(float growthTime)
        {
            if (Game.Instance.ColonyGame != null)
            {
                mStartGrowthTime = (float)Game.Instance.ColonyGame.GameTime();
            }
            else
            {
                mStartGrowthTime = 0;
            }
            mStartLength = mCurrentLength;
            mStartThickness = mCurrentThickness;
            // Clearing the flag means every regrow snaps the angle offset to its target; callers
            // wanting gradual bending must set GradualBend afterwards.
            mInitialGrowth = false;
            mFinishedGrowing = false;
            mGrowthTime = growthTime;
            mGrowthTimer = 0;
            mGrowthRateLength = (mTargetLength - mCurrentLength) / growthTime;
            mGrowthRateThickness = (mTargetThickness - mCurrentThickness) / growthTime;
        }

        public void SetHinge(float friction, float angleLimit)
        {
            SetHinge(friction, angleLimit, 0);
        }

        public void SetHinge(float friction, float angleLimit, float stiffness)
        {
            if (stiffness > 0)
            {
                mHinge = new Hinge(friction, angleLimit, stiffness);
            }
            else
            {
                mHinge = new Hinge(friction, angleLimit);
            }
        }

        public virtual void Update(float time, float baseAngle, Vector3f basePosition)
        {
            if (mTree != null && mTree.ParentAsteroid.OnScreen)
            {
                if (Parent != null)
                {
                    // A hit spreads up the tree: the parent's hit value only rises, by 30% of the
                    // gap; child 1 and parent 0 give the parent 0.3.
                    Parent.mHealthHit = Math.Max(Parent.mHealthHit, Parent.mHealthHit + (mHealthHit - Parent.mHealthHit) * 0.3f);
                    mBadHealth += (Parent.mBadHealth - mBadHealth) * 0.01f;
                    
                    mColour += (Parent.mColour - mColour) * 0.08f;
                    mRealColour += (Parent.mRealColour - mRealColour) * 0.2f;
                }
               
               
                // The hit decays by 10% per update, but only while the asteroid is on screen.
                mHealthHit *= 0.9f;
                mRealColour += (mColour - mRealColour) * 0.05f;
            }

            mBasePosition = basePosition;
            mGrowthTimer += time;

            if (mGrowthTimer < mGrowthTime)
            {
                LengthUpdate(time);
                ThicknessUpdate(time);
            }
            else
            {
                // OnFinishedGrowing fires once, on the first update past the growth time, and only
                // if AutoExpand is set.
                if (!mFinishedGrowing)
                {
                    mFinishedGrowing = true;
                    if (mAutoExpand)
                    {
                        OnFinishedGrowing(mGrowthTime);
                    }
                }
                else
                {
                    mFinishedGrowing = true;
                }
            }

            // The angle must be updated before the end point is computed, and the end point before
            // the children, which take it as their base.
            AngleUpdate(time, baseAngle, basePosition);
            mEndPosition = mBasePosition;
            Vector3f d = new Vector3f((float)Math.Cos(mCurrentAngle), (float)Math.Sin(mCurrentAngle), 0);
            mEndPosition += d * mCurrentLength;

            //Resolve any excessive wind force:
            if (mParent != null && mHinge != null && mExternalForce.LengthSquared > 0.0001f)
            {
                Vector3f excessForceDir = mExternalForce;
                excessForceDir.Normalize();
                float strength = (float)Math.Abs(excessForceDir.DotProduct(d));
                Vector3f forceAdd = mExternalForce * strength;

                mParent.AddForce(forceAdd * mHinge.JointFriction, false);
            }

            mExternalForce.X = 0;
            mExternalForce.Y = 0;
            mExternalForce.Z = 0;

            // Children receive this segment's end and angle, so each child's base follows the
            // parent's tip.
            UpdateChildren(time, mCurrentAngle, mEndPosition);
        }

        private void ThicknessUpdate(float time)
        {
            // The clamp only caps overshoot above the target; the timer check in Update is what
            // stops a negative rate.
            mCurrentThickness += mGrowthRateThickness * time;
            if (mCurrentThickness > mTargetThickness)
            {
                mCurrentThickness = mTargetThickness;
            }
        }

        private void LengthUpdate(float time)
        {
            mCurrentLength += mGrowthRateLength * time;
            if (mCurrentLength > mTargetLength)
            {
                mCurrentLength = mTargetLength;
            }
        }

        protected virtual void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            foreach (TreeElement child in mChildren)
            {
                child.Update(time, baseAngle, basePosition);
            }
        }

        private void AngleUpdate(float time, float baseAngle, Vector3f basePosition)
        {
            if (mInitialGrowth)
            {
                // Offset grows linearly with elapsed time; a target of 0.6 at time 1 of 4 gives
                // 0.15.
                mAngleOffset = mAngleOffsetTarget * (Math.Min(mGrowthTimer, mGrowthTime) / mGrowthTime);
            }
            else
            {
                mAngleOffset = mAngleOffsetTarget;
            }
            if (mHinge != null)
            {
                float torque = 0;
                // Torque is the z component of the force crossed with the segment vector, so a
                // force along the segment produces none.
                Vector3f tempExternalForce = mExternalForce;
                if (tempExternalForce.LengthSquared > 0.0001f)
                {
                    Vector3f z = new Vector3f(0, 0, 0);
                    z.X += (float)Math.Cos(mCurrentAngle) * mCurrentLength;
                    z.Y += (float)Math.Sin(mCurrentAngle) * mCurrentLength;
                    torque = tempExternalForce.X * z.Y - tempExternalForce.Y * z.X;
                }
                // The hinge writes the new angle through the ref argument; without a hinge the
                // segment stays rigidly at the base angle plus its offset.
                mHinge.Update(time, baseAngle, mAngleOffset, ref mCurrentAngle, basePosition, torque);
            }
            else
            {
                mCurrentAngle = baseAngle + mAngleOffset;
            }
        }

        /// <summary>
        /// SetForce replaces the accumulated force and AddForce adds to it; recursive applies the
        /// same vector to every descendant.
        /// </summary>
        public void SetForce(Vector3f force, bool recursive)
        {
            mExternalForce = force;
            if (recursive)
            {
                foreach (TreeElement child in mChildren)
                {
                    child.SetForce(force, recursive);
                }
            }
        }

        public void AddForce(Vector3f force, bool recursive)
        {
            mExternalForce += force;
            if (recursive)
            {
                foreach (TreeElement child in mChildren)
                {
                    child.AddForce(force, recursive);
                }
            }
        }

        public void AddChild(TreeElement element)
        {
            // Parent is set first so the child's angle is derived from this segment; Depth is set
            // only on the added element, not on its existing descendants.
            element.Parent = this;
            element.Depth = mDepth + 1;
            mChildren.Add(element);
        }

        public virtual void OnFinishedGrowing(float nextDuration)
        {
         
        }

        /// <summary>
        /// Draws only the children; subclasses draw themselves and then call this.
        /// </summary>
        public virtual void Render(float scale)
        {
            for (int i = 0, n = mChildren.Count; i < n; i++)
            {
                mChildren[i].Render(scale);
            }
        }

        /// <summary>
        /// Post-order: descendants expand before this segment, and the hook runs regardless of
        /// AutoExpand.
        /// </summary>
        public void Expand(float nextDuration)
        {
            foreach (TreeElement child in mChildren)
            {
                child.Expand(nextDuration);
            }
            OnFinishedGrowing(nextDuration);
        }

        public virtual void CheckExpansion()
        {
            foreach (TreeElement child in mChildren)
            {
                child.CheckExpansion();
            }
        }

        public void HitBy(GameEntity entity)
        {
            // The pushing force points from the tip toward the entity, and the same vector is
            // applied to the whole subtree.
            Vector3f dist = (entity.Position - End);
            dist.Normalize();
            AddForce(dist * 3, true);
            mHealthHit = 1f;
            if (entity.OnScreen && entity.IsVisible())
            {
                for (int i = 0; i < 3; i++)
                {
                    // Particles fly away from the entity at speeds from 10 to 70. Each particle
                    // uses two faction colour shades chosen from 2 to 4.
                    Vector3f v = dist * -(10 + (float)Game.GameRandom.NextDouble() * 60);
                    Vector3f p = End;
                    GameEntity.CGame.Particle(ParticleType.Wing, p, v,
                        ColonyGame.GetFactionColour(mTree.ParentAsteroid.Owner, Game.GameRandom.Next(2, 5)),
                        ColonyGame.GetFactionColour(mTree.ParentAsteroid.Owner, Game.GameRandom.Next(2, 5))
                    );
                }

            }

        }

        /// <summary>
        /// Places the segment where its growth would be at the current game time, with the hinge at
        /// rest. For example, start length 10, target 30 and 2 of 4 time units elapsed give a
        /// length of 20. Recursing after this segment's end is set lets each child take the fresh
        /// end as its base.
        /// </summary>
        public virtual void SnapToRest()
        {
            if (mParent != null)
            {
                mBasePosition = mParent.End;
                mCurrentAngle = mParent.CurrentAngle + mAngleOffset;
            }
            else
            {
                mCurrentAngle = mTree.Angle + mAngleOffset;
            }
            float growthProgress = Math.Min(((float)Game.Instance.ColonyGame.GameTime() - mStartGrowthTime) / mGrowthTime, 1);
            mCurrentLength = mStartLength + (mTargetLength - mStartLength) * growthProgress;
            mEndPosition = mBasePosition;
            Vector3f d = new Vector3f((float)Math.Cos(mCurrentAngle), (float)Math.Sin(mCurrentAngle), 0);
            mEndPosition = mEndPosition + d * mCurrentLength;
            mCurrentThickness = mStartThickness + (mTargetThickness - mStartThickness) * growthProgress;
            if (mHinge != null)
            {
                mHinge.SetToRest();
            }
            foreach (TreeElement child in mChildren)
            {
                child.SnapToRest();
            }
        }
    }
}
