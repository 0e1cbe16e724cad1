/*
 * Base for factories that build entities by type and give each a sequential id. Subclasses decide
 * how entities are built and which types exist.
 */
using Jalromex.Maths;

namespace Jalromex.Entities
{
    public abstract class EntityFactory
    {
        int mNextID = 0;
        
        protected DynamicCollision mDynamicCollision;

        public EntityFactory(DynamicCollision dc)
        {
            mDynamicCollision = dc;
        }

        public Entity CreateEntity(int type, int x, int y, bool active, World.GridLayer layer)
        {
            return CreateEntitySetId(type, NextID, x, y, active, layer);
        }

        /// <summary>
        /// Increments before returning, so ids start at 1 and every read uses one up.
        /// </summary>
        protected int NextID
        {
            get { mNextID++; return mNextID;}
        }

        public abstract Entity CreateEntitySetId(int type, int id, int x, int y, bool active, World.GridLayer layer);

        public abstract int[] GetEntitySet();
    }
}
