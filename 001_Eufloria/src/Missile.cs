/*
 * A homing missile launched from an asteroid against enemy seedlings and mines on that asteroid.
 * Activate resets steering and gets damage and top speed from the attributes, each as min plus
 * attribute to a power times the range. Each Update keeps or re-picks a random enemy target and
 * self-detonates after a timeout with no target. It also explodes near enemies once the launch
 * period has passed, or within trigger distance of its steering target. It trails particles
 * briefly and bounces off the asteroid. Explode damages every enemy agent and mine in an
 * energy-based radius, deactivates the missile and spawns an explosion.
 */
using System;
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace Eufloria
{
    class Missile : GameEntity
    {
        /// <summary>
        /// Update reads this without a null check, so it must be set before the first active
        /// Update.
        /// </summary>
        private Asteroid mParentAsteroid;

        private GameEntity mCurrentTarget;

        /// <summary>
        /// Seconds left with no target before self-detonation.
        /// </summary>
        private float mTimeout;

        /// <summary>
        /// Time until the next proximity scan for enemies.
        /// </summary>
        private float mCheckTimer;

        /// <summary>
        /// Time since activation; proximity scans wait until it passes LaunchDuration.
        /// </summary>
        private float mLaunchTimer;

        /// <summary>
        /// Trail particles appear while mTrailTimer is positive, on every third Update, counted by
        /// mTrailTicker.
        /// </summary>
        private float mTrailTimer;
        private int mTrailTicker;

        private Steering mSteering;

        private int mLevel;

        public Asteroid ParentAsteroid
        {
            get { return mParentAsteroid; }
            set { mParentAsteroid = value; }
        }
        #region Steering Interface

        /// <summary>
        /// Gets or sets the steering component for this missile, which gives it it's
        /// autonomous behaviour.
        /// </summary>
        internal Steering Steering
        {
            get { return mSteering; }
            set { mSteering = value; }
        }

        /// <summary>
        /// Gets or sets the facing angle of this missiles steering component.
        /// </summary>
        public override float FacingAngle
        {
            // Facing and target both go through the steering component, which the constructor
            // always creates.
            get { return mSteering.FacingAngle; }
            set { mSteering.FacingAngle = value; }
        }

        /// <summary>
        /// Gets or sets the target that this missiles steering component is currently seeking.
        /// </summary>
        public Vector3f Target
        {
            get { return mSteering.Target; }
            set { mSteering.Target = value; }
        }

        #endregion

        #region IWeapon Interface

        /// <summary>
        /// Gets the damage done by this missiles explosion.
        /// Damage caused by the explosions touch to agents is applied partly by the missile itself when it hits an agent
        /// </summary>
        public override float Damage
        {
            get { return mDamage; }
        }

        private float mDamage = 1;
        #endregion

        public Missile()
        {
            mType = EntityType.Missile;
            // Built once per missile; Activate resets it rather than replacing it.
            mSteering = new Steering(this);
        }

        public override void Activate(Attributes a)
        {
            this.mSteering.Reset();
            mSteering.State = Steering.SteeringState.Target;
            mCurrentTarget = null;
            mTimeout = 1.0f;
            // The formulas below read mAttributes, not a, so they run after base.Activate.
            base.Activate(a);
            // With, say, Strength 0.5, power 2, min 1 and max 5, damage is 1 + 0.25 * 4 = 2.
            mDamage = Globals.Missiles.DamageMin + (float)Math.Pow(mAttributes.Strength, Globals.Missiles.DamagePowerRule) * (Globals.Missiles.DamageMax - Globals.Missiles.DamageMin);
            mSteering.MaxSpeed       = Globals.Missiles.SpeedMin + (float)Math.Pow(mAttributes.Speed, Globals.Missiles.SpeedPowerRule) * (Globals.Missiles.SpeedMax - Globals.Missiles.SpeedMin);
            mCheckTimer = Globals.Missiles.CheckTimer;
            mLaunchTimer = 0;
            mTrailTimer = mTrailTime;

        }

        public void Set(int level)
        {
            mLevel = level;
        }

        public override void Update(float time)
        {
            if (!Active)
            {
                return;
            }

            mLaunchTimer += time;
            mTrailTimer -= time;
            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            Agent agentTarget = null;
            if (mCurrentTarget is Agent)
            {
                agentTarget = (Agent)mCurrentTarget;
            }

            // The target is dropped if it is null or inactive, or if it is an agent now on another
            // asteroid.
            if (mCurrentTarget == null || !mCurrentTarget.Active || (agentTarget != null && agentTarget.CurrentAsteroid != mParentAsteroid))
            {
                // Target is no longer valid, but we might want to prolong this
                bool bFind = true;
                if (mCurrentTarget != null && mCurrentTarget.Active && agentTarget != null && agentTarget.CurrentAsteroid == mParentAsteroid)
                {
                    Vector3f dir = mCurrentTarget.Position - mParentAsteroid.Position;
                    float d = dir.LengthSquared;
                    if (d < (mParentAsteroid.Radius + Globals.Agents.MaxAltitude) * (mParentAsteroid.Radius + Globals.Agents.MaxAltitude))
                    {
                        bFind = false;
                    }
                }

                if (bFind)
                {
                    mCurrentTarget = FindTarget(Owner, ParentAsteroid);
                }
            }

            // If we still have no target, get ready to self-detonate.
            if (mCurrentTarget == null)
            {
                // mTimeout counts down only while no target is held.
                mTimeout -= time;
                if (mTimeout < 0)
                {
                    Explode();
                }
            }
            else
            {
                mSteering.Target = mCurrentTarget.Position;
                // It is reset on each update with a target, so losing the target gives 0.6 to 0.6
                // + 2 * Energy seconds before self-detonation.
                mTimeout = 0.6f + (float)Game.GameRandom.NextDouble() * mAttributes.Energy * 2.0f;
            }

            // See if we're overlapping any enemy seedlings and should explode.
            mCheckTimer -= time;
            // Scans only after the launch period, then once per CheckTimer interval.
            if (mLaunchTimer > Globals.Missiles.LaunchDuration && mCheckTimer < 0)
            {
                mCheckTimer = Globals.Missiles.CheckTimer;
                // Active is checked because an earlier Explode in this same Update may already
                // have deactivated the missile.
                if (Active && FindNearbySeedlings() > 0)
                {
                    Explode();
                }
            }

            if (mTrailTimer > 0)
            {
                mTrailTicker++;
                // The ticker goes 0 to 3 and resets, so particles spawn on every third Update.
                if (mTrailTicker > 2)
                {
                    mTrailTicker = 0;
                    if (OnScreen && IsVisible())
                    {
                        Vector3f dir = -this.Steering.Velocity;
                        float angle = dir.Direction;
                        float speed = Math.Max(this.Steering.CurrentSpeed, 10.0f);
                        speed *= 2.0f + (float)(Game.GameRandom.NextDouble() * 0.7);
                        // Particles spread within 0.1 radians of the backward direction, at 2 to
                        // 2.7 times the speed, which is at least 10.
                        dir = new Vector3f(angle - 0.1f + 0.2f * (float)Game.GameRandom.NextDouble()) * speed;
                        GameEntity.mGame.Particle(ParticleType.Wing, Position, dir, ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), 1.0f + mAttributes.Energy * 2.0f);
                    }
                }
            }

            // Keeps the missile outside its asteroid's circle, reflecting its heading on contact.
            CollideWith(mParentAsteroid.Position, mParentAsteroid.Radius);
            mSteering.NoticeCircle(mParentAsteroid.Position, mParentAsteroid.Radius, 10.0f, 0.1f, false);

            // The steering target only changes while a current target exists, so with none it
            // keeps its last value.
            Vector3f pos = this.Target - this.Position;
            float lengthsq = pos.LengthSquared;
            float trigger = Globals.Missiles.TriggerDistance * Globals.Missiles.TriggerDistance;

            // Squared distances are compared, which avoids a square root.
            if (Active && lengthsq < trigger)
            {
                Explode();
            }

            // Steering and base still update on the frame the missile explodes.
            mSteering.Update(time);
            base.Update(time);
        }

        private void Explode()
        {
            DamageSeedlings();

            this.Active = false;
            // If Get returns null, no explosion is shown, but the damage has already been dealt.
            Explosion explosion = GameEntity.mGame.Explosions.Get(mAttributes);
            if (explosion != null)
            {
                explosion.Position = Position;
                // The same radius formula appears in FindNearbySeedlings and DamageSeedlings; all
                // three must change together.
                float radius = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
                explosion.Set(mOwner, radius);
                explosion.AddVisibilityMask(mParentAsteroid.VisibilityMask);
            }
        }

        public static GameEntity FindTarget(int owner, Asteroid parent)
        {
            // Gathers agents and mines of every faction except the owner on that asteroid and
            // picks one uniformly; returns null if there are none.
            List<GameEntity> candidates = new List<GameEntity>();
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                if (i == owner)
                {
                    continue;
                }

                foreach (Agent a in parent.Seedlings(i))
                {
                    candidates.Add(a);
                }

                foreach (Mine m in parent.Mines(i))
                {
                    candidates.Add(m);
                }
            }

            if (candidates.Count == 0)
            {
                return null;
            }

            return candidates[Game.GameRandom.Next(candidates.Count)];
        }

        private int FindNearbySeedlings()
        {
            // The quadtree gives candidates in the circle's bounding box; the exact check then
            // uses squared distance.
            float maxrange = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            List<GameEntity> candidates = new List<GameEntity>();
            GameEntity.mGame.QuadTree.Collide(new BoundingBox2D(new Circle(Position.X, Position.Y, maxrange)), candidates);
            maxrange = maxrange * maxrange;

            int num = 0;
            foreach(GameEntity e in candidates)
            {
                if((e is Agent || e is Mine) && e.Owner != mOwner && e.DistanceSquaredTo(this) < maxrange)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Harms enemy Structures and Agents within the missiles radius of effect.
        /// </summary>
        private void DamageSeedlings()
        {
            float maxrange = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            List<GameEntity> candidates = new List<GameEntity>();
            GameEntity.mGame.QuadTree.Collide(new BoundingBox2D(new Circle(Position.X, Position.Y, maxrange)), candidates);
            maxrange = maxrange * maxrange;

            foreach (GameEntity e in candidates)
            {
                if ((e is Agent || e is Mine) && e.Owner != mOwner && e.DistanceSquaredTo(this) < maxrange)
                {
                    e.AttackedBy(this);
                }
            }
         }

        public override void Render(float scale)
        {
            if (!IsVisible())
            {
                return;
            }

           
            // Below 0.2 a point sprite is drawn; between 0.17 and 0.2 it is drawn together with
            // the full shape.
            if (scale < 0.2f)
            {
                ColorF col = ColonyGame.GetFactionColour(Owner, 0);
                Game.DrawSprite(Game.TextureIndex.Point, Position, Radius * 10.0f, 1.0f / (scale * 10.0f), col);
            }

            float start = 0.17f;
            if (scale < start)
            {
                return;
            }

            float end = 0.25f;
            float alpha = 1.0f;
            if (scale < end)
            {
                // At scale 0.21, alpha is (0.21 - 0.17) / 0.08 = 0.5.
                alpha = (scale - start) / (end - start);
            }
            else
            {
                alpha = 1.0f;
            }

            // Adding pi turns the drawn shape half a turn from the steering angle.
            DrawMissile(mAttributes, 1.0f, Position, mOwner, 0, mSteering.CurrentSpeed, Globals.Missiles.SpeedMax, FacingAngle + (float)Math.PI, alpha);
            base.Render(scale);
        }

        public static void DrawMissile(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, ColorF col1, ColorF col2, ColorF col3, ColorF col4, ColorF col5)
        {
            // The body grows with Energy and Strength, and higher Speed shortens it through l.
            float scaleratio = (0.8f + attr.Energy * 2.7f) * 0.7f;
            float wingsize = (scaleratio + attr.Strength * 2.0f) * scale;

            float l = 1.0f - attr.Speed * 0.4f;
            float r = (0.1f + attr.Energy * 0.16f - attr.Strength * 0.1f) * scale;

            // Base
            Vector3f offset = new Vector3f(facingangle) * wingsize;
            // Four wing sprites: one along the facing, one across it and two at plus and minus 45
            // degrees.
            Game.DrawSprite(Game.TextureIndex.Wing, position - offset * 6.0f, position + offset * 16.0f * l, col5, col3, r, r);

            // Wing 1
            offset = new Vector3f(facingangle + (float)Math.PI / 2.0f) * wingsize;
            Game.DrawSprite(Game.TextureIndex.Wing, position - offset * 7.0f * l, position + offset * 7.0f * l, col1, col1, r, r);

            // Wing 2
            offset = new Vector3f(facingangle + (float)Math.PI / 4.0f) * wingsize;
            Game.DrawSprite(Game.TextureIndex.Wing, position - offset * 6.0f, position + offset * 8.0f * l, col5, col2, r, r);

            offset = new Vector3f(facingangle + (float)Math.PI / -4.0f) * wingsize;
            Game.DrawSprite(Game.TextureIndex.Wing, position - offset * 6.0f, position + offset * 8.0f * l, col5, col2, r, r);
        }

        public static void DrawMissile(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            ColorF col2 = ColonyGame.GetFactionColour(owner, 1);
            ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

            // All five colours take the same alpha.
            col1.A = col2.A = col3.A = col4.A = col5.A = alpha;

            DrawMissile(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col2, col3, col4, col5);
        }

        public static void DrawMissileLow(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            col1.A = alpha;
            float scaleratio = (0.8f + attr.Energy * 2.7f) * 0.7f * scale;
            float wingsize = scaleratio + attr.Strength * 2.0f;
            Game.DrawSprite(Game.TextureIndex.Point, position, wingsize * 20.0f, 1.0f, col1);
        }

        private void CollideWith(Vector3f centre, float radius)
        {
            Vector3f normal = new Vector3f(0, 0, 0);
            float penetration = 1.0f;
            penetration = IsInside(centre, radius, out normal);

            // d minus both radii is negative once the missile's edge is inside; at d 48, radius 45
            // and mRadius 5 it is -2, so the missile is pushed out by 2.
            penetration -= mRadius;

            if (penetration < 0.0f)
            {
                this.Position -= normal * penetration;
                Vector3f newvelocity = mSteering.Velocity;
                float dp = newvelocity.DotProduct(normal);
                // Reflects velocity about the normal (v - 2(v·n)n); only the facing angle is set
                // from it.
                newvelocity -= normal * dp * 2.0f;
                mSteering.FacingAngle = newvelocity.Direction;
            }
        }

        /// <summary>
        /// Determines how far this missile is from the edge of a circle.
        /// </summary>
        /// <param name="centre">The centre of the circle.</param>
        /// <param name="radius">The radius of the circle.</param>
        /// <param name="outwards">The normalised vector pointing outwards from the centre through the missile.</param>
        /// <returns>The distance from the missile's position to the edge of the circle,
        /// this will be negative if the missile is inside the circle.</returns>
        public float IsInside(Vector3f centre, float radius, out Vector3f outwards)
        {
            Vector3f vToCentre = Position - centre;
            float d = vToCentre.Length;
            outwards = vToCentre / d;
            return d - radius;
        }

        static float mTrailTime = 0.25f;
    }
}
