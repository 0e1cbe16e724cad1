/*
 * Keeps an ordered list of GridLayers for one Level and answers tile questions about them in
 * either tile or pixel coordinates. Pixel coordinates become tile coordinates by integer division
 * by the layer's tile width and height. Updates and draws walk the layers in list order, so a
 * layer's list position sets both its processing order and its depth. Layers can be added at a
 * default size, inserted, replaced, swapped, deleted, and loaded from or saved to XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Jalromex.Animationery;
using Jalromex.Entities;
using Jalromex.Maths;
using Jalromex.Gameplay;
using Jalromex.Scripting;

namespace Jalromex.World
{
    public class LevelGrid
    {
        /// <summary>
        /// Every layer this grid creates is given this level as its owner.
        /// </summary>
        public LevelGrid(Level level) { mLevel = level; }

        public void AddNewLayer()
        {
            mLayers.Add(new GridLayer(mLevel));
            // The new layer is last in the list and takes the default size, which is 32 by 32
            // unless SetDefaultGridSize changed it.
            mLayers[mLayers.Count-1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
        }
        public void InsertExistingLayer(int at, GridLayer layer)
        {
            mLayers.Insert(at, layer);
        }
        public void SetLayer(int at, GridLayer layer) { mLayers[at] = layer; }
        public void DeleteLayer(int layer) { mLayers.RemoveAt(layer); }
        
        public void ClearLayers() { mLayers.Clear(); }

        public void SetDefaultGridSize(int x, int y) { mDefaultGridSizeX = x; mDefaultGridSizeY = y; }

        /// <summary>
        /// Builds two layers and gives layer 1 tile index 1 with all edges solid along its border;
        /// at 32 by 32 that means rows 0 and 31 and columns 0 and 31, with the corners set twice.
        /// </summary>
        void MakeDefaultLevel()
        {
            mLayers.Add(new GridLayer(mLevel));
            mLayers.Add(new GridLayer(mLevel));
            mLayers[0].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
            mLayers[1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);

            for (int iX = 0; iX < mDefaultGridSizeX; ++iX)
            {
                mLayers[1].GetTile(iX, 0).mIndex = 1;
                mLayers[1].GetTile(iX, 0).mSolid = LevelTile.SolidEdges.All;

                mLayers[1].GetTile(iX, mDefaultGridSizeY - 1).mIndex = 1;
                mLayers[1].GetTile(iX, mDefaultGridSizeY - 1).mSolid = LevelTile.SolidEdges.All;
            }

            for (int iY = 0; iY < mDefaultGridSizeY; ++iY)
            {
                mLayers[1].GetTile(0, iY).mIndex = 1;
                mLayers[1].GetTile(0, iY).mSolid = LevelTile.SolidEdges.All;

                mLayers[1].GetTile(mDefaultGridSizeX-1, iY).mIndex = 1;
                mLayers[1].GetTile(mDefaultGridSizeX-1, iY).mSolid = LevelTile.SolidEdges.All;
            }
        }

        public void Save(XmlDocument xd, XmlElement MapNode)
        {
            XmlElement layersNode = xd.CreateElement("layers");
            // Layers are written in list order, and Load reads them back in that order.
            foreach (GridLayer layer in mLayers)
            {
                layer.Save(xd, layersNode);
            }

            MapNode.AppendChild(layersNode);
        }
        public void Load(XmlElement MapNode, Level parent)
        {
            // The first child of the map element is taken as the layers element, which matches
            // what Save writes.
            XmlElement layersNode = (XmlElement)MapNode.FirstChild;

            // Existing layers are dropped before any are read.
            mLayers.Clear();

            // GetElementsByTagName finds layer elements at any depth, in document order.
            XmlNodeList ll = layersNode.GetElementsByTagName("layer");
            foreach (XmlElement l in ll)
            {
                GridLayer layer = new GridLayer(mLevel);
                layer.Load(l, parent);
                mLayers.Add(layer);
            }
        }

        public void Update(float TimeInterval)
        {
            // Each layer runs its update, collision and deferred processing in turn before the
            // next layer starts.
            foreach (GridLayer layer in mLayers)
            {
                layer.Update(TimeInterval);
                layer.UpdateCollision(TimeInterval);
                layer.ProcessDeferred();
            }
        }
        public void Draw(Rectangle screenRect, Vector2i worldOriginInScreenSpace, float zoom, float firstLayerZ, float layerZInterval)
        {
            // Passes a null surface to the full overload.
            Draw(null, screenRect, worldOriginInScreenSpace, zoom, firstLayerZ, layerZInterval);
        }
        public void Draw(SdlDotNet.Graphics.Surface destinationSurface, Rectangle screenRect, Vector2i worldOriginInScreenSpace, float zoom, float firstLayerZ, float layerZInterval)
        {
            // Each layer is drawn one interval deeper than the previous one: a first depth of 0
            // and an interval of 0.5 give 0, 0.5 and 1.0.
            float layerZ = firstLayerZ;
            foreach (GridLayer layer in mLayers)
            {
                layer.Draw(destinationSurface, screenRect, worldOriginInScreenSpace, layerZ, zoom, Color.White, false);
                layerZ += layerZInterval;
            }
        }

        public int NumLayers { get { return mLayers.Count; } }
        /// <summary>
        /// An index at or past the count returns null; a negative index goes to the list and
        /// throws.
        /// </summary>
        public GridLayer Layer(int layer) { if(layer >= mLayers.Count) return null; else return mLayers[layer]; }

        /// <summary>
        /// The bounds include 0 and stop just before Width and Height.
        /// </summary>
        public bool IsInGridTile(int gridX, int gridY, int layer) { if ((gridX >= 0) && (gridX < Layer(layer).Width) && (gridY >= 0) && (gridY < Layer(layer).Height)) return true; else return false; }
        /// <summary>
        /// The pixel bounds are the width in tiles times the tile width: 10 tiles of 16 pixels
        /// accept 0 to 159.
        /// </summary>
        public bool IsInGridWorld(int pixX, int pixY, int layer) { if ((pixX >= 0) && (pixX < (Layer(layer).Width * Layer(layer).TileSet.TileWidth)) && (pixY >= 0) && (pixY < (Layer(layer).Height * Layer(layer).TileSet.TileHeight))) return true; else return false; }
        /// <summary>
        /// Unlike the int overload, 0 is outside here, so a position with X or Y exactly 0 counts
        /// as off the grid.
        /// </summary>
        public bool IsInGridWorld(Vector2f position, int layer) { if ((position.X > 0) && (position.X < (Layer(layer).Width * Layer(layer).TileSet.TileWidth)) && (position.Y > 0) && (position.Y < (Layer(layer).Height * Layer(layer).TileSet.TileHeight))) return true; else return false; }

        public LevelTile GetTile(int gridX, int gridY, int layer) { return mLayers[layer].GetTile(gridX, gridY); }

        /// <summary>
        /// Integer division picks the tile: pixel 37 with 16-pixel tiles falls in tile 2.
        /// </summary>
        public LevelTile GetTileAtWorld(int pixelX, int pixelY, int layer) { if (!IsInGridWorld(pixelX, pixelY, layer)) return null; return mLayers[layer].GetTile(pixelX / Layer(layer).TileSet.TileWidth, pixelY / Layer(layer).TileSet.TileHeight); }	// Gets a reference to the LevelTILE given the pixel world coordinates that fit in it
        public int GetTileTypeTile(int gridX, int gridY, int layer) { if (!IsInGridTile(gridX, gridY, layer)) return -1; return mLayers[layer].GetTile(gridX, gridY).mIndex; }// Returns the index of the TILE at the specified grid coordinate, or -1 outside the grid
        public int GetTileTypeWorld(int pixX, int pixY, int layer) { if (!IsInGridWorld(pixX, pixY, layer)) return -1; return mLayers[layer].GetTile(pixX / Layer(layer).TileSet.TileWidth, pixY / Layer(layer).TileSet.TileHeight).mIndex; }  // Returns the index of the TILE at these coordinates
        /// <summary>
        /// The float position is cast to int, which drops the fraction, before the division.
        /// </summary>
        public int GetTileTypeWorld(Vector2f position, int layer) { if (!IsInGridWorld(position, layer)) return -1; return mLayers[layer].GetTile((int)position.X / Layer(layer).TileSet.TileWidth, (int)position.Y / Layer(layer).TileSet.TileHeight).mIndex; }  // Returns the index of the TILE at these coordinates

        public bool IsSolidWorld(int pixX, int pixY, int layer) { int gridX = pixX / Layer(layer).TileSet.TileWidth; int gridY = pixY / Layer(layer).TileSet.TileHeight; return IsSolidTile(gridX, gridY, layer); }	// Returns true when the indicated grid is solid: no test for whether they exist
        public bool IsSolidWorld(Rectangle collisionRect, int layer)							// Returns true when the grids under this area are solid -- AS RECTANGLES in WORLD COORDINATES!
        {
            // For X 10, width 16 and 16-pixel tiles, the width becomes 15 and Right becomes 25, so
            // tile columns 0 to 1 are tested; a width of 0 is held at 0 rather than going
            // negative.
            Rectangle lastPixelRect = new Rectangle(collisionRect.X, collisionRect.Y, Math.Max(collisionRect.Width - 1, 0), Math.Max(collisionRect.Height - 1, 0));
            Rectangle gridRect = WorldToTile(lastPixelRect, layer);
            // The rectangle is shrunk by one pixel so Right and Bottom name its last covered pixel,
            // and the inclusive <= reaches the tile under that pixel.
            for (int iY = gridRect.Top; iY <= gridRect.Bottom; ++iY)
            {
                for (int iX = gridRect.Left; iX <= gridRect.Right; ++iX)
                {
                    if (IsSolidTile(iX, iY, layer))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result's Right and Bottom are the tiles under the world Right and Bottom, so callers
        /// treat them as inclusive tile bounds, as IsSolidWorld does.
        /// </summary>
        public Rectangle WorldToTile(Rectangle WorldRect, int layer) { Rectangle A = new Rectangle(WorldRect.Left / Layer(layer).TileSet.TileWidth, WorldRect.Top / Layer(layer).TileSet.TileHeight, 0, 0); A.Width = (WorldRect.Right / Layer(layer).TileSet.TileWidth) - A.X; A.Height = (WorldRect.Bottom / Layer(layer).TileSet.TileHeight) - A.Y; return A; }
        /// <summary>
        /// A tile counts as solid when any edge bit in All is set.
        /// </summary>
        public bool IsSolidTile(int x, int y, int layer) { return ((mLayers[layer].GetTile(x, y).mSolid & LevelTile.SolidEdges.All) != 0); }

        public bool IsEqualTo(LevelGrid testGrid)
        {
            // The loops use this grid's layer count and sizes and index testGrid with them, so
            // testGrid must have at least as many layers, each at least as large.
            for(int iL = 0; iL < mLayers.Count; iL++)
            {
                for (int iY = 0; iY < Layer(iL).Height; ++iY)
                {
                    for (int iX = 0; iX < Layer(iL).Width; ++iX)
                    {
                        if (!(testGrid.GetTile(iX, iY, iL).IsEqualTo(GetTile(iX, iY, iL))))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public void SwapLayers(int layer1, int layer2)
        {
            if (layer1 == layer2) return;
            bool l1 = false;
            if (layer1 < 0 || layer1 >= mLayers.Count) { l1 = true; }
            bool l2 = false;
            if (layer2 < 0 || layer2 >= mLayers.Count) { l2 = true; }

            // Equal or out-of-range indices leave the list unchanged.
            if (l1 || l2) return;
            GridLayer GL1 = Layer(layer1);
            GridLayer GL2 = Layer(layer2);
            // Trace for [A, B, C] swapping 0 and 2: removing A gives [B, C], inserting C at 0
            // gives [C, B, C], removing at 2 gives [C, B], and inserting A at 2 gives [C, B, A].
            mLayers.Remove(GL1);
            mLayers.Insert(layer1, GL2);
            mLayers.RemoveAt(layer2);
            mLayers.Insert(layer2, GL1);
        }
        
		public void LoadResources()
        {
            foreach (GridLayer gl in mLayers)
            {
                gl.LoadResources();
            }
        }

        public void SetTile(int gridX, int gridY, int layer, LevelTile newTile)
        {
            // Copies into the existing tile rather than replacing it, then marks the layer as
            // altered.
            GetTile(gridX, gridY, layer).Set(newTile);
            Layer(layer).SetAltered();
        }

        /// <summary>
        /// The index order here is the draw and update order.
        /// </summary>
        List<GridLayer> mLayers = new List<GridLayer>();

        Level mLevel;

        int mDefaultGridSizeX = 32;
        int mDefaultGridSizeY = 32;
    }
}
