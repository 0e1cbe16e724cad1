/*
 * A reusable particle entity: it is created inactive, then Activate sets it up for one of five
 * ParticleType cases with colours, position, velocity, lifetime and camera-scale limits. Update
 * deactivates it when the camera scale leaves its visible band or its life runs out, and otherwise
 * moves it with per-type damping. Render fades it near the edges of that band and draws a sprite
 * whose size and alpha follow the fraction of life left.
 */
using System;

using Jalromex.Maths;
using Jalromex.Core;

namespace Eufloria
{
    class Particle : GameEntity
    {
        float mScale = 1;
        /// <summary>
        /// Scale band: above mMinFadeRender or below mMaxFadeRender nothing is drawn, and between
        /// each Fade bound and its Scale bound alpha ramps linearly.
        /// </summary>
        float mMinFadeRender, mMinScaleRender;
        float mMaxScaleRender, mMaxFadeRender;

        ColorF mColour = new ColorF();
        ColorF mColour2 = new ColorF();

        Vector3f mVelocity = new Vector3f();
        /// <summary>
        /// Life counts down from mMaxLife, and the ratio life / maxLife drives the fade and growth
        /// in Render.
        /// </summary>
        float mLife, mMaxLife;
        float mAngle, mAngleVel;

        ParticleType mParticleType;

        public float Scale { set { mScale = value; } }

        public Particle()
        {
            Active = false;
        }

        public void Activate(ParticleType p, Vector3f pos, Vector3f vel, ColorF col, ColorF col2)
        {
            // Resets the scale so a reused particle does not keep an earlier value.
            mScale = 1;
            mColour = col; mColour2 = col2;
            Position = pos;
            mVelocity = vel;
            Active = true;
            mParticleType = p;

            switch (p)
            {
                case ParticleType.Warning:
                    mMinFadeRender = 0.5f;
                    mMinScaleRender = 0.2f;
                    // Zero lower bounds mean a Warning is never cut off for being zoomed in too
                    // far.
                    mMaxScaleRender = 0;
                    mMaxFadeRender = 0;
                    mMaxLife = mLife = 3;
                    break;

                case ParticleType.Circle:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 3;
                    break;

                case ParticleType.Spot:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    // Spot life is random, between 3 and 6.
                    mMaxLife = mLife = 3 + (float)(Game.GameRandom.NextDouble() * 3);
                    break;

                case ParticleType.Wing:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    // Wing life is random between 1 and 2, with a random start angle and a spin of
                    // up to 40 either way.
                    mMaxLife = mLife = 1 + (float)(Game.GameRandom.NextDouble() * 1);
                    mAngle = (float)(Game.GameRandom.NextDouble() * 2 * Math.PI);
                    mAngleVel = ((float)Game.GameRandom.NextDouble() - 0.5f) * 80;
                    break;

                case ParticleType.Laser:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 0.2f;
                    break;
            }
        }

        public override void Update(float time)
        {
            float camscale = mGame.Camera.Scale;
            // Uses the raw camera scale, not Render's scale multiplied by mScale.
            if (camscale > mMinFadeRender || camscale < mMaxFadeRender)
            {
                Active = false;
                return;
            }
            base.Update(time);

            mLife -= time;

            if (mLife < 0)
            {
                Active = false;
                return;
            }

            switch (mParticleType)
            {
                case ParticleType.Warning:
                    Position += mVelocity * time;
                    break;

                case ParticleType.Circle:
                    Position += mVelocity * time;
                    break;

                case ParticleType.Spot:
                    Position += mVelocity * time;
                    // Damping is applied per update, not per unit of time; after 10 updates
                    // velocity is about 0.74 of its start.
                    mVelocity *= 0.97f;
                    break;

                case ParticleType.Wing:
                    Position += mVelocity * time;
                    mVelocity *= 0.97f;
                    mAngleVel *= 0.97f;
                    mAngle += mAngleVel * time;
                    break;

                case ParticleType.Laser:
                    // Laser particles do not move; Render uses Position + mVelocity as the end of
                    // the streak.
                    break;

            }

        }

        public override void Render(float scale)
        {
            scale *= mScale;

            float alpha = 1;

            // For Warning, at scale 0.35 alpha = 1 - (0.35 - 0.2) / 0.3 = 0.5. Types with both
            // upper bounds at 20 have no upper fade, only the cutoff.
            if (scale > mMinFadeRender) return;

            else if (scale > mMinScaleRender)
            {
                float fadediff = mMinFadeRender - mMinScaleRender;
                alpha = 1 - (scale - mMinScaleRender) / fadediff;
            }
            else if (scale < mMaxFadeRender)
            {
                return;
            }
            else if (scale < mMaxScaleRender)
            {
                float fadediff = mMaxScaleRender - mMaxFadeRender;
                // For the types with lower bounds 0.2 and 0.5, at scale 0.35 alpha = (0.35 - 0.2)
                // / 0.3 = 0.5.
                alpha = (scale - mMaxFadeRender) / fadediff;
            }
            base.Render(scale);

            switch (mParticleType)
            {
                case ParticleType.Warning:
                    {
                        float progress = mLife / mMaxLife;
                        float invprogress = (1 - progress);
                        // The ring grows from 290 to 890 with the square of elapsed life; at half
                        // life it is 290 + 0.25 * 600 = 440 while alpha halves.
                        Game.DrawSprite(Game.TextureIndex.ThickRing, Position, 290 + invprogress * invprogress * 600, 1,
                                new ColorF(mColour.R * 1, mColour.G * 1, mColour.B * 1, mColour.A * alpha * progress));
                    }
                    break;

                case ParticleType.Circle:
                    {
                        float progress = mLife / mMaxLife;
                        float invprogress = (1 - progress);
                        // The disc grows from 0.5 to 20.5 while alpha falls from 0.8 to 0.
                        Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + invprogress * invprogress * 20, 1, new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * alpha * progress * 0.8f));
                    }
                    break;

                case ParticleType.Spot:
                    {
                        float progress = mLife / mMaxLife;
                        float invprogress = (1 - progress);
                        Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + invprogress * invprogress * 20, 1, new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * alpha * progress * 0.8f));
                    }
                    break;

                case ParticleType.Wing:
                    {
                        float progress = mLife / mMaxLife;
                        // The wing is a segment of length 10 * mScale centred on Position along
                        // mAngle, shaded from mColour to mColour2.
                        Vector3f dir = new Vector3f(mAngle) * 5 * mScale;
                        ColorF col = new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * progress * alpha);
                        ColorF col2 = new ColorF(mColour2.R, mColour2.G, mColour2.B, mColour2.A * progress * alpha);

                        Game.DrawSprite(Game.TextureIndex.Wing, Position + dir, Position - dir, col, col2, 0.15f * mScale, 0.15f * mScale);
                    }
                    break;

                case ParticleType.Laser:
                    {
                        float progress = mLife / mMaxLife;

                        ColorF c = new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * progress * alpha);

                        float sw = 1;
                        // The streak runs from Position to Position + mVelocity at a fixed width.
                        Game.DrawSprite(Game.TextureIndex.Wing, Position, Position + mVelocity, c, c, 0.05f * sw, 0.05f * sw);

                    }
                    break;
            }

        }
    }
}
