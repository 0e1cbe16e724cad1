/*
 * Provides the abstract base for trees that grow on an asteroid. A structure sits at a polar
 * position on its parent and first grows a root from a surface node; then it ages through levels
 * up to MaxLevel while its branch tree (Base) expands. Update drives this once per frame. It fixes
 * the world position on the first frame, fades the beacon and enhancement alphas, prunes super
 * seedlings and grows the root until it finishes, capturing a barren asteroid. After that it ages,
 * levels up, pulses colour and updates or freezes the tree by zoom and visibility. Subclasses
 * supply CreateGrowth and DestroyGrowth and may override timing, damage and flower behaviour.
 * AttackedBy lowers energy and calls Destroy once it drops below zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    abstract class Structure : GameEntity
    {
        #region Fields

        /// <summary>
        /// Level cap. LevelUp raises mLevel up to this value and then runs one final expansion.
        /// </summary>
        public const int MaxLevel = 4;

        private Asteroid mParentAsteroid;
        private TreeElement mBaseStalk;
        protected float mAngle;
        private float mBeaconAlpha;
        /// <summary>
        /// X holds the angle relative to the asteroid and Y the asteroid radius. The first Update
        /// uses them to place the structure.
        /// </summary>
        protected Vector3f mPolarCoords;
        protected int mLevel;
        /// <summary>
        /// Set after the one extra expansion at MaxLevel, so that expansion and its recording
        /// happen only once.
        /// </summary>
        private bool mFinishedLevellingUp;
        /// <summary>
        /// mAge is time within the current level, mAgeSum is the banked total of finished level
        /// durations, and mNextLevelAge is the duration of the current level.
        /// </summary>
        protected float mAge;
        protected float mAgeSum;
        protected float mNextLevelAge;
        protected RootNode mSurfaceNode;
        protected int mSeed;

        private Flower mEnhancingFlower;
        protected bool mEnhanced;
        private float mEnhancementAlpha;
               

        /// <summary>
        /// A deferred list, so entries can be queued for removal while Update enumerates it and
        /// dropped afterwards by ProcessDeferred.
        /// </summary>
        protected Jalromex.Core.DeferredList<SuperSeedling> mSuperSeedlings = new Jalromex.Core.DeferredList<SuperSeedling>();

        protected System.Random r = Game.GameRandom;

        /// <summary>
        /// Tracks whether the tree was updated in detail last frame, so entering or leaving view
        /// triggers OnEnteredScreen or SnapToRest once per transition.
        /// </summary>
        private bool mBaseWasOnScreen = true;
        /// <summary>
        /// True until the root has finished growing. While it is set the structure does not age or
        /// level up.
        /// </summary>
        private bool mRootGrowing = true;
        private bool mFirstFrame = true;

        /// <summary>
        /// Heartbeat pulse: the timer wraps every mHeartbeatTime seconds, and the counter then runs
        /// from 0 to pi to drive a sine-shaped colour pulse.
        /// </summary>
        private float mHeartbeatTimer;
        private float mHeartbeatCounter;
        private float mHeartbeatTime = 3.0f;

        /// <summary>
        /// Frames left before the bounding box is recomputed from the tree.
        /// </summary>
        private int mBoundingBoxCalculationTimer;

        #endregion

        #region Construction

        public Structure(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
        {
            // A random period of 3 to 4 seconds and a random start phase keep structures from
            // pulsing in step.
            mHeartbeatTime = 3.0f + (float)Game.GameRandom.NextDouble() * 1.0f;
            mHeartbeatTimer = (float)(mHeartbeatTime * Game.GameRandom.NextDouble());
            Position = position;
            mOwner = owner;
            // The seed comes from the level random source rather than the game one.
            mSeed = Game.LevelRandom.Next();
            Activate(parent.Attribs);
            mType = GameEntity.EntityType.Structure;
            mSelectable = true;
            mMinSelectableZoom = 0.1f;
            mMaxSelectableZoom = 7.0f;
            mParentAsteroid = parent;
            // The world angle is the asteroid's current rotation plus the relative angle. The
            // relative angle is kept in mPolarCoords so the first Update can recompute both
            // position and angle.
            mAngle = angle + mParentAsteroid.Rotation;
            mPolarCoords = new Vector3f(angle, mParentAsteroid.Radius, 0.0f);
            // CreateGrowth runs before mSurfaceNode and mRadius are assigned, so growth code
            // reached from here sees them unset.
            CreateGrowth();
            mSurfaceNode = SurfaceNode;
            mRadius = 50.0f;
        }

        #endregion

        #region Properties

        public float Angle
        {
            get { return mAngle; }
            set { mAngle = value; }
        }

        public TreeElement Base
        {
            get { return mBaseStalk; }
            set { mBaseStalk = value; }
        }

        public float BeaconAlpha
        {
            get { return mBeaconAlpha; }
            set { mBeaconAlpha = value; }
        }

        /// <summary>
        /// Total time grown across levels. AgeProportion divides it by the sum of the four level
        /// times, so with every level at 10 and 25 seconds grown it is 25 / 40 = 0.625.
        /// </summary>
        public float TotalAge { get { return mAge + mAgeSum; } }
        protected virtual float MaxTotalAge 
        {
            get { return Globals.Structures.LevelTime1 + Globals.Structures.LevelTime2 + Globals.Structures.LevelTime3 + Globals.Structures.LevelTime4; }
        }
        public float AgeProportion { get { return TotalAge / MaxTotalAge; } }

        protected static TreeWalkerBoundingBoxFinder mBoundingBoxFinder = new TreeWalkerBoundingBoxFinder(null);


        public RootNode SurfaceNode { get { return mSurfaceNode; } }

        /// <summary>
        /// Five leaf colours, one per faction shade, eased toward the owner's colours while the
        /// tree is on screen.
        /// </summary>
        ColorF[] mLeafColours = new ColorF[] { new ColorF(0, 0, 0, 0), new ColorF(0, 0, 0, 0), new ColorF(0, 0, 0, 0), new ColorF(0, 0, 0, 0), new ColorF(0, 0, 0, 0) };

        internal Flower EnhancingFlower
        {
            get { return mEnhancingFlower; }
            set { mEnhancingFlower = value; }
        }
        public bool Enhanced
        {
            get { return mEnhanced; }
            set { mEnhanced = value; }
        }
        public float EnhancementAlpha
        {
            get { return mEnhancementAlpha; }
            set { mEnhancementAlpha = value; }
        }


        #endregion

        #region Structure Operations

        protected abstract void CreateGrowth();
        protected abstract void DestroyGrowth();
        public virtual void SetFlowerProbability(float probability)
        {
            // null op
        }

        public virtual SuperSeedling AddFlower()
        {
            return null;
        }

        /// <summary>
        /// Returns the first tracked super seedling, or null when none remain.
        /// </summary>
        public SuperSeedling GetSuperSeedling()
        {
            if(mSuperSeedlings.Count > 0)
            {
                return mSuperSeedlings[0];
            }
            return null;
        }
        #endregion
        #region GameEntity Functions
        public bool IsRootStillGrowing { get { return mRootGrowing; } }

        /// <summary>
        /// index must be 0 to 4.
        /// </summary>
        public ColorF GetLeafColour(int index)
        {
            return mLeafColours[index];
        }

        protected override void SetEnergy()
        {
            // The energy attribute raised to HealthPower blends between MinHealth and MaxHealth.
            // With a positive power, energy 0 gives MinHealth and energy 1 gives MaxHealth. Max
            // and current energy start equal.
            mMaxEnergy = mCurrentEnergy = Globals.Structures.MinHealth + (float)Math.Pow(mAttributes.Energy, Globals.Structures.HealthPower) * (Globals.Structures.MaxHealth - Globals.Structures.MinHealth);
        }

        protected override void CalculateBoundingBox()
        {
            // Before any box exists, the base calculation creates one. After that the tree box is
            // recomputed only when the countdown hits zero, then re-armed to 100-199 frames, which
            // spreads out the cost of walking the tree.
            if (mBoundingBox == null)
            {
                base.CalculateBoundingBox();
                return;
            }
            if (mBoundingBoxCalculationTimer == 0)
            {
                ResizeToTreeBoundingBox();
                mBoundingBoxCalculationTimer = Game.GameRandom.Next(100, 200);
            }
            --mBoundingBoxCalculationTimer;
        }

        /// <summary>
        /// Called every frame-the fun things
        /// </summary>
        /// <param name="time"></param>
        public override void Update(float time)
        {
            // Runs once. The box from construction is dropped, and position and angle are
            // recomputed from the asteroid's rotation at this moment.
            if (mFirstFrame)
            {
                mFirstFrame = false;
                mBoundingBox = null;    // don't use the thing created in the constructor - it's wrong because the tree isn't created yet!
                UpdateSpatialPartition();
                Vector3f v = mParentAsteroid.Position;
                float mTheta = mParentAsteroid.Rotation + mPolarCoords.X;
                v.X += (float)(Math.Cos(mTheta) * mPolarCoords.Y);
                v.Y += (float)(Math.Sin(mTheta) * mPolarCoords.Y);
                Position = v;
                mAngle = mTheta;
            }
            // The beacon fades in at 0.1 per second up to 0.5, taking five seconds from zero.
            if (mBeaconAlpha < 0.5f)
            {
                mBeaconAlpha += time * 0.1f;
                if (mBeaconAlpha > 0.5f)
                    mBeaconAlpha = 0.5f;
            }

            #region Enhanced
            if (mEnhancingFlower != null)
            {
                // Moves 1% of the remaining gap per frame, toward 1 while a flower enhances the
                // structure and toward 0 otherwise. The rate depends on frame count, not elapsed
                // time.
                mEnhancementAlpha += (1.0f - mEnhancementAlpha) * 0.01f;
            }
            else
            {
                mEnhancementAlpha += (0.0f - mEnhancementAlpha) * 0.01f;
            }
            #endregion

            // rationalise super seedling set
            foreach(SuperSeedling s in mSuperSeedlings)
            {
                // Seedlings no longer on the tree are queued and removed after the loop.
                if (!s.IsOnTree())
                    mSuperSeedlings.RemoveDeferred(s);
            }
            mSuperSeedlings.ProcessDeferred();

            // A missing or inactive flower is cleared here and Enhanced is turned off. The alpha
            // fade above sees the change on the next frame.
            if (mEnhancingFlower == null || !mEnhancingFlower.Active)
            {
                mEnhancingFlower = null;
                mEnhanced = false;
            }

            

            // Visibility is rebuilt each frame from the parent asteroid's mask.
            ResetVisibility();
            AddVisibilityMask(mParentAsteroid.VisibilityMask);
            if(mSurfaceNode != null)
                mSurfaceNode.Owner = Owner;


            // Root phase: the surface node's Update returns true while any node is still growing.
            // Without a surface node the phase ends at once.
            if (mRootGrowing)
            {
                bool bIsBarren = mParentAsteroid.IsBarren();
                mRootGrowing = false;
                if (mSurfaceNode != null)
                {
                    mRootGrowing = mSurfaceNode.Update(time, mParentAsteroid.Position);
                }
                if (!mRootGrowing)
                {
                    // When the root finishes on a barren asteroid owned by another side, the
                    // asteroid passes to this structure's owner and plays the capture effect
                    // against the previous owner.
                    if (bIsBarren && mParentAsteroid.Owner != mOwner)
                    {
                        int mPrevOwner = mParentAsteroid.Owner;
                        mParentAsteroid.ChangeOwner(mOwner);
                        mParentAsteroid.PerformCaptureFanfare(mPrevOwner);
                    }
                }
            }
            else
            {
                // Age accumulates only until it passes the current level's duration. LevelUp then
                // resets mAge to 0 and sets the next duration.
                if (mAge <= mNextLevelAge)
                {
                    mAge += time;
                    if (mAge > mNextLevelAge)
                        LevelUp();
                }

                // HealthProportion is the fraction of energy lost, so 30 of 100 left gives 0.7.
                Base.HealthProportion = 1.0f - mCurrentEnergy / mMaxEnergy;

                // heartbeat
                if (OnScreen)
                {
                    // Each period the counter restarts at 0 and rises at 10 per second to pi. The
                    // sine weight therefore goes 0 to 1 to 0 over about 0.31 seconds, nudging the
                    // colour toward the faction colour.
                    mHeartbeatTimer += time;
                    if (mHeartbeatTimer > mHeartbeatTime)
                    {
                        mHeartbeatTimer -= mHeartbeatTime;
                        mHeartbeatCounter = 0.0f;
                    }
                    if (mHeartbeatCounter < Utils.PI)
                    {
                        mHeartbeatCounter += time * 10;
                        if (mHeartbeatCounter > Utils.PI)
                            mHeartbeatCounter = Utils.PI;
                    }
                    // Without a surface node, the structure's own owner gives the colour.
                    Base.RealColour += (ColonyGame.GetFactionColour(mSurfaceNode != null ? mSurfaceNode.Owner : Owner) - Base.RealColour) * (float)Math.Sin(mHeartbeatCounter) * 0.1f;
                }


                // Tree detail is updated only when on screen and zoomed in past 0.1. Otherwise the
                // tree is snapped to rest once, and when zoomed out but on screen only the macro
                // flower update runs.
                bool OnThisScreen = true;
                if (GameEntity.mGame != null)
                {
                    OnThisScreen = GameEntity.mGame.Camera.Scale > 0.1f && OnScreen;
                }
                if (OnThisScreen)
                {
                    if (!mBaseWasOnScreen)
                    {
                        OnEnteredScreen();
                    }
                    mBaseWasOnScreen = true;

                    // generate tree...
                    Base.Update(time, mAngle, Position);

                    // Leaf colours ease 1% per frame toward the owner's five faction shades.
                    for (int i = 0; i < 5; ++i)
                    {
                        mLeafColours[i] += (ColonyGame.GetFactionColour(Owner, i) - mLeafColours[i]) * 0.01f;
                    }
                }
                else
                {
                    if (mBaseWasOnScreen)
                    {
                        mBaseWasOnScreen = false;
                        Base.SnapToRest();
                    }
                    if (GameEntity.mGame.Camera.Scale < 0.1f && OnScreen)
                    {
                        UpdateFlowerMacro();
                    }
                }
            }

            base.Update(time);
        }
        #endregion
        #region Virtuals
        /// <summary>
        ///  virtual function to update the flower tree
        /// </summary>
        protected virtual void UpdateFlowerMacro()
        {
            // nothing doing at structure level!
        }

        /// <summary>
        /// Snaps the tree and the leaf colours straight to their resting values, so a tree coming
        /// back into view does not animate from stale state.
        /// </summary>
        protected virtual void OnEnteredScreen()
        {
            Base.SnapToRest();
            for (int i = 0; i < 5; ++i)
            {
                mLeafColours[i] = ColonyGame.GetFactionColour(Owner, i);
            }
        }
        #endregion

        #region Properties
        public bool CountsInEmpire { get { return IsVisible(Owner); } }
        #endregion
        #region Helpers

        /// <summary>
        /// Completes the whole root at once. LevelUp calls this so a levelling structure has a
        /// finished root.
        /// </summary>
        void AutoGrowRoot()
        {
            if (mRootGrowing)
            {
                this.mRootGrowing = false;
                mSurfaceNode.AutoGrow(mParentAsteroid.Position);
            }
        }

        /// <summary>
        /// Walks the tree to find its bounds, then widens or heightens the box to at least mRadius
        /// in each dimension.
        /// </summary>
        void ResizeToTreeBoundingBox()
        {
            if (mBoundingBoxFinder != null && Base != null)
            {
                mBoundingBoxFinder.BaseElement = this.Base;
                mBoundingBoxFinder.Walk();
                mBoundingBox = new BoundingBox2D(mBoundingBoxFinder.Result);
                if (mBoundingBox.Width < mRadius)
                    mBoundingBox.SetWidth(mRadius, true);
                if (mBoundingBox.Height < mRadius)
                    mBoundingBox.SetHeight(mRadius, true);
            }
        }

        #endregion

        #region Render/Selection
        /// <summary>
        /// Render the base and tree
        /// </summary>
        public override void Render(float scale)
        {
            if(!IsVisible())
                return;

            Game.StartProfile(6, "Tree render");

            // Nothing is drawn when the bounding box misses the camera's screen rectangle. The
            // profile is stopped before returning so starts and stops stay paired.
            if (Game.Instance.ColonyGame != null)
            {
                System.Drawing.RectangleF screenRect = Game.Instance.ColonyGame.Camera.GetScreenRect();
                BoundingBox2D screenBounds = new BoundingBox2D(new Vector2f(screenRect.Left, screenRect.Top),
                new Vector2f(screenRect.Right, screenRect.Bottom));
                if (!mBoundingBox.Intersects(screenBounds))
                {
                    Game.StopProfile();
                    return;
                }
            }
            

            base.Render(scale);

            // Beacon strength is full below zoom 0.03 and fades linearly to 0 at 0.2. Scale 0.115
            // gives 1 - 0.085 / 0.17 = 0.5, which is then scaled by mBeaconAlpha.
            const float startZoom = 0.03f;
            const float zoomTransition = 0.2f;

            if (scale < zoomTransition)
            {
                float beacon = 0;

                if (scale > startZoom)
                {
                    beacon = 1.0f - ((scale - startZoom) / (zoomTransition - startZoom));
                }
                else
                {
                    beacon = 1.0f;
                }

                ColorF c1 = ColonyGame.GetFactionColour(Owner, 1);
                c1.A = beacon * mBeaconAlpha;
                ColorF c2 = ColonyGame.GetFactionColour(Owner, 2);
                c2.A = 0.0f;

                // Draws a 1000-unit line along the structure's angle, from shade 1 at beacon alpha
                // to shade 2 fully transparent.
                Vector3f A = new Vector3f((float)Math.Cos(mAngle), (float)Math.Sin(mAngle), 0.0f);

                Game.DrawLine(Position, Position + (A * 1000), c1, c2, 30);
            }
            Game.StartProfile(45, "Elements rendering");
            Base.Render(scale);
            Game.StopProfile();
            if (mGame != null && mGame.DebugInfo > 0)
            {
                Game.Font.BatchString(mLevel.ToString(), Position, new ColorF(0.2f, 0.2f, 0.2f, 1), false, 4f / scale);
            }

            

            bool bmask = true;

            if (Game.Instance.ColonyGame != null)
            {
                System.Drawing.RectangleF screenRect = Game.Instance.ColonyGame.Camera.GetScreenRect();
                float s = 0.0f;
                BoundingBox2D screenBounds = new BoundingBox2D(new Vector2f(screenRect.Left + s, screenRect.Top + s),
                    new Vector2f(screenRect.Right - s, screenRect.Bottom - s));

                if (!mBoundingBox.Intersects(screenBounds))
                    bmask = false;
            }

            if (!bmask)
            {
                Game.StopProfile();
                return;
            }

            Game.StopProfile();
        }

        public void DrawInfo(System.Drawing.Point P)
        {
            Game.Font.PrintString(mLevel.ToString(), P.X, P.Y, System.Drawing.Color.DarkGreen);
        }

        public override void Select()
        {
        }

        #endregion

        #region Virtuals

        /// <summary>
        /// Move to the next Level
        /// </summary>
        public virtual void LevelUp()
        {
            // Below MaxLevel this finishes the root, advances the level, banks the finished
            // duration into mAgeSum, restarts mAge and looks up the new duration. It then darkens
            // the base and expands the tree over that duration.
            if (mLevel < MaxLevel)
            {
                AutoGrowRoot();

                mLevel++;

                mAgeSum += mNextLevelAge;
                mAge = 0;
                GetNextLevelAge();

                // The base shade drops 0.25 per level, so level 2 gives 0.5 and level 4 gives 0.
                float shade = 1.0f - 0.25f * Math.Min(mLevel, MaxLevel);
                Base.Colour = new ColorF(shade, shade, shade, 1);

                Expand(mNextLevelAge);
            }
            else if(mLevel == MaxLevel && !mFinishedLevellingUp)
            {
                // At MaxLevel a single final expansion runs, and a full-grown tree is recorded for
                // owner 1.
                Expand(mNextLevelAge);
                
                mFinishedLevellingUp = true;


                if (mOwner == 1)
                {
                    Game.Instance.DataRecorder.RecordTreeGrownToFull();
                }
            }

            // Sound and particles play only when the asteroid is visible and the structure is on
            // screen.
            if (ParentAsteroid.IsVisible() && this.OnScreen)
            {
                if(this.OnScreen)
                {
                    PlaySound();
                }

                #region Effects
                // Above level 1, five particles in the five faction shades burst from each branch
                // end found by walking the tree. Their speed is 30 to 60 times level + 2.
                if (mLevel > 1 && mGame != null)
                {
                    TreeWalkerEndFinder w = new TreeWalkerEndFinder(Base);
                    w.Walk();

                    foreach (TreeElement t in w.Result)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            float Angle = t.CurrentAngle + ((float)Game.GameRandom.NextDouble() - 0.5f);
                            float Speed = 30 + (float)Game.GameRandom.NextDouble() * 30;
                            Speed *= (mLevel + 2);
                            ColorF c = ColonyGame.GetFactionColour(Owner, i);
                            mGame.Particle(ParticleType.Spot, t.End, new Vector3f(Angle) * Speed, c, c);
                        }
                    }
                }
                else if(mGame != null)
                {
                    // At level 1 or below, twenty particles burst from the base around the
                    // structure's angle. They cycle through the five shades at speeds of 180 to
                    // 360.
                    for (int i = 0; i < 20; ++i)
                    {
                        float Angle = this.mAngle + ((float)Game.GameRandom.NextDouble() - 0.5f);
                        float Speed = 30 + (float)Game.GameRandom.NextDouble() * 30;
                        Speed *= 6;
                        ColorF c = ColonyGame.GetFactionColour(Owner, i % 5);
                        mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)Math.Cos(Angle) * Speed, (float)Math.Sin(Angle) * Speed, 0), c, c);
                    }
                }

                #endregion
            }
            
        }

        public virtual void PlaySound() { }

        /// <summary>
        /// Find out what the age should be for the next level
        /// </summary>
        protected virtual void GetNextLevelAge()
        {
            // Picks the duration of the level just reached. Level 0 and any value outside 1-4 fall
            // to LevelTime1.
            switch (mLevel)
            {
                case 1:
                default:
                    mNextLevelAge = Globals.Structures.LevelTime1;
                    break;
                case 2:
                    mNextLevelAge = Globals.Structures.LevelTime2;
                    break;
                case 3:
                    mNextLevelAge = Globals.Structures.LevelTime3;
                    break;
                case 4:
                    mNextLevelAge = Globals.Structures.LevelTime4;
                    break;
            }
        }

        /// <summary>
        /// Destroy itself and remove from the parent system
        /// </summary>
        public void Destroy()
        {
            // While the root is still growing, its surface node is removed from the asteroid. Then
            // the subclass growth is torn down, and the structure leaves the asteroid's list and
            // is deactivated.
            PlayDeathSound();
            if (mRootGrowing)
            {
                mParentAsteroid.RemoveSurfaceNode(mSurfaceNode);
                mSurfaceNode = null;
            }
            DestroyGrowth();

            mParentAsteroid.Structures.Remove(this);
            Active = false;
        }

        private void PlayDeathSound()
        {
            int left = 0;
            int right = 0;
            int volume = 0;
            GetSoundVolumes(ref left, ref right, ref volume, Globals.Structures.SoundVolume);
            if (volume > 0)
            {
                if (mOwner == 1)
                {
                    Game.Instance.TreeSounds.PlaySound("death1", volume, left, right);
                }
                else
                {
                    Game.Instance.TreeSounds.PlaySound("death2", volume, left, right);
                }
            }
        }


        /// <summary>
        /// Subtract Health from the tree and destroys the tree if health &lt; 0
        /// </summary>
        /// <param name="A"></param>
        public void AttackedBy(Agent A)
        {
            // Damage applies only when the agent's owner differs from the parent asteroid's owner.
            if (A.Owner != mParentAsteroid.Owner)
            {
                float damage = A.Damage;
                float mult = GetDamageMultiplier();
                if (mult < 0)
                {
                    throw new Exception("wrong numbers!!!");
                }
                // Damage is scaled by the age-based multiplier. Destruction happens only once
                // energy goes below zero, not at exactly zero.
                mCurrentEnergy -= damage * mult;
                if (mCurrentEnergy < 0)
                {
                    if (mOwner != 1 && A.Owner == 1 && Active)
                    {
                        Game.Instance.DataRecorder.RecordEnemyTreeDestroyed();
                    }
                    if (mOwner == 1 && Active && A.IsVisible(1))
                    {
                        Game.Instance.DataRecorder.RecordPlayerTreeDestroyed();
                    }

                    Destroy();
                }
            }
        }

        protected virtual float GetDamageMultiplier()
        {
            // The multiplier falls from MinDamage by |MaxDamage - MinDamage| times the capped age
            // proportion raised to DamagePower. With min 1, max 0.5, power 1 and half grown it is
            // 1 - 0.5 * 0.5 = 0.75.
            return Globals.Structures.MinDamage - Math.Abs(Globals.Structures.MaxDamage - Globals.Structures.MinDamage) * (float)Math.Pow(Math.Min(TotalAge, MaxTotalAge) / MaxTotalAge ,Globals.Structures.DamagePower);
        }

        /// <summary>
        /// Expand the correct stuff
        /// </summary>
        /// <param name="nextDuration"></param>
        public void Expand(float nextDuration)
        {
            if (Base != null)
            {
                Base.CheckExpansion();
            }
            Base.Expand(nextDuration);
        }

        #endregion

        /// <summary>
        /// After the shift, the position is replaced by the surface node's position, so the result
        /// depends on that node having moved too. The tree base and spatial partition then follow.
        /// </summary>
        public void Move(Vector3f offset)
        {
            Position = Position + offset;
            UpdatePosFromRootNode();    // rationalise surface node, tree base
            UpdateSpatialPartition();   
        }

        /// <summary>
        /// Needs a non-null mSurfaceNode. Aligns the position and tree base to the root's surface
        /// node, and runs a short tree update to settle the branches.
        /// </summary>
        public void UpdatePosFromRootNode()
        {
            this.Position = mSurfaceNode.Position;
            this.Base.Start = this.Position;
            this.Base.Update(0.1f, this.Angle, this.Position);
        }

        public Asteroid ParentAsteroid { get { return this.mParentAsteroid; } set { this.mParentAsteroid = value; } }

        #region Flower Growth

        protected enum FlowerGrowthStage
        {
            Barren = 0,
            Waiting = 1,
            OnTimer = 2,
            Growing = 3,
            FullyGrown = 4,
            Plucked = 5,
        }

        #endregion
    }
}
