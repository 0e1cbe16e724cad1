/*
 * A tree of named settings nodes. A node may hold a value, which is kept as a string together with
 * its int and float readings. Children are found, or created when missing, by uppercased name
 * through GetDir, GetDirIndex and the string indexer. Save writes nested "dir" elements under a
 * DysonSettings root marked version 0.3. Load(string) checks that root and version, then
 * Load(XmlElement) fills the tree recursively, merging into existing children. File load and save
 * errors are reported in a dialog, or on the console when loading with no UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Jalromex.Core;
using Jalromex.UI;

namespace Eufloria
{
    internal class VarDir
    {
        /// <summary>
        /// Set once a file has been parsed, even if the root or version check then fails.
        /// </summary>
        private string mLastLoadedFile;
        public string LastLoadedFile
        {
            get { return mLastLoadedFile; }
        }

        private string mName = "DysonSettings";
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                // The CRC32 is recomputed from the name each time Name is assigned.
                mCRC = Jalromex.Core.CRC.GetCrc32(mName);
            }
        }

        private long mCRC;
        public long CRC
        {
            get { return mCRC; }
        }

        /// <summary>
        /// Children are kept in insertion order. GetDir and GetDirIndex reuse an existing name, so
        /// names stay unique among siblings.
        /// </summary>
        List<VarDir> mDirs = new List<VarDir>();

        /// <summary>
        /// The value is held in three forms. mType records which Set filled it, and None marks a
        /// node that only groups children.
        /// </summary>
        private int mInt = 0;
        private float mFloat = 0f;
        private string mValue = "";
        private VarValType mType = VarValType.None;
        public VarValType Type
        {
            get { return mType; }
        }
        public void Set(int value)
        {
            mValue = value.ToString();
            mInt = value;
            mFloat = (float)value;
            mType = VarValType.Int;
        }
        /// <summary>
        /// The int reading truncates. For example, 2.7 gives 2.
        /// </summary>
        public void Set(float value)
        {
            mValue = value.ToString();
            mInt = (int)value;
            mFloat = (float)value;
            mType = VarValType.Float;
        }
        /// <summary>
        /// A string value leaves the int and float readings as they were.
        /// </summary>
        public void Set(string value)
        {
            mValue = value;
            mType = VarValType.String;
        }
        /// <summary>
        /// Both parses are tried, and a failed parse gives 0. For example, "12" gives 12 and 12.0,
        /// "1.5" gives 0 and 1.5, and "abc" gives 0 and 0. The type is not changed.
        /// </summary>
        public void AutoSet(string value)
        {
            mValue = value;
            int tempInt = 0;
            try
            {
                tempInt = int.Parse(value);
            }
            catch { }
            finally
            {
                mInt = tempInt;
            }
            float tempFloat = 0f;
            try
            {
                tempFloat = float.Parse(value);
            }
            catch { }
            finally
            {
                mFloat = tempFloat;
            }
        }
        public int Int
        {
            get { return mInt; }
        }
        public float Float
        {
            get { return mFloat; }
        }
        public string String
        {
            get { return mValue; }
        }

        private VarDir mParent = null;
        public VarDir Parent
        {
            get { return mParent; }
        }

        public VarDir(VarDir parent)
        {
            mParent = parent;
        }
        public List<string> GetDirNames()
        {
            List<string> s = new List<string>();
            for (int i = 0; i < mDirs.Count; ++i)
            {
                s.Add(mDirs[i].Name);
            }
            return s;
        }

        /// <summary>
        /// Writes this node as a "dir" element, adding type and value only for filled nodes.
        /// Children are written recursively, and then the node is attached to the parent.
        /// </summary>
        public void Save(XmlDocument xd, XmlElement parent)
        {
            XmlElement xe = xd.CreateElement("dir");
            XmlAttribute xa = xd.CreateAttribute("name");
            xa.Value = Name;
            xe.Attributes.Append(xa);
            
            // This is a filled node, not just a parent node.
            if (Type != VarValType.None)
            {
                xa = xd.CreateAttribute("type");
                switch (Type)
                {
                    case VarValType.Int:
                        xa.Value = "int";
                        break;
                    case VarValType.Float:
                        xa.Value = "float";
                        break;
                    case VarValType.String:
                        xa.Value = "string";
                        break;
                    case VarValType.None:
                        break;
                }
                xe.Attributes.Append(xa);
                
                xa = xd.CreateAttribute("value");
                xa.Value = mValue;
                xe.Attributes.Append(xa);
            }
            foreach (VarDir dir in mDirs)
            {
                dir.Save(xd, xe);
            }
            parent.AppendChild(xe);
        }

        /// <summary>
        /// Xml node must exist and be named "dir"! So you can use either this to make a whole VarDir tree, or append
        /// a section just fine.
        /// </summary>
        public void Load(XmlElement node)
        {
            // Assigning through Name keeps the CRC in step with the loaded name, uppercased as
            // GetDir stores and looks names up.
            Name = node.GetAttribute("name").ToUpper();
            
            // With no type attribute, the node's type is left as it was and its value is not read.
            string temp = node.GetAttribute("type");
            if (temp != "")
            {
                switch (temp)
                {
                    case "int":
                        mType = VarValType.Int;
                        break;
                    case "float":
                        mType = VarValType.Float;
                        break;
                    case "string":
                        mType = VarValType.String;
                        break;
                    case "none":
                    default:
                        mType = VarValType.None;
                        break;
                }

                // The value's int and float readings are parsed whatever the declared type. An
                // unknown type string becomes None, but the value is still read.
                AutoSet(node.GetAttribute("value"));
            }

            // Load children
            XmlNodeList l = node.ChildNodes;
            // Only "dir" elements count. GetDir reuses a child with the same name, so children
            // missing from the XML are kept.
            foreach (XmlNode n in l)
            {
                if (n is XmlElement)
                {
                    XmlElement e = (XmlElement)n;
                    if (e.Name == "dir")
                    {
                        VarDir dir = GetDir(e.Attributes["name"].Value);
                        dir.Load(e);
                    }
                }
            }
        }
        /// <summary>
        /// A missing file is skipped with no message.
        /// </summary>
        public void Load(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    XmlDocument xd = new XmlDocument();
                    // With no resolver, no external DTDs or entities are fetched while parsing.
                    xd.XmlResolver = null;
                    xd.Load(filename);

                    // Exactly one DysonSettings element must exist anywhere in the document.
                    XmlNodeList nl = xd.GetElementsByTagName("DysonSettings");
                    try
                    {
                        if (nl.Count != 1)
                        {
                            throw new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\".");
                        }
                        foreach (XmlElement e in nl)
                        {
                            if (e.Name != "DysonSettings")
                            {
                                throw new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\".");
                            }
                            XmlAttribute xa = e.Attributes["version"];
                            if (xa != null)
                            {
                                // Only the version that Save writes is accepted.
                                if (xa.Value != "0.3")
                                    throw new Exception("Settings file is obsolete. Expected version 0.3.");
                                // The root element is loaded into this node, so this node's name
                                // becomes DYSONSETTINGS and the file's top-level dirs become its
                                // children.
                                Load(e);
                            }
                            else
                            {
                                throw new Exception("Settings file is corrupt. Expected root node to have a version attribute.");
                            }
                            
                        }
                    }
                    catch
                    {
                        // Rethrowing hands the error to the outer handler, which reports it; the
                        // finally block still records the file name.
                        throw;
                    }
                    finally
                    {
                        mLastLoadedFile = filename;
                    }
                }
            }
            catch (Exception e)
            {
                // The message goes to a dialog when the UI exists, and to the console otherwise.
                if (Game.UI != null)
                {
                    Game.UI.AddWindow(new Dialog("Error loading the file " + filename + ".\nThe error reported was:\n" + e.Message));
                }
                else
                {
                    System.Console.WriteLine("Error loading the file " + filename + ".\nThe error reported was:\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Saves the settings onto disk. If it already exists and the game has the permission to,
        /// then it will be overwritten. Otherwise, no error will result (hopefully!)
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            // Only the children are written under the root element; this node's own name and value
            // are not. Loading the file back puts them under the loading node again.
            XmlDocument xd = new XmlDocument();
            // Add the top-level element, the game name
            XmlAttribute xa = null;

            // The declaration has empty encoding and standalone values.
            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

            XmlElement setRoot = xd.CreateElement("DysonSettings");
            xa = xd.CreateAttribute("version");
            xa.Value = "0.3";
            setRoot.Attributes.Append(xa);
            xd.AppendChild(setRoot);

            foreach (VarDir dir in mDirs)
            {
                dir.Save(xd, setRoot);
            }
            try
            {
                xd.Save(filename);
            }
            catch (Exception e)
            {
                // A failed write is reported in a dialog rather than thrown.
                Game.UI.AddWindow(new Dialog("Couldn't save the file " + filename + ".\nThe error reported was:\n" + e.Message));
            }
        }
        /// <summary>
        /// Saves only the given dir and all underneath it to the given filename.
        /// </summary>
        /// <param name="filename"></param>
        public void Save(VarDir dirToSave, string filename)
        {
            // Writes dirToSave itself as one "dir" under the root, so loading the file adds it as
            // a child of the loading node. This node's own contents are not used.
            XmlDocument xd = new XmlDocument();
            // Add the top-level element, the game name
            XmlAttribute xa = null;

            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

            XmlElement setRoot = xd.CreateElement("DysonSettings");
            xa = xd.CreateAttribute("version");
            xa.Value = "0.3";
            setRoot.Attributes.Append(xa);
            xd.AppendChild(setRoot);

            dirToSave.Save(xd, setRoot);
            try
            {
                xd.Save(filename);
            }
            catch (Exception e)
            {
                Game.UI.AddWindow(new Dialog("Couldn't save the file " + filename + ".\nThe error reported was:\n" + e.Message));
            }
        }

        /// <summary>
        /// If the dir exists, it will be returned, otherwise a new dir will be created and returned.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public VarDir GetDir(string name)
        {
            // Names are stored uppercased, so "Audio" and "AUDIO" refer to the same child.
            name = name.ToUpper();
            // A linear search over the children, comparing against the uppercased name.
            foreach (VarDir dir in mDirs)
            {
                if (dir.Name == name)
                {
                    return dir;
                }
            }
            // A missing child is created with this node as its parent. Assigning Name also sets
            // its CRC.
            VarDir d = new VarDir(this);
            d.Name = name;
            mDirs.Add(d);
            return d;
        }
        /// <summary>
        /// Like GetDir, but returns the position; a newly created child is always last, at Count −
        /// 1.
        /// </summary>
        public int GetDirIndex(string name)
        {
            name = name.ToUpper();
            for (int i = 0; i < mDirs.Count; ++i)
            {
                if (mDirs[i].Name == name)
                {
                    return i;
                }
            }
            // Else we need to make it
            VarDir d = new VarDir(this);
            d.Name = name;
            mDirs.Add(d);
            return mDirs.Count-1;
        }
        /// <summary>
        /// Reading a missing name through this indexer creates that child.
        /// </summary>
        public VarDir this[string name]
        {
            get { return GetDir(name); }
        }
        public VarDir this[int index]
        {
            // An index outside 0 to Count − 1 throws, as List indexing does.
            get { return mDirs[index]; }
        }
        public int Count
        {
            get { return mDirs.Count; }
        }
    }

}
