/*
 * Holds six planes taken from a combined matrix and tests points against them. GenerateFrom must
 * run before any test. It fills the planes in pairs: 0 and 1 from the [i,0] entries, 2 and 3 from
 * [i,1], and 4 and 5 from [i,2]. Each plane is the [i,3] entries plus or minus the paired ones,
 * and none is normalised.
 */
using System;
using Jalromex.Core;

namespace Jalromex.Maths
{
    public class Frustum
    {
        //  Frustum planes n1 * p = d
        public Plane[] Planes = new Plane[6];

        public Frustum()
        {
            for (int i = 0; i < 6; i++)
            {
                Planes[i] = new Plane();
            }

        }

        public void GenerateFrom(Matrix pm)
        {
            Planes[0].a = pm[0, 3] + pm[0, 0];
            Planes[0].b = pm[1, 3] + pm[1, 0];
            Planes[0].c = pm[2, 3] + pm[2, 0];
            Planes[0].d = pm[3, 3] + pm[3, 0];

            Planes[1].a = pm[0, 3] - pm[0, 0];
            Planes[1].b = pm[1, 3] - pm[1, 0];
            Planes[1].c = pm[2, 3] - pm[2, 0];
            Planes[1].d = pm[3, 3] - pm[3, 0];

            Planes[2].a = pm[0, 3] + pm[0, 1];
            Planes[2].b = pm[1, 3] + pm[1, 1];
            Planes[2].c = pm[2, 3] + pm[2, 1];
            Planes[2].d = pm[3, 3] + pm[3, 1];

            Planes[3].a = pm[0, 3] - pm[0, 1];
            Planes[3].b = pm[1, 3] - pm[1, 1];
            Planes[3].c = pm[2, 3] - pm[2, 1];
            Planes[3].d = pm[3, 3] - pm[3, 1];

            Planes[4].a = pm[0, 3] + pm[0, 2];
            Planes[4].b = pm[1, 3] + pm[1, 2];
            Planes[4].c = pm[2, 3] + pm[2,  2];
            Planes[4].d = pm[3, 3] + pm[3, 2];

            Planes[5].a = pm[0, 3] - pm[0, 2];
            Planes[5].b = pm[1, 3] - pm[1, 2];
            Planes[5].c = pm[2, 3] - pm[2, 2];
            Planes[5].d = pm[3, 3] - pm[3, 2];
        }



        /// <summary>
        /// A point passes only if Side is zero or positive for all six planes, so a point lying
        /// exactly on a plane counts as inside.
        /// </summary>
        public bool Contains(Vector3f v)
        {
            for (int i = 0; i < 6; i++)
            {
                if (Planes[i].Side(v) < 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks only planes 0 to 3, so position along the third pair is ignored.
        /// </summary>
        public bool ContainsXY(Vector3f v)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Planes[i].Side(v) < 0) return false;
            }
            return true;
        }


        /// <summary>
        /// Solves planes 0 and 1 for x at the given y and z. Min and Max put the results in order
        /// whichever plane gives the larger value. GetYBounds does the same with planes 2 and 3.
        /// </summary>
        public void GetXBounds(float y, float z, ref float x1, ref float x2)
        {
            float p1 = Planes[0].GetX(y, z);
            float p2 = Planes[1].GetX(y, z);

            x1 = Math.Min(p1, p2);
            x2 = Math.Max(p1, p2);

        }

        public void GetYBounds(float x, float z, ref float y1, ref float y2)
        {
            float p1 = Planes[2].GetY(x, z);
            float p2 = Planes[3].GetY(x, z);

            y1 = Math.Min(p1, p2);
            y2 = Math.Max(p1, p2);

        }


     
    }
}
