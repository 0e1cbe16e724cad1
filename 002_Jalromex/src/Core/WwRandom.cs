/*
 * Extends System.Random with game helpers: floats in a range, random vectors, weighted booleans,
 * compass directions, colours and picks from lists. Most helpers build on NextDouble through
 * RandomInRange or RandomFloat. The list pickers draw an index either with Next or with a
 * RouletteWheel that is given this same generator, so one seed drives all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;
using Jalromex.AI;

namespace Jalromex.Core
{
    public class WwRandom : Random
    {
        public WwRandom() { }
        public WwRandom(Int32 seed) : base(seed) { }

        public float RandomInRange(float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max); for example, min 2, max
            // 6 and a draw of 0.25 give 2 + 0.25 * 4 = 3.
            float random = ((float)NextDouble() * (max - min)) + min;
            return random;
        }

        public Vector2f RandomVector2(float magnitude)
        {
            // Each component lies in [-1, 1) before scaling, so the vector's length varies and can
            // exceed magnitude by up to a factor of about 1.41.
            Vector2f vec = new Vector2f( RandomInRange( -1.0f, 1.0f ), RandomInRange( -1.0f, 1.0f ) );
            return vec * magnitude;
        }

        public Vector3f RandomVector3(float magnitude)
        {
            Vector3f vec = new Vector3f( RandomInRange( -1.0f, 1.0f ), RandomInRange( -1.0f, 1.0f ), RandomInRange( -1.0f, 1.0f ) );
            return vec * magnitude;
        }

        public bool RandomBool()
        {
            return RandomBool(0.5f);
        }

        public bool RandomBool(float probabilityOfTrue)
        {
            // RandomFloat is below 1, so a probability of 1 or more is always true and 0 or less
            // is never true; 0.3 is true on about 30% of calls.
            return RandomFloat() < probabilityOfTrue;
        }

        public float RandomFloat()
        {
            return (float)NextDouble();
        }

        public CompassDir RandomDirection()
        {
            return (CompassDir)Next(4);
        }

        public CompassDir RandomLeftRight()
        {
            // A draw above 0.5 gives West and any other draw gives East.
            return (CompassDir)(NextDouble() > 0.5 ? CompassDir.West : CompassDir.East);
        }

        public ColorF RandomColorF()
        {
            return new ColorF(RandomFloat(), RandomFloat(), RandomFloat(), 1.0f);
        }

        public T PickFromList<T>(List<T> list, bool remove)
        {
            // An empty list yields default(T) and is left untouched.
            if (list.Count == 0)
                return default(T);
            if (list.Count == 1)
            {
                T res = list[0];
                if (remove)
                    list.Clear();
                return res;
            }
            // When remove is true, the caller's list itself loses the picked item.
            int i = Next(list.Count);
            T item = list[i];
            if (remove)
                list.RemoveAt(i);
            return item;
        }

        public T RoulettePickFromList<T>(List<T> list, bool remove) where T : IWeightedItem
        {
            RouletteWheel<int> wheel = new RouletteWheel<int>(this);
            for (int i = 0; i < list.Count; i++)
            {
                T item = list[i];
                float weight = item.GetWeight();
                // Items with zero or negative weight get no slice, so they can never be picked.
                if (weight > 0.0f)
                {
                    // Slices are keyed by list index, so the spun key can be used directly to
                    // index the list.
                    wheel.AddSlice(i, weight);
                }
            }

            if (wheel.NumSlices() == 0)
            {
                T bad = default(T);
                return bad;
            }

            int index = wheel.Spin();
            T result = list[index];
            if (remove)
                list.RemoveAt(index);
            return result;
        }
    }
}
