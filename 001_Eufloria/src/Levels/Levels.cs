/*
 * Maps campaign levels 01 to 25 and arena levels 1 to 8 each to the bytes of one embedded Lua
 * script, fetched by name through EmbeddedFiles.Read every time a property is read. The class
 * keeps no state and caches nothing, so call order does not matter. Only three resource names
 * occur (campaign.lua, datalevel.lua and arena.lua), so many properties return the same resource's
 * bytes.
 */
namespace Eufloria.Levels
{
    /// <summary>
    /// The level scripts played with the classic settings. Every campaign level plays the plain
    /// campaign script and every arena level the plain arena script; where ColonyGame also loads
    /// level data from Levels2, the level plays that data with the script that leaves the game to
    /// it.
    /// </summary>
    static class Levels
    {
        public static byte[] Level_01 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        /// <summary>
        /// Level_02 is the first level here to read datalevel.lua. The levels that use it (02, 03,
        /// 10, 12, 13, 16, 18 to 23, 25 and arena 1, 3 to 8) are exactly the ones with an l
        /// property in Levels2. A level moved onto or off this script therefore needs its Levels2
        /// entries changed to match.
        /// </summary>
        public static byte[] Level_02 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_03 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_04 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_05 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_06 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_07 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_08 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_09 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_10 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_11 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_12 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_13 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_14 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_15 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_16 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_17 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_18 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_19 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_20 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_21 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_22 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_23 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_24 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_25 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_1 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        /// <summary>
        /// Arena_2 is the only property reading arena.lua. It is also the only arena level without
        /// an Arena_Nl property in Levels2.
        /// </summary>
        public static byte[] Level_Arena_2 { get { return EmbeddedFiles.Read("arena.lua"); } }
        public static byte[] Level_Arena_3 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_4 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_5 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_6 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_7 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_8 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
    }
}
