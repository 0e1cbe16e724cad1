/*
 * Exposes menu_loop and thirteen Milieu tracks as byte arrays. Every getter calls
 * EmbeddedFiles.Read with the one name silence.ogg, so none of the fourteen properties holds data
 * of its own. Nothing is cached, so each get reads the resource again.
 */
namespace Eufloria.Music
{
    /// <summary>
    /// The music tracks EufloriaMusicPlayer plays: track 0 is the menu loop, the others play in
    /// turn during a game. Every track is the same short silent Ogg Vorbis file.
    /// </summary>
    static class Music
    {
        /// <summary>
        /// Because each track names its resource separately, giving one track a different file
        /// means changing only that property's name string.
        /// </summary>
        public static byte[] menu_loop { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Airjet_Yellow { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Burnt_Dusk__Reduction_ { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Empty_Space { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Floral_Piano { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Ghost_Signals { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Halfspeed_Capsule_Growth { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Meander { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___One_Hundred_Fathoms { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Open { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Pink_Leaves { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Sleepership { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Softwhite__Reduction_ { get { return EmbeddedFiles.Read("silence.ogg"); } }
        public static byte[] Milieu___Spheric_Residuals { get { return EmbeddedFiles.Read("silence.ogg"); } }
    }
}
