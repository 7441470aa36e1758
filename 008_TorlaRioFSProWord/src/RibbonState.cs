/*
 * Holds the flags, lists and selections the Ribbon UI reads, seeded from a Context. The
 * constructor fills Styles from StyleNames.All and then calls Update, which stores the context and
 * copies two of its flags. Every other property keeps its default until other code sets it.
 * Default builds an instance from a fresh Context, with IsAttached and IsAssistedMode off and
 * MnuFSProQSEnable on.
 */
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using System.Collections.Generic;
using System.Linq;
using stdole;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// Container for Ribbon UI state.
    /// </summary>
    public class RibbonState
    {
        public RibbonState(Context ctx)
        {
            // ToList gives each instance its own list, so adding or removing styles here leaves
            // StyleNames.All unchanged.
            Styles = StyleNames.All.ToList();
            this.Update(ctx);
        }

        public static RibbonState Default()
        {
            // The initializer runs after the constructor, so Update has already read the new
            // Context before these three flags are set.
            var rs = new RibbonState(new Context())
            {
                IsAttached = false,
                IsAssistedMode = false,
                MnuFSProQSEnable = true
            };
            return rs;
        }

        public bool IsAttached { get; set; }
        public bool IsAssistedMode { get; set; }
        public Context Context { get; set; }
        public bool EnableTableItems { get; set; }
        public bool CanEnableAccessTable { get; set; }
        public bool CanDeleteTable { get; set; }
        public bool EnableMapReusable { get; set; }
        public bool EnableBlockReusable { get; set; }
        public string CurrentInfoTypeImage { get; set; }
        public List<StyleName> Styles { get; set; }
        public string SelectedStyle { get; set; }
        public bool BtnOrderedListChecked { get; set; }
        public bool BtnBulletsChecked { get; set; }
        public List<FSProTable> CustomTables { get; set; }
        public List<NamedItemBase> CustomFontSets { get; set; }
        public NamedItemBase DefaultFontSet { get; set; }
        public NamedItemBase ActiveFontSet { get; set; }
        public List<ReusableItem> CustomMaps { get; set; }
        public List<ReusableItem> CustomBlocks { get; set; }
        public List<ReusableItem> CustomSections { get; set; }
        public List<ReusableItem> CustomChapters { get; set; }
        public List<ReusableItem> CustomParts { get; set; }
        public bool MnuFSProQSEnable { get; set; }

        /// <summary>
        /// Can be called again to refresh; only Context, CanDeleteTable and EnableTableItems
        /// change, while lists and other flags keep their values. A null ctx throws, since its
        /// members are read directly.
        /// </summary>
        public void Update(Context ctx)
        {
            Context = ctx;
            CanDeleteTable = ctx.CanDeleteTable;
            // Table items are enabled exactly when ctx.InBlock is true.
            EnableTableItems = ctx.InBlock;
        }
    }
}
