/*
 * Keeps a fixed set of entities created up front and moves them between an active and an inactive
 * list instead of allocating new ones. Get hands out an inactive entity and activates it with the
 * given attributes. Update runs every active entity and moves any that turned inactive back to the
 * inactive list. Shutdown shuts down both lists and empties them.
 */
using System;
using System.Collections.Generic;
using Jalromex.Core;

namespace Eufloria
{
    /// <summary>
    /// Object pool for any object that is more pesky that just a bit vector
    /// </summary>
    class Pool<Entity> where Entity : class, IGameEntity, new()
    {
        protected DeferredList<Entity> mActives = new DeferredList<Entity>();
        protected DeferredList<Entity> mInactives = new DeferredList<Entity>();
        
        public Pool(int size)
        {
            for (int index = 0; index < size; index++)
            {
                mInactives.Add(new Entity());
            }
        }
        /// <summary>
        /// Count and NumActives both report active entities only.
        /// </summary>
        public int Count { get { return mActives.Count; } }
        public Entity this[int index]
        {
            get
            {
                return mActives[index];
            }
        }
       public DeferredList<Entity> Actives { get { return mActives; } }
       public Entity Get(Attributes a)
       {
           // Returns null once all size entities are active; the pool never grows.
           if (mInactives.Count == 0)
               return null;
   
            Entity rv = mInactives[0];
            mActives.Add(rv);
            mInactives.Remove(rv);

            rv.Activate(a);
            return rv;
        }
        public int NumActives
        {
            get
            {
                return mActives.Count;
            }            
        }
        public void Update(float time)
        {
            for (int index = 0; index < mActives.Count; index++)
            {
                mActives[index].Update(time);
                if (!mActives[index].Active)
                {
                    // Removal is deferred so the loop's indices do not shift mid-pass;
                    // ProcessDeferred below applies it.
                    mActives.RemoveDeferred(mActives[index]);
                    mInactives.Add(mActives[index]);
                }
            }
            mActives.ProcessDeferred();
        }
        public void Shutdown()
        {
            foreach (Entity entity in mActives)
                entity.Shutdown();
            foreach (Entity entity in mInactives)
                entity.Shutdown();
            mActives.Clear();
            mInactives.Clear();
        }
    }
}
