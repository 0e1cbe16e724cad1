/*
 * Records one tile edit on a level grid so that it can be applied, reverted and applied again. The
 * constructor takes a snapshot of the current tile first, Do and Redo write the new tile, and Undo
 * writes the snapshot back. Each step marks the layer as altered.
 */
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Graphics;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionModifyTile : MapEditorAction
    {
        private int mGridX;
        private int mGridY;
        private int mLayer;

        private LevelTile mPreviousTile;
        private LevelTile mNewTile;

        public MapEditorActionModifyTile(Level level, int gridX, int gridY, int layer,
            LevelTile newTile)
            : base("Modify tile", level)
        {
            // The snapshot is taken at construction, so the action must be created before Do
            // changes the grid.
            mPreviousTile = new LevelTile();
            mPreviousTile.Set(level.Grid.GetTile(gridX, gridY, layer));
            
            mNewTile = newTile;

            mGridX = gridX; mGridY = gridY; mLayer = layer;
        }

        public override void Do()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mNewTile);

            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Undo()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mPreviousTile);

            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Redo()
        {
            Do();
        }
    }
}
