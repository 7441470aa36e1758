/*
 * Holds shared form-state flags and alignment names kept as strings.
 */
namespace TorlaRio.FSPro.Legacy
{
    public static class LegacyConstants
    {
        public static bool frmDefineFontsIsOpen;
        /// <summary>
        /// Null means no font set is selected.
        /// </summary>
        public static string frmDefineFontsSetName = null;
    }

    public static class WdParagraphAlignment
    {
        /// <summary>
        /// String values, so alignments compare as text.
        /// </summary>
        public const string wdAlignParagraphLeft = "left";
        public const string wdAlignParagraphCenter = "center";
        public const string wdAlignParagraphRight = "right";
    }
}
