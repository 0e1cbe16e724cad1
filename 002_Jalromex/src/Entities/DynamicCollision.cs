/*
 * Keeps a flat list of Dynamic objects and answers collision queries against it. AddDynamic and
 * RemoveDynamic keep each object's ObjectCollision reference in step with membership.
 * UpdateDynamicCollision clears every Intersecting flag, then tests pairs of active objects and
 * marks both when they overlap. The point, rectangle and line queries scan the list in order, skip
 * inactive objects and the object to ignore, and filter by colType.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;
using SdlDotNet.Graphics;
using System.Drawing;

namespace Jalromex.Entities
{
    public class DynamicCollision
    {
        public DynamicCollision()
        {
        }

        public virtual void Clear()
        {
            mObjects.Clear();
        }

        public virtual void AddDynamic(Dynamic obj)
        {
            obj.ObjectCollision = this;
            mObjects.Add(obj);
        }

        public virtual void RemoveDynamic(Dynamic obj)
        {
            obj.ObjectCollision = null;
            mObjects.Remove(obj);
        }

        /// <summary>
        /// Walks backwards so that removing an entry does not shift an unvisited one into an index
        /// already passed.
        /// </summary>
        public void RemoveAllDeactivatedOfType(int type)
        {
            for (int i = mObjects.Count - 1; i >= 0; i--)
            {
                Dynamic d = mObjects[i];
                if (d.Type == type && d.Active == false)
                {
                    RemoveDynamic(d);
                }
            }
        }

        /// <summary>
        /// j starts after i, so each unordered pair is tested once; 100 objects cost 4950 tests.
        /// </summary>
        public virtual void UpdateDynamicCollision(float TimeInterval)
        {
            Dynamic D1, D2;

            for (int k = 0; k < mObjects.Count; k++)
            {
                mObjects[k].Intersecting = false; // so DynamicDynamicCollision can "set" again.
            }

            // do potentially expensive collision detection
            for (int i = 0; i < mObjects.Count-1; i++)
            {
                D1 = mObjects[i];

                if (D1.Active == false)
                {
                    continue;
                }

                for (int j = i + 1; j < mObjects.Count; j++)
                {
                    D2 = mObjects[j];

                    if (D2.Active == false)
                    {
                        continue;
                    }

                    // The masks must match both ways. If D1's CollisionFlags share no bit with
                    // D2.CollidesWith, or the reverse, the pair is skipped.
                    if ((D1.CollisionFlags & D2.CollidesWith) == 0) continue;
                    if ((D2.CollisionFlags & D1.CollidesWith) == 0) continue;
                    if (D1.Intersects(D2))
                    {
                        D1.Intersecting = true;
                        D2.Intersecting = true;
                    }
                }
            }


        }

        /// <summary>
        /// Checks only colType against each object's CollisionFlags, not CollidesWith. Returns the
        /// first overlapping object in list order, or null when none qualifies.
        /// </summary>
        public virtual Dynamic IsSolidRect(Rectangle rect, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic d in mObjects)
            {
                if (d.Active == false)
                {
                    continue;
                }

                if (d == objectToIgnore)
                {
                    continue;
                }

                if ((d.CollisionFlags & colType) == 0)
                {
                    continue;
                }

                if (d.Intersects(rect)) return d;
            }
            return null;
        }

        /// <summary>
        /// Same filtering as IsSolidRect, but reports only whether a hit exists.
        /// </summary>
        public virtual bool IsSolidPoint(Vector2f position, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic d in mObjects)
            {
                if (d.Active == false)
                {
                    continue;
                }

                
                if ((d.CollisionFlags & colType) == 0)
                {
                    continue;
                }

                if (d == objectToIgnore)
                {
                    continue;
                }

                if (d.Intersects(position))
                    return true;
            }

            return false;
        }

        public bool IsSolidPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
            Vector2f position = new Vector2f(x, y);
            return IsSolidPoint(position, objectToIgnore, colType);
        }

        public Dynamic GetAtPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
            Vector2f position = new Vector2f(x, y);
            return GetAtPoint(position, objectToIgnore, colType);
        }

        public virtual Dynamic GetAtPoint(Vector2f position, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic d in mObjects)
            {
                if (d.Active == false)
                {
                    continue;
                }

                
                if ((d.CollisionFlags & colType) == 0)
                {
                    continue;
                }

                if (d == objectToIgnore)
                {
                    continue;
                }

                if (d.Intersects(position))
                    return d;
            }

            return null;
        }
        
        /// <summary>
        /// Tests a line to see if a solid object is blocking it
        /// between ystart and yend.
        /// Returns yend if no objects block the line
        /// </summary>
        public int TestCollisionLineV(int x, int ystart, int yend, Dynamic objectToIgnore, CollisionFlags colType)
        {
            // Steps one unit at a time, both ends included. For example, with ystart 0, yend 20
            // and a matching object covering y 12 to 15 at x, it returns 12. A hit exactly at yend
            // gives the same result as no hit, and ystart above yend returns yend untested.
            for (int i = ystart; i <= yend; i++)
            {
                if (IsSolidPoint(x, i, objectToIgnore, colType)) return i;
            }
            return yend;
        }

         /// <summary>
         /// Horizontal counterpart: scans x from xstart to xend on row y, with the same return
         /// rules.
         /// </summary>
         public int TestCollisionLineH(int y, int xstart, int xend, Dynamic objectToIgnore, CollisionFlags colType)
        {
            for (int i = xstart; i <= xend; i++)
            {
                if (IsSolidPoint(i, y, objectToIgnore, colType)) return i;
            }
            return xend;
        }

        /// <summary>
        /// Pushes only the object with the smaller Y, by half a unit along the normalised vector
        /// from obj2 to obj1.
        /// </summary>
        private void ForceDynamicsApart(Dynamic obj1, Dynamic obj2)
        {
            // squared areas of the dynamics
            float area1 = obj1.Area * obj1.Area;
            float area2 = obj2.Area * obj2.Area;
           
            // make at least one object move less than the other
            float refact = 0.5f;

            Vector2f disp = obj1.Position - obj2.Position;

            // Objects closer than 0.01 get no push, which also avoids normalising a near-zero
            // vector.
            if ((disp).Length > 0.01f)
            {
                disp.Normalize();
                Vector2f po1 = disp * refact;
                Vector2f po2 = disp * refact;
                
                // push the top most entity
                if (obj1.Y < obj2.Y)
                {
                    obj1.SetPush(po1);
                }
                else
                {
                    obj2.SetPush(po2);
                }
            }
        }

        /// <summary>
        /// Shared with subclasses that override the virtual methods. Insertion order decides which
        /// object the first-match queries return.
        /// </summary>
        protected List<Dynamic> mObjects = new List<Dynamic>();
    }

}
