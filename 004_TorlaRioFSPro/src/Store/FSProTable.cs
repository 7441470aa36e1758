/*
 * Describes a table layout, either one of the predefined TableType kinds or a user-defined one,
 * together with its column definitions, persisted through XmlSerializer attributes. The column
 * count and the Columns collection are kept in step by AdjustData only while
 * Constants.IsWindowOpen is true. In that state, setting NumberOfColumns grows or trims the list,
 * and reading a null Columns creates it. When the flag is false, both are stored exactly as
 * assigned. A column width of 1 marks a stretch column, and StretchPercent shares out what the
 * fixed widths leave of 100 among those columns.
 */
using TorlaRio.Core;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
    [Serializable]
    public class FSProTable : NamedItemBase
    {
        /// <summary>
        /// Prefix of the translation keys looked up for builtin column captions in
        /// TranslatedCaption.
        /// </summary>
        public static readonly string ColumnKeyPrefix = "TableCaptions.";

        public enum TableType
        {
            UserDefined,
            IfThen,
            PartDescription,
            PartFunction,
            StageDescription,
            StepAction,
            TopicSeePage,
            WhenThen,
            OneColumn,
            TwoColumn,
            ThreeColumn,
            FourColumn,
            FourColumnOversized,
            Decision,
            OneColumnStandard,
            OneColumnFirstRowStandard,
            OneColumnFirstRowTop,
            OneColumnFirstRowOnlyTop,
            OneColumnFirstRowBottom,
            OneColumnFirstRowTopBottom,
            ThreeColumnFirstRowTop,
            ThreeColumnFirstRowBottom,
            SixColumnParagraph,
            SevenColumnFirstRowTop
        }

        public enum TypeGroup
        {
            PredefinedHeaders,
            NoHeaders,
            UserDefined
        }

        /// <summary>
        /// Backing list for Columns; it can stay null until AdjustData creates it.
        /// </summary>
        ObservableCollection<Column> myColumns;
        int myNrCols;

        [Serializable]
        public class Column
        {
            [XmlIgnore]
            string MyCaption;

            [XmlAttribute]
            public bool IsBuiltin { get; set; }

            [XmlAttribute]
            public string Caption
            {
                get
                {
                    return MyCaption;
                }
                set
                {
                    // Any caption change made while a window is open marks the column as no longer
                    // builtin, so it is shown as typed instead of being translated. Assignments
                    // made while the flag is false, such as during deserialization, keep IsBuiltin
                    // as read.
                    if (Constants.IsWindowOpen)
                        IsBuiltin = false;
                    MyCaption = value;
                }
            }

            public string TranslatedCaption
            {
                get
                {
                    // A builtin caption has its spaces removed and is appended to the prefix to
                    // form the key. For example, "Part Name" looks up "TableCaptions.PartName",
                    // with the raw caption passed as the second argument.
                    return IsBuiltin ? TranslationHelper.GetTranslation(ColumnKeyPrefix + Caption.Replace(" ", string.Empty), Caption) : Caption;
                }
                set
                {
                    // Assigning goes through Caption, so it also clears IsBuiltin while a window
                    // is open.
                    Caption = value;
                }
            }

            [XmlAttribute]
            public decimal Width { get; set; }

            [XmlAttribute]
            public HAlignment Alignment { get; set; }

            public bool IsStretch
            {
                get
                {
                    // A width of exactly 1 marks a stretch column rather than a fixed width of 1;
                    // columns added by AdjustData start this way.
                    return Width == 1;
                }
            }
        }

        public static readonly TableType[] PredefinedTypes = new[]
        {
            TableType.StepAction,
            TableType.IfThen,
            TableType.PartFunction,
            TableType.StageDescription,
            TableType.WhenThen,
            TableType.TopicSeePage
        };

        public static readonly TableType[] NoHeaderTypes = new[]
        {
            TableType.OneColumn,
            TableType.TwoColumn,
            TableType.ThreeColumn,
            TableType.FourColumn,
            TableType.FourColumnOversized
        };

        public string Description { get; set; }

        [XmlAttribute]
        public TableType Type { get; set; }

        [XmlIgnore]
        public bool IsUserDefined { get { return Type == TableType.UserDefined; } }

        [XmlIgnore]
        public TypeGroup Group
        {
            // Every type except UserDefined is reported as PredefinedHeaders, including the kinds
            // in NoHeaderTypes, so this property never returns TypeGroup.NoHeaders.
            get
            {
                if (Type == TableType.UserDefined)
                    return TypeGroup.UserDefined;
                return TypeGroup.PredefinedHeaders;
            }
        }

        [XmlIgnore]
        public string GroupName
        {
            get
            {
                return EnumTranslator.GetEnumText(Group);
            }
        }

        [XmlIgnore]
        public string Text
        {
            get
            {
                // User-defined tables show NameAndSuffix from the base class; all others show the
                // translated enum text.
                if (Type == TableType.UserDefined)
                    return NameAndSuffix;

                return EnumTranslator.GetEnumText(Type);
            }
        }

        [XmlAttribute("oversized")]
        public bool IsOversized { get; set; }

        [XmlAttribute("borders")]
        public bool ShowBorders { get; set; }

        [XmlAttribute("noheaders")]
        public bool NoHeaderRow { get; set; }

        [XmlAttribute("cols")]
        public int NumberOfColumns
        {
            get { return myNrCols; }
            set
            {
                // While a window is open, each change resizes Columns at once. AdjustData(true)
                // leaves a null list alone, so the list itself is only created by reading Columns.
                myNrCols = value;
                if (Constants.IsWindowOpen)
                    AdjustData(true);
            }
        }

        [XmlAttribute("rows")]
        public int NumberOfRows { get; set; }

        [XmlAttribute("rowheight")]
        [Obsolete]
        public int RowHeight { get; set; }

        public ObservableCollection<Column> Columns
        {
            get
            {
                // Lazily creates the list on the first read while a window is open; otherwise a
                // null list is returned as it is.
                if (Constants.IsWindowOpen && myColumns == null)
                    AdjustData(false);
                return myColumns;
            }
            set
            {
                myColumns = value;
            }
        }

        /// <summary>
        /// Example: widths 30, 1, 1 contain one fixed column of 30, so each of the two stretch
        /// columns gets (100 - 30) / 2 = 35. With no stretch columns the result is 0. If the fixed
        /// widths sum to more than 100, the result is negative.
        /// </summary>
        public decimal StretchPercent()
        {
            int strCnt = Columns.Count(x => x.IsStretch);
            if (strCnt == 0)
                return 0m;

            var used = Columns.Where(x => x.Width != 1).Sum(x => x.Width);

            return (100 - used) / strCnt;
        }

        /// <summary>
        /// isNr is true only for calls from the NumberOfColumns setter. Columns are added or
        /// removed only at the end of the list, so existing columns keep their captions and widths.
        /// </summary>
        void AdjustData(bool isNr)
        {
            if (myColumns == null)
            {
                if (isNr)
                    return;
                myColumns = new ObservableCollection<Column>();
            }
            //adjust the columns list based on the NumberOfColumns
            if (myNrCols == 0)
                return; //don't do anything until we know the number of columns

            HAlignment align = HAlignment.Left;
            // New columns copy the first column's alignment. When the list is empty, or is being
            // shrunk, Left is used, and the alignment only matters when columns are added.
            if (myColumns.Count < myNrCols && myColumns.Count > 0)
                align = myColumns.First().Alignment;

            // Example: with 2 columns and myNrCols set to 4, two stretch columns (Width 1) are
            // appended; with myNrCols set to 1, the last column is removed.
            while (myColumns.Count != myNrCols)
            {
                if (myColumns.Count < myNrCols)
                    myColumns.Add(new Column { Alignment = align, Width = 1 });
                else
                    myColumns.RemoveAt(myColumns.Count - 1);
            }
        }
    }
}
