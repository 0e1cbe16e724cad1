/*
 * Reads the material library that goes with a model file. It records, for each material name, the
 * crc of the diffuse texture that material names. Load derives the .mtl name from the model file
 * name and opens a MaterialEntry at each newmtl line. It passes each map_Kd path to the shared
 * TextureLoader through SetTexture.
 */
using System;
using System.Collections.Generic;

using Jalromex.Filing;

namespace Jalromex.Drawing
{
    public class MaterialEntry
    {
        long mTextureCRC = 0;
        public long TextureCRC { get { return mTextureCRC; } }

        internal void SetTexture(string texName)
        {
            // Only the handle's crc is kept; the handle itself is not stored.
            TextureHandle texHandle = TextureLoader.Instance.Load(texName);
            mTextureCRC = texHandle.crc;
        }
    }

    public class ModelMaterialData
    {
        Dictionary<string, MaterialEntry> mMaterials = new Dictionary<string, MaterialEntry>();
        public Dictionary<string, MaterialEntry> Materials { get { return mMaterials; } }

        /// <summary>
        /// The modifier is static, so it applies to every instance. It goes between path and the
        /// texture name: "models/" + "tex/" + "hull.png" gives "models/tex/hull.png".
        /// </summary>
        static string mTexturePathModifier = "";
        public static string TexturePathModifier { get { return mTexturePathModifier; } set { mTexturePathModifier = value; } }

        public ModelMaterialData()
        {
        }

        /// <summary>
        /// path is used only as a prefix for texture names; the .mtl file is read next to
        /// objfilename. A name with no dot gives just "mtl".
        /// </summary>
        public void Load(string path, string objfilename)
        {
            // Keeps everything up to and including the last dot, so "ship.obj" becomes "ship."
            // and then "ship.mtl".
            string filename = objfilename.Substring(0, objfilename.LastIndexOf('.') + 1);
            filename += "mtl";

            string[] file = System.IO.File.ReadAllLines(filename);

            MaterialEntry currentEntry = null;
            foreach (string line in file)
            {
                // A '#' anywhere on a line skips the whole line, not only a line that starts with
                // one.
                if (line.Contains("#"))
                {
                    continue;
                }

                char[] d = { ' ' };
                // The split is on spaces only, and a texture path is cut at its first space.
                string[] fields = line.Split(d, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                    continue;

                if (fields[0] == "newmtl")
                {
                    currentEntry = new MaterialEntry();
                    // Dictionary.Add throws if the same material name appears twice, including
                    // across repeated Load calls.
                    mMaterials.Add(fields[1], currentEntry);
                    continue;
                }

                if (fields[0] == "map_Kd" || fields[0] == "mapKd")
                {
                    currentEntry.SetTexture(path + mTexturePathModifier + fields[1]);
                    continue;
                }
            }
        }
    }
}
