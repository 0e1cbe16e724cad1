/*
 * Shows a short-lived blast. Once activated, it lives for 1.5 seconds of Update time and then
 * deactivates itself. Render draws a disc that grows from radius 20 to the set radius while it
 * fades out. On its first call, if the entity is on screen, Render also plays a missile or mine
 * sound and sprays coloured particles. Set and the Mine property configure an instance, and
 * Activate clears the timer and flags so the instance can run again.
 */
using System;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;
using Tao.OpenGl;

namespace Eufloria
{
    class Explosion : GameEntity
    {
        float mTimer = 0;
        bool mExploded = false;
        /// <summary>
        /// Lifetime in seconds shared by all explosions. Update ends the entity once its timer
        /// passes this value, and Render uses it to pace the growth and the fade.
        /// </summary>
        static float mDuration = 1.5f;
        /// <summary>
        /// Set on the first Render that passes the scale test, so the red full-radius disc is drawn
        /// at most once per object; Activate does not clear it.
        /// </summary>
        bool mRenderedExtent = false;
        bool mMine = false;

        public bool Mine
        {
            get { return mMine; }
            set { mMine = value; }
        }

        public Explosion()
        {
            mRadius = 100;
        }

        public void Set(int owner, float radius)
        {
            mOwner = owner;
            mRadius = radius;			
        }

        public override void Activate(Attributes a)
        {
            mMine = false;
            mTimer = 0;
            mExploded = false;

            base.Activate(a);
        }

        public void Explode()
        {
            // One particle per 5 units of radius, each at a random angle with a speed between 20
            // and the radius; for example, radius 100 gives 20 particles at speeds from 20 to 100.
            int numParticles = (int)(mRadius / 5);
            for (int i = 0; i < numParticles; i++)
            {
                float angle = (float)(Game.GameRandom.NextDouble() * Math.PI * 2);
                float speed = 20.0f + (float)Game.GameRandom.NextDouble() * (mRadius - 20.0f);
                // A random shade from 0 to 4 of the owner's faction colour.
                ColorF col = ColonyGame.GetFactionColour(mOwner, (Game.GameRandom.Next() % 5));
                mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)Math.Cos(angle) * speed, (float)Math.Sin(angle) * speed, 0), col, col);
            }
        }

        public override void Update(float time)
        {
            base.Update(time);

            mTimer += time;
            if (mTimer > mDuration)
            {
                Active = false;
            }
        }

        public override void Render(float scale)
        {
            if (!IsVisible())
                return;

            float minScale = 0.03f;
            float maxScale = 0.2f;

            // Below scale 0.03 the disc is not drawn. Between 0.03 and 0.2, alpha ramps linearly;
            // for example, scale 0.115 gives 0.085 / 0.17 = 0.5.
            if (scale > minScale)
            {
                float alpha = 1;
                if (scale < maxScale)
                {
                    alpha = (scale - minScale) / (maxScale - minScale);
                }

                if (!mRenderedExtent)
                {
                    mRenderedExtent = true;
                    Game.DrawSprite(Game.TextureIndex.CircleFill, Position, mRadius, 1, new ColorF(1, 0, 0, alpha));
                }

                // Halfway through (timer 0.75), alpha is halved and, with radius 100, the disc
                // radius is 20 + 0.5 × 80 = 60.
                float timeFactor = mTimer / mDuration;
                alpha *= 1.0f - timeFactor;
                float radius = 20 + (timeFactor) * (mRadius - 20);
                ColorF col = ColonyGame.GetFactionColour(mOwner, 0);
                col.A = alpha;
                Game.DrawSprite(Game.TextureIndex.CircleFill, Position, radius, 1, col);
            }

            base.Render(scale);

            // Sound and particles fire on the first Render rather than in Update, and only if the
            // entity is on screen at that moment; the flag stops any later frame from trying
            // again.
            if (!mExploded)
            {
                mExploded = true;

                if (OnScreen)
                {
                    PlayExplodeSound();
                    Explode();
                }
            }
        }

        public void PlayExplodeSound()
        {
            if (!IsVisible())
                return;

            int left = 0, right = 0, vol = 0;
            // GetSoundVolumes fills the pan and volume values; nothing plays when the volume comes
            // back as zero.
            GetSoundVolumes(ref left, ref right, ref vol, 255f);

            string exp = "missile_explode";
            if (this.Mine)
                exp = "mine_explode";

            if (vol > 0)
                Game.Instance.LaunchSounds.PlaySound(exp, vol, left, right);
        }
    }
}
