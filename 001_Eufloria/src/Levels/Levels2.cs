/*
 * Gives the same level-to-script mapping as Levels, plus l properties that return level data:
 * campaign.level for campaign levels and arena.level for arena levels. Every l property sits
 * directly after a property that reads datalevel.lua, and levels on campaign.lua or arena.lua have
 * none. All campaign l properties read one resource, so they return identical bytes, and the same
 * holds for all arena l properties. Each get calls EmbeddedFiles.Read again; nothing is kept
 * between calls, so the properties can be read in any order.
 */
namespace Eufloria.Levels
{
    /// <summary>
    /// The level scripts played with the new settings (Level_NN, Level_Arena_N) and the level data
    /// that ColonyGame loads for some levels with either settings (Level_NNl, Level_Arena_Nl).
    /// A level with data plays it with the script that leaves the game to the data; the others
    /// play the plain campaign or arena script.
    /// </summary>
    static class Levels2
    {
        /// <summary>
        /// The properties without the l suffix name the same file as their namesakes in Levels,
        /// entry for entry. The l properties are the only thing this class adds.
        /// </summary>
        public static byte[] Level_01 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_02 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        /// <summary>
        /// Level_02l reads campaign.level, the same name every campaign l property reads, so levels
        /// 02 to 25 all get the same data bytes. The l is appended right after the two-digit
        /// number.
        /// </summary>
        public static byte[] Level_02l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_03 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_03l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_04 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_05 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_06 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_07 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_08 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_09 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_10 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_10l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_11 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_12 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_12l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_13 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_13l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_14 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_15 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_16 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_16l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_17 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        public static byte[] Level_18 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_18l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_19 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_19l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_20 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_20l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_21 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_21l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_22 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_22l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_23 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_23l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_24 { get { return EmbeddedFiles.Read("campaign.lua"); } }
        /// <summary>
        /// Level_25 is the last campaign level and, like every datalevel.lua level, is followed by
        /// its l property. Levels on campaign.lua (01, 04 to 09, 11, 14, 15, 17, 24) have no l
        /// property.
        /// </summary>
        public static byte[] Level_25 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_25l { get { return EmbeddedFiles.Read("campaign.level"); } }
        public static byte[] Level_Arena_1 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        /// <summary>
        /// Arena data reads arena.level rather than campaign.level. Here the l follows the
        /// single-digit arena number.
        /// </summary>
        public static byte[] Level_Arena_1l { get { return EmbeddedFiles.Read("arena.level"); } }
        /// <summary>
        /// Arena_2 reads arena.lua and is the only arena level given no Arena_2l property.
        /// </summary>
        public static byte[] Level_Arena_2 { get { return EmbeddedFiles.Read("arena.lua"); } }
        public static byte[] Level_Arena_3 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_3l { get { return EmbeddedFiles.Read("arena.level"); } }
        public static byte[] Level_Arena_4 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_4l { get { return EmbeddedFiles.Read("arena.level"); } }
        public static byte[] Level_Arena_5 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_5l { get { return EmbeddedFiles.Read("arena.level"); } }
        public static byte[] Level_Arena_6 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_6l { get { return EmbeddedFiles.Read("arena.level"); } }
        public static byte[] Level_Arena_7 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_7l { get { return EmbeddedFiles.Read("arena.level"); } }
        public static byte[] Level_Arena_8 { get { return EmbeddedFiles.Read("datalevel.lua"); } }
        public static byte[] Level_Arena_8l { get { return EmbeddedFiles.Read("arena.level"); } }
    }
}
