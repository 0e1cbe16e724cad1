/*
 * An undoable editor step that deletes a grid layer by index. It keeps the removed GridLayer
 * object so that Undo can put that same instance back at the same index. Redo deletes it again.
 */
using Jalromex.World;
using Jalromex.Serialisers;
using Jalromex.Maths;

namespace Jalromex.Editors
{
    class MapEditorActionDeleteLayer : MapEditorAction
    {
        GridLayer mLayer;
        int mLayerIndex;

        public MapEditorActionDeleteLayer(Level level, GridLayer toDelete, int layerIndex) : base("Delete Layer", level)
        {
            mLayer = toDelete;
            mLayerIndex = layerIndex;
        }

        public override void Do()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        public override void Undo()
        {
            Level.Grid.InsertExistingLayer(mLayerIndex, mLayer);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
