/*
 * A growing tree element drawn as a seedling body or wing, using the given attributes, owner and
 * the owning Grass's current scales. Rendering fades it in as the camera zooms in, and draws
 * nothing below a camera scale of 0.25.
 */
using System;
using System.Linq;

using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;

namespace Eufloria
{
    class GrassLeaf : TreeElement
    {
        private Attributes mAttribs;
        private Asteroid mAsteroid;
        private Grass mGrass;
        private Type mType = Type.Body;
        private int mOwner;

        public enum Type
        {
            Body,
            Wing,
            Nose,
        }

        /// <summary>
        /// The base element gets no tree and a new Random of its own for each leaf.
        /// </summary>
        public GrassLeaf(Grass grass, Type type, float initialAngle, float normalAngle, 
            float targetLength, float targetThickness, float growthTime, 
            Vector3f position, Attributes attribs, Asteroid asteroid, int owner) : base(null, new Random(), normalAngle, targetLength, targetThickness,
            growthTime, position)
        {
            mOwner = owner;
            mType = type;
            mGrass = grass;
            mAttribs = attribs;
            mAsteroid = asteroid;
            // The first hinge value is random, between 0.9 and 0.95.
            SetHinge(0.9f + (float)(mRandom.NextDouble() * 0.05f), 3.5f, 3.0f);
            mCurrentAngle = initialAngle;
            mAngleOffset = normalAngle;
            ResetGrowthTime();
        }

        public override void Render(float scale)
        {
            // Below 0.25 the method returns early, so base rendering is skipped too. Between 0.25
            // and 0.4 alpha rises linearly; for example, scale 0.325 gives 0.5.
            float min = 0.25f;
            if (scale < min)
            {
                return;
            }
            float mid = 0.4f;
            float alpha = 1.0f;
            if (scale < mid)
            {
                alpha = (scale - min) / (mid - min);
            }
            else
            {
                alpha = 1.0f;
            }

            // The Nose type has no case here, so it gets only the base rendering.
            switch (mType)
            {
                case Type.Body:

                    float bodyscale = mGrass.DecreasingScale;
                    // DecreasingScale sets the body size, and 1 − DecreasingScale is passed
                    // alongside it.
                    Agent.DrawSeedlingBody(mAttribs, bodyscale, Start, mOwner, 0.0f, 1.0f - bodyscale, 1.0f,
                        CurrentAngle + (float)Math.PI, alpha);

                    break;

                case Type.Wing:
                    // Wings use the larger of LeafScale and DecreasingScale.
                    float wingscale = Math.Max(mGrass.LeafScale, mGrass.DecreasingScale);
                    Agent.DrawSeedlingWing(mAttribs, wingscale, Start, mOwner, 0.0f, 1.0f - wingscale, 1.0f,
                        CurrentAngle + (float)Math.PI, alpha);
                    break;
            }

            base.Render(scale);
        }
    }
}
