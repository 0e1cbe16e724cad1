/*
 * Static helpers for splitting an integer total into random or even shares, linear and quadratic
 * interpolation, clamping, angle wrapping, power-of-two tests and degree/radian conversion.
 * RandomlyShare and ScatterInList work as a pair. The first decides how many shares there are and
 * gives each its minimum; the second hands out whatever is left one unit at a time.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.Core
{
    public static class Utils
    {
        public static float EPSILON = 0.000001f;
        public static float PI = (float)Math.PI;
        public static float TWOPI = (float)Math.PI * 2;

        // Utility functions

        public static void Assert(bool cond)
        {
        }

        public static List<int> RandomlyShare(Random rng, int total, int minShareSize)
        {
            return RandomlyShare(rng, total, minShareSize, total);
        }

        /// <summary>
        /// The entry count is drawn between ceil(total/max) and floor(total/min). Example: total
        /// 10, min 2, max 4 gives 3 to 5 entries; with 3, the list starts as [2,2,2] and the
        /// remaining 4 units are scattered without any share passing 4. With total 5, min 3, max 4,
        /// the count is 2, the minimums overrun the total, and the exception is thrown. A zero
        /// minShareSize or maxShareSize divides by zero.
        /// </summary>
        public static List<int> RandomlyShare(Random rng, int total, int minShareSize, int maxShareSize)
        {
            //  Determine number of entries
            int minEntries = (total + maxShareSize - 1) / maxShareSize;
            int maxEntries = total / minShareSize;
            
            int remainingTotal = total;
            int entries = rng.Next(minEntries, maxEntries + 1);
            List<int> list = new List<int>();
            for(int i = 0; i < entries; i++)
            {
                list.Add(minShareSize);
                remainingTotal -= minShareSize;
            }

            if (remainingTotal < 0)
            {
                throw new Exception("RandomlyShare parameter error");
            }

            ScatterInList(rng, remainingTotal, maxShareSize, list);
            return list;
        }




        /// <summary>
        /// Each pass picks a random start and walks forward, wrapping around, to the first element
        /// still below maxElement, adds one there, then starts over. The caller must leave room for
        /// total units below maxElement across the list, or the while loop never exits. An empty
        /// list with total above zero never exits either.
        /// </summary>
        public static void ScatterInList(Random rng, int total, int maxElement, List<int> list)
        {
            int listSize = list.Count;
            // Hand out one unit at a time to a random element that still has room.

            while(total > 0)
            {
                int index = rng.Next(listSize);
                for (int i = 0; i < listSize; i++)
                {
                    int truncIndex = (index + i) % listSize;
                    if (list[truncIndex] < maxElement)
                    {
                        list[truncIndex] += 1;
                        total--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Example: total 10 with share 4 gives [4, 4, 2]; any remainder goes into a last, smaller
        /// entry.
        /// </summary>
        public static List<int> EvenlyShare(int total, int shareSize)
        {
            int numShares = total / shareSize;
            List<int> list = new List<int>();
            for(int c = 0; c < numShares; c++)
            {
                list.Add(shareSize);
                total -= shareSize;
            }

            if (total > 0)
            {
                list.Add(total);
            }

            return list;
        }


        //  0 to 1   y0  to  y1  lerp
        public static float Lerp(float x, float x0, float x1, float y0, float y1, bool clampToRange)
        {
            // clamp t to 0 to 1
            float ratio = (x - x0) / (x1 - x0);
            // Clamping the ratio into 0..1 keeps the result between y0 and y1. Example: x 5 in
            // 0..10 mapped to 100..200 gives ratio 0.5 and 150. x 15 gives 250 unclamped and 200
            // clamped.
            if (clampToRange)
            {
                Clamp(ref ratio, 0.0f, 1.0f);
            }

            // map to y range
            float value = y0 + (y1 - y0) * ratio;
            
            return value;
        }

        // 0 to 1 lerp
        public static float Lerp(float a, float b, float s)
        {
            return (b - a) * s + a;
        }


        /// <summary>
        /// Lerps twice, then lerps between the two results, which traces a quadratic curve with b
        /// as its control point. Example: a 0, b 10, c 0 at s 0.5 gives 5.
        /// </summary>
        public static float BezierLerp(float a, float b, float c, float s)
        {
            return Lerp(  Lerp(a, b, s),   Lerp(b,c,s), s);
        }    


        public static float Clamp(ref float value, float min, float max)
        {
            if (value > max)
            {
                value = max;
            } else if (value < min)
            {
                value = min;
            }
            return value;
        }

        public static int Clamp(ref int value, int min, int max)
        {
            value = Clamp<int>(value, min, max);
            return value;
        }


        public static T Clamp<T>(T value, T min, T max) where T:IComparable<T>
        {
            if (value.CompareTo(max) > 0)
            {
                value = max;
            }
            else if (value.CompareTo(min) < 0)
            {
                value = min;
            }
            return value;
        }


        /// <summary>
        /// Wraps the difference into -PI..PI by adding or removing whole turns. Example: 6.0 minus
        /// 0.2 is 5.8, which is above PI, so one turn is taken off and about -0.48 is returned.
        /// </summary>
        public static float AngularDifference(float comparativeAngle, float angleOrigin)
        {    
            float adjust = TWOPI;  
            float delta = comparativeAngle - angleOrigin;

            while (delta > PI) delta -= adjust;
            while (delta < -PI) delta += adjust;
            return delta;
        }


        public static float NormalizeAngle(float comparativeAngle)
        {
            return AngularDifference(comparativeAngle, 0);
        }


        /// <summary>
        /// The result lies in 0..2PI; an angle of exactly 2PI is left unchanged.
        /// </summary>
        public static float AngularNormalizeCircle(float angle)
        {
            float adjust = TWOPI;
            while (angle > adjust) angle -= adjust;
            while (angle < 0) angle += adjust;
            return angle;
        }



        /// <summary>
        /// Halves while the number is above 1 and fails on any odd remainder; 12 goes to 6, then 3,
        /// then fails. The loop never runs for 1, 0 or negative input, so those all return true.
        /// </summary>
        public static bool IsPowerOf2(int number)
        {
            int rem;
            while (number > 1)
            {
                number = Math.DivRem(number, 2, out rem);
                if (rem != 0)
                    return false;
            }

            return true;
        }

    
        public static bool IsPowerOf2(long number)
        {
            long rem;
            while (number > 1)
            {
                number = Math.DivRem(number, 2, out rem);
                if (rem != 0)
                    return false;
            }

            return true;
        }

        public static float RadToDeg(float p)
        {
            return (p / TWOPI) * 360.0f;
        }

        public static float DegToRad(float p)
        {
            return (p / 360.0f) * TWOPI;
        }
    }
}
