namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// How new maps and blocks are laid out when they are created.
    /// </summary>
    public class ElementCreationSettings
    {
        public MapSettings Map { get; set; }

        public BlockSettings Block { get; set; }

        public class MapSettings
        {
            public bool StartsOnNewPage { get; set; }

            public int NumberOfBlocks { get; set; }
        }

        public class BlockSettings
        {
            public int NumberOfColumns { get; set; }

            public bool ShowBlockLines { get; set; }

            public bool BlockLabelInColumn2 { get; set; }

            public string BlockLabelPlaceholderText { get; set; }
        }
    }
}
