/*
 * An undoable editor step that resizes one grid layer. The constructor duplicates the layer, so
 * the action must be built before Do runs.
 */
using Jalromex.World;
using Jalromex.Maths;

namespace Jalromex.Editors
{
    class MapEditorActionResizeLayer : MapEditorAction
    {
        int mLayerIndex;
        int mNewWidth;
        int mNewHeight;

        GridLayer mCopyOfOldLayer;

        public MapEditorActionResizeLayer(Level level, int layerIndex, int newWidth, int newHeight) : base("Delete Layer", level)
        {
            mNewWidth = newWidth;
            mNewHeight = newHeight;
            mLayerIndex = layerIndex;
            mCopyOfOldLayer = Level.Grid.Layer(mLayerIndex).Duplicate();
        }

        public override void Do()
        {
            // The live layer is resized in place. After an Undo, this resizes the copy that was
            // put back.
            Level.Grid.Layer(mLayerIndex).SetSize(mNewWidth, mNewHeight);
        }

        public override void Undo()
        {
            // Undo puts back a fresh duplicate, so later Redo calls never resize the stored copy.
            Level.Grid.SetLayer(mLayerIndex, mCopyOfOldLayer.Duplicate());
        }

        public override void Redo()
        {
            Do();
        }
    }
}
