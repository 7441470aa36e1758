/*
 * Carries the target font set and a batch of optional style edits, where a null field means leave
 * that setting unchanged.
 */
using System.Drawing;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Admin
{
    public class MultiStyleEditParameters
    {
        public FontSetManager FontSetManager { get; set; }
        public FontSet FontSet { get; set; }

        /// <summary>
        /// A null family name is treated as unset, like the nullable fields below.
        /// </summary>
        public string FontFamily { get; set; }
        public float? FontSize { get; set; }
        public Color? FontColor { get; set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? Underline { get; set; }
        public HAlignment? HAlignment { get; set; }
    }
}
