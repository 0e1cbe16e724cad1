/*
 * Keeps a grass tuft pinned to an asteroid's surface and sizes its leaves by how far it sits from
 * a parent structure. Either Reset overload does the same setup: it unhooks the tuft from any
 * previous asteroid and subscribes OnMove to the new one. It then snaps the position onto the
 * surface, derives the leaf size and builds the leaves. The agent overload also adds a body leaf
 * and a bud, which Update shrinks to nothing. Each Update re-masks visibility from the asteroid
 * and deactivates the tuft when the structure does. Leaves animate and render only when the tuft
 * is visible and the camera scale is above 0.25.
 */
namespace Eufloria
{
    using System;
    using Jalromex.Core;
    using Tao.OpenGl;
    using Jalromex.Maths;

    using Jalromex;
    using SdlDotNet.Core;
    using SdlDotNet.Input;

    internal class Grass : GameEntity
    {
        /// <summary>
        /// Interpolates from mTargetScale when mScale is 0 to mMaxScale when mScale is 1. For
        /// example, a target of 0.4 at mScale 0.5 gives 0.4 + 0.6 * 0.5 = 0.7.
        /// </summary>
        public float LeafScale
        {
            get { return mTargetScale + (mMaxScale - mTargetScale) * mScale; }
        }

        /// <summary>
        /// The bud fraction. It starts at 1 for a tuft reset from an agent and at 0 for one reset
        /// at a position, and Update only ever lowers it.
        /// </summary>
        public float DecreasingScale
        {
            get { return mScale; }
        }

        private GrassLeaf[] mLeaves = new GrassLeaf[3];
        private GrassStalk mStalk;

        private Structure mParentStructure;
        private Asteroid mParentAsteroid;

        private float mFacingAngle = 0;
        private float mTargetScale;
        private float mScale;
        private float mNormalAngle;

        /// <summary>
        /// Set by the position overload of Reset, so that the first Update registers the tuft in
        /// the spatial partition rather than Reset doing it.
        /// </summary>
        private bool mUpdateSpatialPartitionOnFirstFrame;

        private static readonly float mMaxScale = 1f;
        private static readonly float mMinScale = 0.2f;

        public Grass()
        {

        }

        /// <summary>
        /// Grows the tuft from an agent, taking the agent's position and heading. It starts with a
        /// full bud (mScale 1) and a third, body leaf, which Update drops once the bud has shrunk
        /// away.
        /// </summary>
        public void Reset(Structure structure, Asteroid asteroid, Agent agent)
        {
            // Unhook from the previous asteroid first, so a reused tuft is no longer dragged along
            // by that asteroid's moves or handled twice.
            if (mParentAsteroid != null)
            {
                mParentAsteroid.OnMove -= new Asteroid.OnMoveFunc(this.OnMove);                
            }

            mParentStructure = structure;
            mParentAsteroid = asteroid;

            mParentAsteroid.OnMove += new Asteroid.OnMoveFunc(this.OnMove);

            //place directly onto target asteroid
            Position = agent.Position;
            mFacingAngle = agent.FacingAngle;
            this.mRadius = 100;
            mScale = 1;

            float distance;
            Vector3f diff = Position - mParentStructure.Position;
            distance = diff.Length;
            // Target size falls with distance from the structure: 40 / distance, clamped to [0.2,
            // 1]. A distance of 100 gives 0.4; 20 gives 2, clamped to 1; 400 gives 0.1, clamped to
            // 0.2. A zero distance gives float infinity, which clamps to 1. In this overload the
            // distance is measured from the agent's position before it moves onto the surface.
            mTargetScale = mMaxScale * 40 / distance;

            if (mTargetScale < mMinScale)
            {
                mTargetScale = mMinScale;
            }

            if (mTargetScale > mMaxScale)
            {
                mTargetScale = mMaxScale;
            }

            //move onto surface
            diff = Position - asteroid.Position;
            // Push the point along the asteroid's outward direction until it is exactly Radius
            // from the centre. With radius 50 and a point 30 out, endDist is 20 and the point
            // moves 20 further out. The outward angle is kept as the leaves' normal.
            mNormalAngle = diff.Direction;
            float endDist = asteroid.Radius - diff.Length;
            diff.Normalize();
            Position += diff * endDist;

            // Must come after the mTargetScale computation, because the wing leaves are sized from
            // it.
            InitAddStalkAndLeaves(asteroid, agent.Attribs, agent.Owner);

            mLeaves[2] = new GrassLeaf(this, GrassLeaf.Type.Body, this.mFacingAngle + (float)System.Math.PI, mNormalAngle, 10, 10, 2, Position, agent.Attribs, asteroid, agent.Owner);

            UpdateVisibility();
            // This overload registers in the spatial partition at once, unlike the position
            // overload, which defers it to the first Update.
            UpdateSpatialPartition();
        }

        /// <summary>
        /// Grows the tuft at a given point with no bud (mScale 0) and faces it into the asteroid,
        /// opposite the outward normal. Here the target size is measured after the point has been
        /// moved onto the surface.
        /// </summary>
        public void Reset(Structure structure, Asteroid asteroid, Vector3f position)
        {
            if (mParentAsteroid != null)
            {
                mParentAsteroid.OnMove -= new Asteroid.OnMoveFunc(this.OnMove);
            }

            mParentStructure = structure;
            mParentAsteroid = asteroid;

            mParentAsteroid.OnMove += new Asteroid.OnMoveFunc(this.OnMove);

            //place directly onto target asteroid
            Position = position;
            this.mRadius = 100;
            mScale = 0;

            float distance;
            Vector3f diff = Position - asteroid.Position;
            mNormalAngle = diff.Direction;
            mFacingAngle = mNormalAngle + (float)System.Math.PI;
            float endDist = asteroid.Radius - diff.Length;
            diff.Normalize();
            Position += diff * endDist;

            diff = Position - mParentStructure.Position;
            distance = diff.Length;
            mTargetScale = mMaxScale * 40 / distance;

            if (mTargetScale < mMinScale)
            {
                mTargetScale = mMinScale;
            }

            if (mTargetScale > mMaxScale)
            {
                mTargetScale = mMaxScale;
            }

            InitAddStalkAndLeaves(asteroid, asteroid.Attribs, asteroid.Owner);

            UpdateVisibility();

            // Update spatial partition once our position is entirely determined
            mUpdateSpatialPartitionOnFirstFrame = true;
        }

        /// <summary>
        /// Wing size comes from the asteroid's attributes, while the Attribs and owner arguments
        /// are passed through to the leaves. With asteroid Energy 0.4 and Speed 0.2, energy is (1 +
        /// 1.2) * 0.5 = 1.1, so length is (9 + 3) * 1.1 = 13.2 and width is (0.15 - 0.02) * 1.1 =
        /// 0.143. The two wings mirror each other: plus and minus 2.3 radians from the reversed
        /// heading, and plus and minus 2.8 from the normal.
        /// </summary>
        private void InitAddStalkAndLeaves(Asteroid asteroid, Attributes Attribs, int owner)
        {
            float energy = (asteroid.Attribs.Energy * 2.5f + 1.2f) * 0.5f;
            float speed = asteroid.Attribs.Speed;
            
            float lengthLeavesFrom = 2.3f;
            float widthLeaves = 2.8f;

            float lenLeavesBg = (9 + speed * 15) * energy;
            float widthLeavesBg = (0.15f - speed * 0.1f) * energy;

            mLeaves[0] = new GrassLeaf(this, GrassLeaf.Type.Wing, this.mFacingAngle + (float)System.Math.PI + lengthLeavesFrom, widthLeaves + mNormalAngle, lenLeavesBg, widthLeavesBg, 12 * mTargetScale, Position, Attribs, asteroid, owner);
            mLeaves[1] = new GrassLeaf(this, GrassLeaf.Type.Wing, this.mFacingAngle + (float)System.Math.PI - lengthLeavesFrom, mNormalAngle - widthLeaves, lenLeavesBg, widthLeavesBg, 12 * mTargetScale, Position, Attribs, asteroid, owner);

            Activate(asteroid.Attribs);
        }

        public override void Activate(Attributes a)
        {
            base.Activate(a);
        }

        /// <summary>
        /// The bud shrinks by 0.5 per unit of update time, so a full bud is gone after 2 units.
        /// </summary>
        private static readonly float mScaleDownTime = 0.5f;
        public override void Update(float time)
        {
            Game.StartProfile(50, "Update");

            // Visibility is rebuilt every frame from the parent asteroid's mask.
            ResetVisibility();
            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            if (mUpdateSpatialPartitionOnFirstFrame)
            {
                mUpdateSpatialPartitionOnFirstFrame = false;
                UpdateSpatialPartition();
            }
            
            // The tuft deactivates itself once its parent structure is inactive.
            if (!mParentStructure.Active)
            {
                Active = false;
            }

            if (mScale > 0)
            {
                mScale -= time * mScaleDownTime;

                // When the bud drops below zero it is clamped to 0 and the body leaf is discarded.
                // The leaf loops skip the null third slot.
                if (mScale < 0)
                {
                    mScale = 0;
                    mLeaves[2] = null;
                }
            }

            float scale = Game.Instance.ColonyGame.Camera.Scale;

            // Leaves animate only while the tuft is visible, flagged on screen, and the camera
            // scale exceeds 0.25.
            if (IsVisible() && OnScreen)
            {
                UpdateVisibility();
                
                float microThreshold = 0.25f;
                
                if (scale > microThreshold)
                {
                    if (mStalk != null)
                    {
                        mStalk.Update(time, 0, Position);
                    }
                    mLeaves[0].Update(time, 0, Position);
                    mLeaves[1].Update(time, 0, Position);
                    
                    if (mLeaves[2] != null)
                    {
                        mLeaves[2].Update(time, 0, Position);
                    }
                }
            }

            Game.StopProfile();
            // OnScreen is cleared after every update, so leaves animate only on frames where
            // something has set it again since.
            OnScreen = false;
        }

        /// <summary>
        /// Beyond masking by the asteroid, this also reveals the tuft to the asteroid's owner.
        /// </summary>
        private void UpdateVisibility()
        {
            // Attached to a parent asteroid, so we might as well just mask/reveal here!
            ResetVisibility();
            AddVisibilityMask(mParentAsteroid.VisibilityMask);
            Reveal(mParentAsteroid.Owner);
        }


        public override void Render(float scale)
        {
            Game.StartProfile(4, "Grass render");

            base.Render(scale);

            if (IsVisible())
            {
                float microThreshold = 0.25f;
                if (scale > microThreshold)
                {
                    // alpha blend between leaves and agents as scale up
                    float max = 0.6f;
                    // The bud's alpha ramps from 0 at scale 0.25 to 1 at 0.6; for example, scale
                    // 0.425 gives 0.175 / 0.35 = 0.5. Only the bud uses it, so the leaves draw
                    // unfaded.
                    float min = microThreshold;
                    float alpha = 1;
                    if (scale < max)
                    {
                        alpha = (scale - min) / (max - min);
                    }
                    else
                    {
                        alpha = 1;
                    }

                    if (mStalk != null)
                    {
                        mStalk.Render(scale);
                    }
                    mLeaves[0].Render(scale);
                    mLeaves[1].Render(scale);

                    if (mLeaves[2] != null)
                    {
                        mLeaves[2].Render(scale);
                    }

                    //bud here!
                    if (mScale > 0)
                    {
                        // The bud is drawn sized by mScale with the parent structure's owner, so
                        // it shrinks as Update decays mScale.
                        Agent.DrawSeedlingNose(mAttributes, mScale, Position, mParentStructure.Owner, 0, 0, 1, mFacingAngle, alpha);
                    }
                }
            }
            Game.StopProfile();
        }

        /// <summary>
        /// Follows the asteroid's movement in the plane: Z is discarded before shifting the
        /// position, then the spatial partition is refreshed.
        /// </summary>
        private void OnMove(Vector3f movement)
        {
            movement.Z = 0;
            Position += movement;
            UpdateSpatialPartition();
        }
    }
}
