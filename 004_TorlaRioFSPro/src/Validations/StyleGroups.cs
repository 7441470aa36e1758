/*
 * Lists fixed groups of style names by position: outside a block, outside or inside a table,
 * inside a block table and its first column, a table's first row, and data rows at level 1 or
 * deeper. The arrays have the same type as Context.ValidStyles. They overlap, for example
 * TOCTitle, MapTitleContinued, PublicationTitle and MemoLine are in both OutsideBlock and
 * OutsideTable.
 */
using TorlaRio.FSPro.Domain;

namespace TorlaRio.FSPro.Validations
{
	public class StyleGroups
	{
		 public static readonly StyleName[] OutsideBlock = new StyleName[] 
		 { StyleNames.MapTitle, StyleNames.MapTitleContinued, StyleNames.PartTitle
		 , StyleNames.ChapterTitle, StyleNames.SectionTitle, StyleNames.PublicationTitle
		 , StyleNames.TOCTitle, StyleNames.MemoLine
		 , StyleNames.TOC1, StyleNames.TOC2, StyleNames.TOC3, StyleNames.TOC4, StyleNames.TOC5
		};
		
		/// <summary>
		/// BlockLine and BlockLineContinued are in this group but not in OutsideBlock.
		/// </summary>
		public static readonly StyleName[] OutsideTable = new StyleName[] 
		 { StyleNames.BlockLine, StyleNames.TOCTitle, StyleNames.MapTitleContinued
		 , StyleNames.PublicationTitle, StyleNames.MemoLine, StyleNames.BlockLineContinued
		};
		
		/// <summary>
		/// This group and InsideBlockTable differ in TableText, TableHeaderText and SubLabel;
		/// TableText and TableHeaderText are only here, SubLabel only there.
		/// </summary>
		public static readonly StyleName[] InsideTable = new StyleName[] 
		{ StyleNames.TableText, StyleNames.BlockText, StyleNames.BulletText1, StyleNames.BulletText2, StyleNames.BulletText3
		, StyleNames.NumberedList1, StyleNames.NumberedList2, StyleNames.NumberedList3
		, StyleNames.TableHeaderText, StyleNames.NoteText, StyleNames.Caption
		};
		
		public static readonly StyleName[] InsideBlockTable = new StyleName[] 
		{ StyleNames.BlockText, StyleNames.BulletText1, StyleNames.BulletText2, StyleNames.BulletText3
		, StyleNames.NumberedList1, StyleNames.NumberedList2, StyleNames.NumberedList3, StyleNames.NoteText
		, StyleNames.SubLabel, StyleNames.Caption
		}; 
		
		/// <summary>
		/// Has just the two block label styles, and neither appears in any other group.
		/// </summary>
		public static readonly StyleName[] InsideBlockTableCol1 = new StyleName[] 
		{ StyleNames.BlockLabel, StyleNames.BlockLabelContinued
		};
		
		/// <summary>
		/// TableHeaderText and TableText are allowed here, while the data row groups below have
		/// TableText and TableSubHeader but not TableHeaderText.
		/// </summary>
		public static readonly StyleName[] InsideTableRow1 = new StyleName[] 
		{ StyleNames.TableHeaderText, StyleNames.TableText
		};
		
		public static readonly StyleName[] InsideTableDataRowLevel1 = new StyleName[] 
		{ StyleNames.TableText, StyleNames.BulletText1, StyleNames.BulletText2, StyleNames.BulletText3 
		, StyleNames.NumberedList1, StyleNames.NumberedList2, StyleNames.NumberedList3, StyleNames.NoteText
		, StyleNames.TableSubHeader, StyleNames.Caption
		};

		/// <summary>
		/// Holds the same ten names in the same order as InsideTableDataRowLevel1, so editing one
		/// group leaves the other unchanged.
		/// </summary>
		public static readonly StyleName[] InsideTableDataRowLevel2AndGreater = new StyleName[]
		{ StyleNames.TableText, StyleNames.BulletText1, StyleNames.BulletText2, StyleNames.BulletText3
		, StyleNames.NumberedList1, StyleNames.NumberedList2, StyleNames.NumberedList3, StyleNames.NoteText
		, StyleNames.TableSubHeader, StyleNames.Caption
		};
	}
}
