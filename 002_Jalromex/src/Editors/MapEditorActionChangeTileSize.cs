/*
 * Editor action that changes the tile width and height of one layer's tile set. The constructor
 * reads the old size, so the action must be built before the change is applied. Undo restores that
 * old size, and Redo simply applies the new size again.
 */
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.World;
using Jalromex.Content;
using Jalromex.Drawing;

namespace Jalromex.Editors
{
	class MapEditorActionChangeTileSize : MapEditorAction
	{
		private int mLayerIndex;
		private int mOldWidth;
		private int mOldHeight;
		private int mNewWidth;
		private int mNewHeight;
		
		public MapEditorActionChangeTileSize(Level level, int layerIndex, int newWidth, int newHeight) :
			base("Change tile size", level)
		{
			mLayerIndex = layerIndex;
			mOldWidth = Level.Grid.Layer(mLayerIndex).TileSet.TileWidth;
			mOldHeight = Level.Grid.Layer(mLayerIndex).TileSet.TileHeight;
			mNewWidth = newWidth;
			mNewHeight = newHeight;
		}
		
		public override void Do()
		{
			Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mNewWidth, mNewHeight);
		}
		
		public override void Undo()
		{
			Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mOldWidth, mOldHeight);
		}
		
		public override void Redo()
		{
			Do();
		}
	}
}
