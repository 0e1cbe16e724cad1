using System.Collections.Generic;

namespace Jalromex.Audio
{
    /// <summary>
    /// Loaded sounds by nickname.
    /// </summary>
    public class SoundDictionary : Dictionary<string, SdlDotNet.Audio.Sound>
    {
    }
}
