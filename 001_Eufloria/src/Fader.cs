/*
 * Animates the alpha of a full-screen cover from its current value to 0 or 1 over a set time,
 * shaped by one of four easing curves. Update advances the timer, and Render draws a quad in the
 * backdrop colour plus the background sprite at that alpha. Both do nothing until texture
 * pregeneration is complete, so the timer does not run before then. FadeIn clears the cover and
 * FadeOut fills it.
 */
#region USINGZ

using System;
using System.Drawing;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Tao.OpenGl;

#endregion

namespace Eufloria
{
    public class Fader
    {
        public enum Transition
        {
            Accelerate,
            Decelerate,
            Smooth,
            Linear
        }

        /// <summary>
        /// With these defaults a new Fader runs a three-second smooth fade from opaque to clear
        /// once textures are ready.
        /// </summary>
        private Transition mTransition = Fader.Transition.Smooth;
        private float mDuration = 3;
        private float mTimer = 0;
        private float mStartAlpha = 1;
        private float mEndAlpha = 0;
        private float mAlpha = 1;
        private bool mReady = false;

        public bool Ready
        {
            get { return mReady; }
        }

        public void Update(float time)
        {
            if (!Game.Instance.TexturePregenComplete)
                return;

            if (mReady == false)
            {
                mTimer += time;
                // Clamping the timer to the duration makes the last call land exactly on the end
                // alpha and set Ready.
                if (mTimer > mDuration)
                {
                    mReady = true;
                    mTimer = mDuration;
                }

                float t = mTimer / mDuration;

                switch (mTransition)
                {
                    case Fader.Transition.Accelerate:
                        // Each curve maps 0..1 onto 0..1. At the halfway point Accelerate gives
                        // about 0.29, Decelerate about 0.71 and Smooth 0.5, while Linear leaves t
                        // unchanged.
                        t = (float)(1.0 - System.Math.Cos((t * System.Math.PI) / 2.0));
                        break;

                    case Fader.Transition.Decelerate:
                        t = (float)System.Math.Sin((t * System.Math.PI) / 2.0);
                        break;

                    case Fader.Transition.Smooth:
                        t = (float)(1.0 - ((System.Math.Cos(t * System.Math.PI) + 1.0) * 0.5));
                        break;

                    case Fader.Transition.Linear:
                        break;
                }

                mAlpha = mStartAlpha + ((mEndAlpha - mStartAlpha) * t);
            }
        }

        public void Render()
        {
            if (!Game.Instance.TexturePregenComplete)
                return;

            // Unbinding textures makes the quad draw in plain colour. Its vertices span the screen
            // size in pixels, and Render ignores Ready, so it keeps drawing at the final alpha.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            float a = mAlpha;
            ColorF c = Game.Instance.BackdropColour;
            Gl.glColor4f(c.R, c.G, c.B, a);

            int w = Game.Instance.ScreenWidth;
            int h = Game.Instance.ScreenHeight;

            Gl.glBegin(Gl.GL_QUADS);
            {
                Gl.glVertex2i(0, 0);
                Gl.glVertex2i(w, 0);
                Gl.glVertex2i(w, h);
                Gl.glVertex2i(0, h);
            }
            Gl.glEnd();

            GLSprite sprBg = Game.GetSprite(Game.TextureIndex.Background);
            if (sprBg != null)
            {
                Gl.glDisable(Gl.GL_ALPHA_TEST);
                // The sprite is stretched over the whole screen in white, with alpha set to the
                // fade alpha times the vignette alpha, so it fades together with the cover. Alpha
                // testing is off so faint pixels still draw.
                sprBg.Draw(new Rectangle(0, 0, sprBg.TextureWidth, sprBg.TextureHeight), new Rectangle(0, 0, w, h), Color.FromArgb((int)(byte)(a * Game.Instance.VignetteAlphaAsByte), 255, 255, 255));
            }
        }

        public void FadeIn(float duration)
        {
            FadeIn(duration, Fader.Transition.Smooth);
        }

        public void FadeIn(float duration, Fader.Transition transition)
        {
            StartFade(duration, transition, 0);
        }

        private void StartFade(float duration, Transition transition, float alpha)
        {
            mDuration = duration;
            mTimer = 0;
            // Starting from the present alpha lets a new fade take over a running one without a
            // jump.
            mStartAlpha = mAlpha;
            mEndAlpha = alpha;
            mTransition = transition;
            mReady = false;
        }

        public void FadeOut(float duration)
        {
            FadeOut(duration, Fader.Transition.Smooth);
        }

        public void FadeOut(float duration, Fader.Transition transition)
        {
            StartFade(duration, transition, 1);
        }
    }
}
