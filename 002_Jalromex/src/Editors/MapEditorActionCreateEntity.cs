/*
 * An undoable map-editor action that creates an entity on a level layer, then adds it to or
 * removes it from that layer.
 */
namespace Jalromex.Editors
{
    class MapEditorActionCreateEntity : MapEditorAction
    {
        int mType;
        int mX;
        int mY;
        bool mActive;
        int mLayer;
        Entities.Entity mCreatedEntity = null;

        public MapEditorActionCreateEntity(int type, int id, int x, int y, bool active, int layer, World.Level level)
            : base("Create Entity", level)
        {
            mType = type;
            mX = x;
            mY = y;
            mActive = active;
            mLayer = layer;
        }

        /// <summary>
        /// The entity is created only on the first Do. Redo reuses it, so undo then redo restores
        /// the same instance rather than a new one.
        /// </summary>
        public override void Do()
        {
            if (mCreatedEntity == null)
            {
                mCreatedEntity = Level.CreateEntity(mType, mX, mY, mActive, Level.Grid.Layer(mLayer));
            }

            Level.Grid.Layer(mLayer).AddEntity(mCreatedEntity); 
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mCreatedEntity);
        }

        public override void Redo()
        {
            this.Do();
        }
    }
}
