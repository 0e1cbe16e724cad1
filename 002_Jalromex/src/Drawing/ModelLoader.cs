/*
 * Caches Model objects in a static dictionary keyed by the CRC of the lower-cased filename. The
 * first LoadModel call for a name loads it with LoadObj; later calls in any letter case return the
 * same instance. The key is returned so GetModel can fetch the model later, and GetModel gives
 * null for an unknown key.
 */
using System.Collections.Generic;
using Jalromex.Core;
using Tao.OpenGl;
using System;

namespace Jalromex.Drawing
{
    public class ModelLoader
    {
        private static Dictionary<long, Model> mModels = new Dictionary<long, Model>();

        public ModelLoader()
        {
        }

        public static long LoadModel(string filename, out Model model)
        {
            string lowerFilename = filename.ToLower();
            long crc = CRC.GetCrc32(lowerFilename);


            Model m;
            if (!mModels.TryGetValue(crc, out m))
            {
                m = new Model();
                m.LoadObj(filename);
                mModels.Add(crc, m);
            }

            model = m;
            return crc;
        }

        public Model GetModel(long crc)
        {
            Model model;
            if (!mModels.TryGetValue(crc, out model))
            {
                return null;
            }
            return model;
        }

    }
}
