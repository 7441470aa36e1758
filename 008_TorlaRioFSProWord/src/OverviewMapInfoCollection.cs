/*
 * Associates four heading styles with the settings for saving content as a reusable item: level,
 * input purpose, item type, path function and name. A fixed array is indexed by style into a
 * dictionary when the type initializes. Each public method looks a style up there and returns one
 * setting or, for SetDefaultPath, invokes the entry's function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.UI.Dialogs;

namespace TorlaRio.FSPro.Word
{
    internal static class OverviewMapInfoCollection
    {
        public class OverviewMapInfo
        {
            public StyleName StyleName { get; private set; }
            public int Level { get; private set; }
            public InputPurpose InputPurpose { get; private set; }
            public ReusableItemType ItemType { get; private set; }
            public Action<string> SaveFunction { get; private set; }
            public string Name { get; private set; }
            /// <summary>
            /// Built on each read from Name, so the Chapter entry gives MnuCustomChapters.
            /// </summary>
            public string MenuName { get { return string.Format("MnuCustom{0}s", Name); } }
            public OverviewMapInfo(StyleName styleName, int level, InputPurpose inputPurpose, ReusableItemType itemType, Action<string> saveFunction, string name)
            {
                StyleName = styleName;
                Level = level;
                InputPurpose = inputPurpose;
                ItemType = itemType;
                SaveFunction = saveFunction;
                Name = name;
            }
        }

        /// <summary>
        /// Levels run from 0 for Part up to 2, and Section and Map share level 2, so a level alone
        /// does not identify a style.
        /// </summary>
        private static readonly OverviewMapInfo[] _infoList =
        {
            new OverviewMapInfo(StyleNames.PartTitle, 0, InputPurpose.SaveAsReusablePart, ReusableItemType.Part, SetPartPath, "Part"),
            new OverviewMapInfo(StyleNames.ChapterTitle, 1, InputPurpose.SaveAsReusableChapter, ReusableItemType.Chapter, SetChapterPath, "Chapter"),
            new OverviewMapInfo(StyleNames.SectionTitle, 2, InputPurpose.SaveAsReusableSection, ReusableItemType.Section,  SetSectionPath, "Section"),
            new OverviewMapInfo(StyleNames.MapTitle, 2, InputPurpose.SaveAsReusableMap, ReusableItemType.Map, SetMapPath, "Map"),
        };

        /// <summary>
        /// Declared after _infoList because static initializers run in textual order; moved above
        /// it, the array would still be null here. ToDictionary throws if two entries share a
        /// StyleName, so each style may appear only once.
        /// </summary>
        private static readonly Dictionary<StyleName, OverviewMapInfo> _infoMap = _infoList.ToDictionary(i => i.StyleName);

        /// <summary>
        /// Every lookup below uses the indexer, so a style outside the four entries throws
        /// KeyNotFoundException rather than returning a default.
        /// </summary>
        public static OverviewMapInfo GetMapInfo(StyleName styleName)
        {
            return _infoMap[styleName];
        }

        public static InputPurpose GetInputPurpose(StyleName styleName)
        {
            return _infoMap[styleName].InputPurpose;
        }

        public static ReusableItemType GetReusableItemType(StyleName styleName)
        {
            return _infoMap[styleName].ItemType;
        }

        public static int GetLevel(StyleName styleName)
        {
            return _infoMap[styleName].Level;
        }

        public static string GetMenuName(StyleName styleName)
        {
            return _infoMap[styleName].MenuName;
        }

        public static void SetDefaultPath(StyleName styleName, string path)
        {
            _infoMap[styleName].SaveFunction(path);
        }

        private static void SetPartPath(string path)
        {
        }

        private static void SetChapterPath(string path)
        {
        }

        private static void SetSectionPath(string path)
        {
        }

        private static void SetMapPath(string path)
        {
        }
    }
}
