/*
 * Recognises the standard two-column table types from their header texts in any language.
 * CreateTableConversionInfos pairs each type with the translation keys of its two column headers.
 * The two map builders flatten those keys into one array and fetch all translations in a single
 * call. They then read the result at i*2 for the first column and i*2+1 for the second column of
 * entry i.
 */
using System.Collections.Generic;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;

namespace TorlaRio.FSPro.Converters
{
	public static class TableConversionHelper
	{
		public class TableConversionInfo
		{
			public TableType TableType { get; set; }
			public string Cell1TranslationKey { get; set; }
			public string Cell2TranslationKey { get; set; }
		}

		/// <summary>
		/// Returns a fresh list of seven entries on each call; several headers are shared, e.g.
		/// Part by PartDescription and PartFunction, and Then by IfThen and WhenThen.
		/// </summary>
		public static List<TableConversionInfo> CreateTableConversionInfos()
		{
			var l = new List<TableConversionInfo>();
			l.Add(new TableConversionInfo { TableType = TableType.TopicSeePage, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "Topic", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "SeePage" });
			l.Add(new TableConversionInfo { TableType = TableType.StepAction, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "Step", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Action" });
			l.Add(new TableConversionInfo { TableType = TableType.StageDescription, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "Stage", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Description" });
			l.Add(new TableConversionInfo { TableType = TableType.PartDescription, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "Part", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Description" });
			l.Add(new TableConversionInfo { TableType = TableType.PartFunction, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "Part", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Function" });
			l.Add(new TableConversionInfo { TableType = TableType.IfThen, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "If", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Then" });
			l.Add(new TableConversionInfo { TableType = TableType.WhenThen, Cell1TranslationKey = FSProTable.ColumnKeyPrefix + "When", Cell2TranslationKey = FSProTable.ColumnKeyPrefix + "Then" });
			return l;
		}

		public static Dictionary<string, HashSet<TableType>>[] GetTableTypeMapList()
		{
			var all = CreateTableConversionInfos();
			
			var keys = new List<string>();
			foreach (var t in all)
			{
				keys.Add(t.Cell1TranslationKey);
				keys.Add(t.Cell2TranslationKey);
			}
			
			var translations = TranslationHelper.GetAllTranslations(keys.ToArray());
			
			// Index 0 maps first-column header text to table types and index 1 maps second-column
			// text; one text can fit several types, so each value is a set, e.g. a translation of
			// Then maps to IfThen and WhenThen.
			var mapLists = new Dictionary<string, HashSet<TableType>>[] {
				new Dictionary<string, HashSet<TableType>>(),
				new Dictionary<string, HashSet<TableType>>()
			};
			
			for (var i = 0; i < all.Count; ++i)
			{
				var conv = all[i];
				var tableType = conv.TableType;
				
				for (int j = 0; j < 2; ++j)
				{
					var trans = translations[i * 2 + j];
					var map = mapLists[j];
					
					foreach (var tran in trans)
					{
						// Text is kept exactly as returned, and the default string comparer is
						// case-sensitive.
						if (map.ContainsKey(tran)) map[tran].Add(tableType);
						else map.Add(tran, new HashSet<TableType>() { tableType });
					}
				}
			}
			return mapLists;
		}

		public static Dictionary<string, TableType> GetSimpleTableTypeMapList()
		{
			var all = CreateTableConversionInfos();
			
			var keys = new List<string>();
			foreach (var t in all)
			{
				keys.Add(t.Cell1TranslationKey);
				keys.Add(t.Cell2TranslationKey);
			}
			
			var translations = TranslationHelper.GetAllTranslations(keys.ToArray());
			var map = new Dictionary<string, TableType>();
			
			for (int i = 0; i < all.Count; ++i)
			{
				var trans = translations[i * 2];
				for (var j = 0; j < trans.Count; ++j)
				{
					// Pairs the j-th translation of each header, lower-cased and tab-joined, e.g.
					// part, a tab, then description for PartDescription; the second list must hold
					// at least as many items as the first, and the first type to claim a key keeps
					// it.
					var key = trans[j].ToLower() + '\t' + translations[i * 2 + 1][j].ToLower();
					if (!map.ContainsKey(key)) map.Add(key, all[i].TableType);
				}
			}
			return map;
		}
	}
}
