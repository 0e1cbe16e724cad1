using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Eufloria
{
    /// <summary>
    /// The files embedded in the game assembly (Game.csproj names each by its file name). Each is
    /// read once and then handed out from the cache.
    /// </summary>
    static class EmbeddedFiles
    {
        private static Dictionary<string, byte[]> mFiles = new Dictionary<string, byte[]>();

        public static byte[] Read(string name)
        {
            byte[] data;
            if (!mFiles.TryGetValue(name, out data))
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                {
                    MemoryStream memory = new MemoryStream();
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }
                mFiles[name] = data;
            }
            return data;
        }
    }
}
