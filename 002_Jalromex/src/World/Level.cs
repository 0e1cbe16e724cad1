/*
 * Ties a LevelGrid of layers to an EntityFactory and passes updates, drawing and resource loading
 * straight to the grid. Load and Save move the grid to and from an XML file whose root holds one
 * map element, and the grid reads and writes the layers beneath that element. Entity creation goes
 * through the factory and gives null when the level has no factory.
 */
using System;
using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.Input;
using Jalromex.Gameplay;
using Jalromex.Animationery;
using Jalromex.Entities;
using Jalromex.Scripting;
using System.Xml;
using Jalromex;
using System.Drawing;
using Jalromex.Misc;

namespace Jalromex.World
{
    public class Level
    {
        EntityFactory mEntityFactory;		// packaged up Level-specific Spawning
        public EntityFactory EntFact { get { return mEntityFactory; } }

        LevelGrid mGrid;
        public LevelGrid Grid
        {
            get { return mGrid; }
        }

        int mMapID = 0;

        /// <summary>
        /// The grid is created with a back-reference to this level before the factory is stored.
        /// </summary>
        public Level(EntityFactory ef) { mGrid = new LevelGrid(this); mEntityFactory = ef; }

        public Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer) { if (mEntityFactory == null) return null; return mEntityFactory.CreateEntity(type, x, y, active, layer); }
        public Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer) { if (mEntityFactory == null) return null; return mEntityFactory.CreateEntitySetId(type, id, x, y, active, layer); }
                            
        public void Load(string filename)
        {
            // Appends ".xml" when it is missing, so "level1" and "level1.xml" read the same file.
            if (filename.EndsWith(".xml")) { }
            else { filename += ".xml"; }
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external resources that it
            // references.
            doc.XmlResolver = null;
            doc.Load(filename);

            XmlNodeList mapslist = doc.GetElementsByTagName("map");
            // More than one map element is rejected; the first one is handed to the grid.
            if (mapslist.Count > 1) throw new Exception("Too many 'map' elements.");

            mGrid.Load((XmlElement)mapslist[0], this);
        }
        public void Save(string filename)
        {
            if (!filename.EndsWith(".xml")) { filename += ".xml"; }
            XmlDocument xd = new XmlDocument();

            XmlAttribute attrib = null;

            // The output is an XML declaration followed by <Level id="..."><map>, with the grid's
            // layers element inside the map element.
            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

            XmlElement root = xd.CreateElement("Level");

            attrib = xd.CreateAttribute("id");
            attrib.Value = String.Format("{0}", mMapID);
            root.Attributes.Append(attrib);

            xd.AppendChild(root);

            XmlElement mapNode = xd.CreateElement("map");

            // The grid writes its layers element into mapNode before mapNode is attached to the
            // root.
            mGrid.Save(xd, mapNode);

            root.AppendChild(mapNode);

            xd.Save(filename);
        }

        public void Update(float TimeInterval)
        {
            mGrid.Update(TimeInterval);
        }

        public void Draw(SdlDotNet.Graphics.Surface surface, Rectangle screenRect, Vector2i worldOriginInScreenSpace, float zoom, float firstLayerZ, float layerZInterval)
        {
            mGrid.Draw(surface, screenRect, worldOriginInScreenSpace, zoom, firstLayerZ, layerZInterval);
        }

        public void LoadResources()
        {
            mGrid.LoadResources();
        }
    }
}
