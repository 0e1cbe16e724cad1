/*
 * Defines undoable editor actions on a Level. The base class holds the level and a display name,
 * and its Do, Undo and Redo do nothing. The new-layer action appends a layer on Do, remembers its
 * index, and deletes that index on Undo.
 */
using System;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorAction : Action
    {
        protected Level Level { get { return mLevel; } }
        Level mLevel; string mName = "";

        public MapEditorAction(string name, Level level) { mLevel = level; mName = name; }
        public virtual void Do() { }
        public virtual void Undo() { }
        public virtual void Redo() { }

        public string GetName() { return mName; }
    }

    class MapEditorActionNewLayer : MapEditorAction
    {
        int mLayerIndex;
        public MapEditorActionNewLayer(Level level) : base("New Layer", level) { }
        public override void Do()
        {
            Level.Grid.AddNewLayer();
            // Read after the add, so this is the index of the appended last layer; Undo assumes no
            // other layer change happens in between.
            mLayerIndex = Level.Grid.NumLayers-1;
        }
        public override void Undo()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }
        public override void Redo()
        {
            // Appends a fresh layer rather than restoring the deleted one, and records its index
            // again.
            Do();
        }
    }
}
