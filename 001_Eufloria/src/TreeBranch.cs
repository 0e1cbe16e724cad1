/*
 * Defines the growing branch element of a tree and the root that links a structure to its
 * asteroid. TreeBranch extends TreeElement. Each time it finishes growing it forks into two
 * children, lengthens, stiffens and thickens, and hands its leaf outward or gives children new
 * ones. RootNode is a singly linked chain that starts at a surface node attached to a parent
 * entity. Each node grows to a fixed length and then spawns the next, wandering on two sine
 * counters while steering toward the destination. A node created within catch distance becomes the
 * end point.
 */
using System;
using System.Drawing;
using Jalromex.Core;
using SdlDotNet.Input;
using Jalromex.Maths;


namespace Eufloria
{
    class TreeBranch : TreeElement
    {
        private TreeLeaf mLeaf;                         //!< Leaf on the branch. 

        //! Set Leaf.
        /*! \sa Leaf */
        public TreeLeaf Leaf
        {
            get { return mLeaf; }
            set { mLeaf = value; }
        }

        /// <summary>
        /// When false, AddLeaf does nothing, and children inherit the flag, so a leafless branch
        /// grows no leaves anywhere below it.
        /// </summary>
        public bool MakeLeaves = true;                   //!< True if the branch should have leaves. 

        public TreeBranch(Structure tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position, bool makeLeaves)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            MakeLeaves = makeLeaves;
            // The first hinge argument is randomised between 0.75 and 0.85.
            SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f, 0.5f, 4);
        }

        //! Action to be performed when a tree branch is finished growing (i.e. each branch end point receives new children).
        /*! \param duration The time duration until the number of branches is increased again. */
        public override void OnFinishedGrowing(float duration)
        {
            // Stops growing further stages once the branch has done MaxAge of them.
            if (Age >= MaxAge)
            {
                return;
            }

            // From the second stage on, angle, length and thickness snap to the previous targets
            // before new ones are set.
            if (Age != 0)
            {
                mAngleOffset = mAngleOffsetTarget;
                mCurrentLength = mTargetLength;
                mCurrentThickness = mTargetThickness;
            }

            Age++;

            // Forks only while fewer than two children exist, adding exactly two.
            if (Children.Count < 2)
            {
                // One child angle is positive and one negative, each of magnitude 0.2 plus a
                // random 0 to 0.4 (for example 0.35 and -0.5). dir randomly swaps which draw goes
                // to which side.
                float fan = 0.4f;
                float min = fan / 2;
                float other = 0.4f - min;

                int dir = (mRandom.Next() % 2) == 0 ? -1 : 1;
                AddBranch(-(other + (float)mRandom.NextDouble() * fan) * dir, duration);
                AddBranch((other + (float)mRandom.NextDouble() * fan) * dir, duration);
            }

            // Target length grows 30% per stage, so 30 becomes 39. The hinge gains 2 stiffness,
            // and its friction drops by 0.05 to 0.12, floored at 0.001.
            mTargetLength += mTargetLength * 0.3f;

            mHinge.Stiffness += 2;
            
            float jointFriction = mHinge.JointFriction - (0.05f + (float)mRandom.NextDouble() * 0.07f);

            if (jointFriction < 0.001f)
                jointFriction = 0.001f;
            mHinge.JointFriction = jointFriction;

            mTargetThickness += Globals.Structures.OnGrowthThickness;

            SetGrowthTime(duration);
        }
        
        
        //! Method to add a branch.
        /*! The method appends a single branch onto the end of a tree branch.
         *  \param branchAngle The angle offset / curvature of the branch.
         *  \param growthTime Time until the branch is grown.
         */
        protected void AddBranch(float branchAngle, float growthTime)
        {
            // Child length is an integer from 15 to 39. The child starts at this branch's end,
            // inherits the current thickness and leaf flag, and can grow one stage fewer, never
            // below zero.
            float length = mRandom.Next(15, 40);
            TreeBranch branch = new TreeBranch(mTree, mRandom, branchAngle, length, mCurrentThickness, growthTime, End, MakeLeaves);
            AddChild(branch);
            int maxAge = MaxAge - 1;
            if (maxAge < 0)
            {
                maxAge = 0;
            }
            branch.MaxAge = maxAge;

            // The leaf moves outward. An existing leaf goes to the first child, which bends
            // gradually, and the second child, finding none, gets a new leaf grown over half the
            // growth time. With no leaf here, both children get new ones.
            if (MakeLeaves)
            {
                if (Leaf != null)
                {
                    branch.Leaf = Leaf;
                    Leaf = null;
                    branch.GradualBend = true;
                }
                else
                {
                    branch.AddLeaf(0.0f, growthTime / 2);       // Put in a leaf node after this branch node
                    branch.GradualBend = false;
                }
            }
        }



        //! Method to add a leaf to the current tree branch end point.
        /*! 
         *  \param angle The angle curvature of the leaf.
         *  \param growthTime The time until the leaf is grown.
         */
        public void AddLeaf(float angle, float growthTime)
        {
            // New leaves are 20 by 20, placed at the branch end, with this branch as their parent.
            if (MakeLeaves)
            {
                TreeLeaf leaf = new TreeLeaf(mTree, mRandom, angle, 20.0f, 20.0f, growthTime, End);
                leaf.Parent = this;
                Leaf = leaf;
            }
        }
        
        //! Method to update the (angle) position of the branch and its associated leaf.
        /*!
         *  \param time The time interval to change the position.
         *  \param baseAngle The base angle from which the branch is resting upon.
         *  \param basePosition The base position from which the branch is resting upon.
         */
        protected override void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
        {
            // The leaf is updated from the same base angle and position before the child branches.
            if (Leaf != null)
            {
                Leaf.Update(time, baseAngle, basePosition);
            }
            base.UpdateChildren(time, baseAngle, basePosition);
        }

        //! Renders the branches of the tree and the attached leaves
        /*!
         *  \param scale The scale of the tree.
         */
        public override void Render(float scale)
        {
            // Not drawn below zoom 0.1. Between 0.1 and 0.25 alpha rises linearly, so 0.175 gives
            // 0.5.
            float limit0 = 0.1f;
            if (scale < limit0)
            {
                return;
            }

            Game.StartProfile(0, "calculate alpha");

            float limit1 = 0.25f;
            float alpha = 1.0f;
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


            // The end colour uses the worst health of this branch and its children, and the start
            // colour the worst of this branch and its parent. Badness adds to red and takes from
            // green and blue, clamped to 0..1, so badness 0.3 turns (0.2, 0.8, 0.2) into (0.5,
            // 0.5, 0).
            float badness = BadHealth;
            foreach (TreeElement branch in mChildren)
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



            // Below zoom 0.5 a plain line at half thickness is drawn. Above that, a tapered line
            // runs from the parent's thickness to this one's, both times 5.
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

            if (Leaf != null)
            {
                Leaf.Render(scale);
            }

            Game.StopProfile();

            base.Render(scale);
        }
        
        public override void CheckExpansion()
        {
            // While the colony game exists but is not yet initialised, growth, angle and the leaf
            // are completed instantly, so trees placed during setup start fully formed.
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
        
        /// <summary>
        /// The leaf is snapped to rest along with the branch.
        /// </summary>
        public override void SnapToRest()
        {
            base.SnapToRest();
            if (mLeaf != null)
            {
                mLeaf.SnapToRest();
            }
        }
    }

    /// <summary>
    /// One node of a root chain. The surface node has no RootNode parent and is fixed relative to a
    /// parent entity. Every other node sits mLength along Angle from its parent's position.
    /// </summary>
    class RootNode
    {
        private GameEntity mParentEntity;
        private float mAngleFromParent;

        private RootNode mParent;
        private RootNode mChild;

        private float mLength;
        public float Angle;

        /// <summary>
        /// SineCounter drives the angle's wander, and on the surface node it also times TryEnter
        /// through SurfaceNodeUpdate. SineCounter2 varies how fast SineCounter advances down the
        /// chain.
        /// </summary>
        public float SineCounter = 0;
        public float SineCounterSpeed = 0.2f;

        public float SineCounter2 = 0;
        public float SineCounterSpeed2 = 0.9f;

        public float Radius;

        private Vector3f mPosition;

        /// <summary>
        /// Statics shared by every root. Nodes grow to 20 units, a node created within 50 units of
        /// the destination becomes the end point, and each surface-node constructor overwrites the
        /// speed from Globals.
        /// </summary>
        private static float mMaxLength = 20;
        private static float mDestinationCatchDistance = 50;
        private static float mGrowthSpeed = 20;

        /// <summary>
        /// Shared scratch buffer for Render, holding up to 1028 node positions. It is refilled from
        /// index 0 whenever a surface node renders, so roots are collected one at a time.
        /// </summary>
        private static Vector3f[] mDrawArray = new Vector3f[1028];
        private static int mDrawIndex;
        private int mOwner = 0;

        private State mState;
        /// <summary>
        /// Growing while a node extends toward mMaxLength, Parent once it has a child, and EndPoint
        /// for the final node near the destination.
        /// </summary>
        private enum State
        {
            Growing = 0,
            Parent
            , EndPoint,
        }

        private const float GateDuration = 2.0f;
        private const int MaxRootLength = 1028;     //!< Maximum length of the root.

        public bool IsSurfaceNode
        {
            get
            {
                return (mParent == null);
            }
        }

        public bool IsEndPoint
        {
            get
            {
                return (mState == State.EndPoint);
            }
        }

        public RootNode Child
        {
            get
            {
                return mChild;
            }
        }

        public int Owner
        {
            get
            {
                return mOwner;
            }
            set
            {
                mOwner = value;
            }
        }

        /// <summary>
        /// Only the surface node can pass. Once its counter exceeds 2 it resets to 0 and returns
        /// true, so passes are at least 2 seconds of SurfaceNodeUpdate time apart.
        /// </summary>
        public bool TryEnter()
        {
            if (mParent != null)
            {
                return false;
            }

            if (SineCounter > GateDuration)
            {
                SineCounter = 0;
                return true;
            }

            return false;
        }
        
        public void UpdateSurfaceNodePos()
        {
            if (mParentEntity != null)
            {
                Vector3f pos = mParentEntity.Position + new Vector3f(mAngleFromParent) * mLength;
                mPosition = pos;
            }
        }

        /// <summary>
        /// Creates the surface node at length units from the parent entity along angle. Radius
        /// records the straight distance to the destination, and the counters and speeds are
        /// randomised. The first child toward the destination is created at once.
        /// </summary>
        public RootNode(GameEntity parentEntity, float angle, float length, Vector3f destination, int owner)
        {
            mParentEntity = parentEntity;
            Vector3f pos = parentEntity.Position + new Vector3f(angle) * length;

            mGrowthSpeed = Globals.Structures.RootSpeed;
            mPosition = pos;
            mAngleFromParent = angle;
            mLength = length;

            Vector3f dest = destination - pos;
            Radius = dest.Length;
            Angle = dest.Direction;
            SineCounterSpeed = 0.03f + (float)(Game.GameRandom.NextDouble() * 0.3f);
            SineCounterSpeed2 = 0.2f + (float)(Game.GameRandom.NextDouble() * 0.6f);

            SineCounter = (float)(Math.PI * 2.0 * Game.GameRandom.NextDouble());
            SineCounter2 = (float)(Math.PI * 2.0 * Game.GameRandom.NextDouble());

            Angle += (float)Math.Sin(SineCounter) * SineCounter2 * 0.1f;

            mChild = new RootNode(this, destination);
        }


        /// <summary>
        /// Child nodes start at the parent's position with zero length. They inherit the owner and
        /// Radius, the surface node's original distance to the destination.
        /// </summary>
        public RootNode(RootNode parent, Vector3f destination)
        {
            mOwner = parent.Owner;
            mPosition = parent.Position;
            mParent = parent;

            Radius = parent.Radius;
            Vector3f dest = destination - parent.Position;

            float l = dest.Length;

            // Within 50 units the node becomes the end point. It keeps the parent's angle and
            // spawns nothing further.
            if (l < mDestinationCatchDistance)
            {
                mState = State.EndPoint;
                float a = dest.Direction;
                Angle = parent.Angle;              
                return;
            }
            else
            {
                float a = dest.Direction;
                Angle = parent.Angle;


                SineCounterSpeed = parent.SineCounterSpeed;
                SineCounterSpeed2 = parent.SineCounterSpeed2;

                // Both counters advance from the parent's values and wrap past 2 pi. SineCounter's
                // step is raised or lowered by the sine of SineCounter2, so the wiggle speeds up
                // and slows down along the root.
                SineCounter2 = parent.SineCounter2 + parent.SineCounterSpeed2;
                if (SineCounter2 > (float)(Math.PI * 2.0))
                {
                    SineCounter2 -= (float)(Math.PI * 2.0);
                }
                SineCounter = parent.SineCounter + parent.SineCounterSpeed + (float)Math.Sin(SineCounter2) * parent.SineCounterSpeed;
                if (SineCounter > (float)(Math.PI * 2.0))
                {
                    SineCounter -= (float)(Math.PI * 2.0);
                }

                // The angle wanders by up to 0.4 radians, then steers toward the destination.
                // catchFactor is 1 at the start and end and 0.2 halfway (l / Radius = 0.5 gives 1
                // - 1 * 0.8), so the root wanders most mid-way and homes in near both ends.
                Angle += (float)Math.Sin(SineCounter) * (0.4f);

                const float DestAngleChange = 0.8f;
                float catchFactor = 1 - (float)Math.Sin((1 - (l / Radius)) * Math.PI) * DestAngleChange;
                Angle += Utils.AngularDifference(a, Angle) * catchFactor;
            }
        }



        /// <summary>
        /// Grows the remaining chain instantly. Each non-end node takes full length and a new
        /// child, recursing until a child lands within catch distance, and any existing child is
        /// replaced.
        /// </summary>
        public void AutoGrow(Vector3f destination)
        {
            if (mState != State.EndPoint)
            {
                mState = State.Parent;
                if (mParent != null)
                {
                    mLength = mMaxLength;
                    mPosition = mParent.Position + new Vector3f(Angle) * mLength;
                }
                else
                {
                    UpdateSurfaceNodePos();
                }
                mChild = new RootNode(this, destination);
                mChild.AutoGrow(destination);
            }
        }

        /// <summary>
        /// Returns true while any node is still growing. The surface node follows its parent
        /// entity, and a childless node extends at mGrowthSpeed until it passes mMaxLength, then
        /// clamps and spawns the next node. The end point keeps extending to full length without
        /// counting as growing.
        /// </summary>
        public bool Update(float time, Vector3f destination)
        {
            if (mState != State.EndPoint)
            {
                mState = State.Parent;
                if (mParent != null)
                {
                    if (mChild == null)
                    {
                        mState = State.Growing;
                        mLength += time * mGrowthSpeed;
                        mPosition = mParent.Position + new Vector3f(Angle) * mLength;
                        if (mLength > mMaxLength)
                        {
                            mLength = mMaxLength;
                            mChild = new RootNode(this, destination);
                        }
                    }
                    else
                    {
                        mState = State.Parent;
                    }
                }
                else
                {
                    if (mParentEntity != null)
                    {
                        Vector3f pos = mParentEntity.Position + new Vector3f(mAngleFromParent) * mLength;
                        mPosition = pos;
                    }
                }
            }
            else
            {
                if (mLength < mMaxLength)
                {
                    mLength += time * mGrowthSpeed;
                    mPosition = mParent.Position + new Vector3f(Angle) * mLength;
                }
            }

            // complete turns false when this node is growing or any descendant reports growth. The
            // owner is pushed down the chain on each call.
            bool complete = mState != State.Growing;

            if (mChild != null)
            {
                mChild.Owner = mOwner;
                if (mChild.Update(time, destination))
                {
                    complete = false;
                }
            }

            return !complete;
        }

        
        /// <summary>
        /// Collects positions from the surface node down into the shared array. The last node then
        /// draws the whole root, passing one less than the number collected and its own length
        /// fraction so the tip can show partial growth.
        /// </summary>
        public void Render(ColorF col)
        {
            if (mParent == null)
            {
                mDrawIndex = 0;
            }
            mDrawArray[mDrawIndex] = mPosition;
            mDrawIndex++;
            if (mChild != null)
            {
                mChild.Render(col);
            }
            else
            {
                Game.DrawRoot(Game.TextureIndex.Point, mDrawArray, mDrawIndex - 1, col, mLength / mMaxLength, 15f);
            }
        }

        public Vector3f Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                mPosition = value;
            }
        }

        /// <summary>
        /// Moves every node in the chain by the same offset.
        /// </summary>
        public void Move(Vector3f offset)
        {
            mPosition += offset;
            if (mChild != null)
            {
                mChild.Move(offset);
            }
        }

        /// <summary>
        /// Advances the counter that TryEnter checks.
        /// </summary>
        public void SurfaceNodeUpdate(float time)
        {
            SineCounter += time;
        }

        
    }
}
