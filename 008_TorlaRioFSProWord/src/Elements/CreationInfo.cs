/*
 * Holds the options that decide which parts to build when a map, its block and its overview are
 * created, filled from defaults, from the new-overview-map user input, or from a title level
 * alone.
 */
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Word.Elements
{
    public class CreationInfo
    {
        public static Map MapDefault()
        {
            return new Map();
        }

        public class Map
        {
            /// <summary>
            /// Defaults to true, so only the user-input constructor can turn the overview map title
            /// off.
            /// </summary>
            private bool _createOverviewMapTitle = true;

            public Map(string maptitle, bool includeBlock = true, string blockTitle = "")
            {
                MapTitle = maptitle;
                IncludeBlock = includeBlock;
                BlockTitle = blockTitle;
            }

            public Map() : this(string.Empty, true, string.Empty)
            {
            }

            //Map creation
            public Map(UIData.NewOverviewMap ip) : this(ip.TitleOfMap, ip.InsertBlock, ip.TitleOfBlock)
            {
                // The block and the overview block both follow the same InsertBlock input, and the
                // overview is always included on this path.
                IncludeOverviewBlock = ip.InsertBlock;
                IncludeTSPTable = ip.AddTSPTable;
                IncludeOverview = true;
                IncludeMap = ip.InsertMap;
                TitleLevel = ip.TitleLevel;
                CreateOverviewMapTitle = ip.CreateOverviewMapTitle;
            }

            //Overview for Map
            public Map(TitleLevel titleLevel) : this(string.Empty, true, string.Empty)
            {
                // Leaves the map and block titles empty while keeping IncludeBlock true from the
                // chained constructor.
                IncludeOverview = true;
                TitleLevel = titleLevel;
            }

            public bool IncludeMap { get; private set; }
            public string MapTitle { get; private set; }

            public bool IncludeBlock { get; set; }
            public bool IncludeOverviewBlock { get; set; }
            public bool IncludeOverview { get; set; }

            public string BlockTitle { get; private set; }
            public bool IncludeTSPTable { get; set; }
            /// <summary>
            /// No constructor here sets it, so it stays false unless a caller sets it.
            /// </summary>
            public bool PreceededByHeading { get; set; }

            public TitleLevel TitleLevel { get; set; }
            public bool CreateOverviewMapTitle
            {
                get => _createOverviewMapTitle;
                set => _createOverviewMapTitle = value;
            }
        }
    }
}
