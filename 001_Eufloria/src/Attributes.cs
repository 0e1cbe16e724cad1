/*
 * Holds a unit's three attribute values packed into one Vector3f. Energy, Strength and Speed are
 * named views onto its X, Y and Z, in the same order as AttribIndex. IsEqualTo compares the three
 * components within a 0.05 tolerance.
 */
using System;
using Jalromex.Maths;

namespace Eufloria
{
    class Attributes
    {
        /// <summary>
        /// Index of each attribute, in the order they are held in mData and numbered by the filter
        /// buttons.
        /// </summary>
        public enum AttribIndex
        {
            Energy = 0,
            Strength = 1,
            Speed = 2
        }

        static float epsilon = 0.05f;

        public Vector3f mData;

        public float Energy
        {
            get { return mData.X; }
            set { mData.X = value; }
        }

        public float Strength
        {
            get { return mData.Y; }
            set { mData.Y = value; }
        }

        public float Speed
        {
            get { return mData.Z; }
            set { mData.Z = value; }
        }

        public void Set(float en, float str, float spd)
        {
            // Replaces the whole vector; both Set overloads and the property setters write through
            // mData.
            mData = new Vector3f(en, str, spd);
        }

        public void Normalise()
        {
        }
        public void Set(Attributes from)
        {
            mData = new Vector3f(from.Energy, from.Strength, from.Speed);
        }

        public Attributes(float en, float str, float spd)
        {
            Set(en, str, spd);
        }

        /// <summary>
        /// True only when all three components differ by less than 0.05. Energies 0.50 and 0.54
        /// match, while 0.50 and 0.56 do not.
        /// </summary>
        public bool IsEqualTo(Attributes b)
        {
            return (Math.Abs(mData.X - b.mData.X) < epsilon) &&
                   (Math.Abs(mData.Y - b.mData.Y) < epsilon) &&
                   (Math.Abs(mData.Z - b.mData.Z) < epsilon);
        }
    }
}
