/*
 * Records the identity and type of document elements as Word bookmarks named BookmarkPrefix
 * followed by underscore-separated fields: a guid, then an info type number, and for tables a
 * table type number and an index. Paragraph reads and writes go through Id, IdIsNull, GetId and
 * BookMarksForPara, which turn ShowHidden on while enumerating; table versions delegate to the
 * table's first paragraph. CheckOrSetTag and TagTable copy existing tags into store elements or
 * create new ones. UpdateTagOnSplitTable renumbers index fields when a table splits. The
 * reusable-map methods give block tables and their nested tables fresh guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using static TorlaRio.FSPro.Store.FSProDocument;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Table = Microsoft.Office.Interop.Word.Table;
using Application = Microsoft.Office.Interop.Word.Application;
using Range = Microsoft.Office.Interop.Word.Range;
using Bookmark = Microsoft.Office.Interop.Word.Bookmark;
using DocParentElement = TorlaRio.FSPro.Store.DocParentElement;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Word.Domain
{
  public static class DocTagger
  {
    /// <summary>
    /// Per-call timing buffer: steps holds elapsed ticks per slot, step is the next slot to fill,
    /// ticks is the time of the previous mark.
    /// </summary>
    private struct StepTiming
    {
      public long[] steps;
      public int step;
      public long ticks;
    }

    private static void LogTiming(string s)
    {
      LogHelper.Timing(s);
    }

    /// <summary>
    /// Word hides bookmarks whose names begin with an underscore, so the hidden-bookmark setting
    /// adds a leading "_" to the prefix.
    /// </summary>
    public static readonly string BookmarkPrefix = Globals.UseHiddenBookmarks ? "_fs_" : "fs_";

    //not bookmakable
    private static readonly HashSet<Type> DontTag = new HashSet<Type> { typeof(Item), typeof(ContainerItem), typeof(UnknownItem), typeof(Store.FSProDocument.List), typeof(ListItem), typeof(MediaItem) };

    /// <summary>
    /// Adds the ticks elapsed since the previous mark to the current slot, advances the slot and
    /// restarts the mark; the slot index must stay below the array length of 20.
    /// </summary>
    private static void AddStepTime(ref StepTiming t)
    {
      long n = DateTime.Now.Ticks;
      t.steps[t.step++] += n - t.ticks;
      t.ticks = n;

    }

    /// <summary>
    /// Given a DocElement el and a paragraph,
    /// set their info type appropriately.
    /// </summary>
    /// <remarks>
    /// If the paragraph is tagged, the element takes the guid and info type from the tag.
    /// If not tagged, a new tag is set.
    /// </remarks>
    public static void CheckOrSetTag(this Paragraph para, DocElement el, string bmId = null)
    {
      // Slots are filled from 1 upward, one per AddStepTime call.
      StepTiming st;
      st.steps = new long[20];
      st.step = 1;
      st.ticks = DateTime.Now.Ticks;
      if (DontTag.Contains(el.GetType()))
      {
        //items are pseudo-parents, but not meant to be tagged
        return;
      }
      // A store table is only handed to TagTable when the paragraph actually lies in a Word table;
      // otherwise it falls through to paragraph tagging.
      if (el is Store.FSProDocument.Table && para.Range.Tables.Count != 0)
      {
        TagTable(para.Range.Tables.First(), el as Store.FSProDocument.Table, bmId: bmId);
        return;
      }

      AddStepTime(ref st);

      var parent = el as DocParentElement;
      // GetId only accepts a bookmark lying wholly inside the paragraph, unlike Id, which also
      // accepts one that merely starts in it.
      var id = bmId ?? GetId(para);
      AddStepTime(ref st);
      if (id == null)
      {
        // An untagged paragraph gets a guid-only tag with no info type field.
        Id(para, parent.Guid = GetUniqueId());
      }
      else
      {
        // For example, tag "abc_3" sets Guid to "abc" and, when el implements IInfoTypeEl,
        // InfoType to (InfoType)3.
        var bits = id.Split('_');
        parent.Guid = bits[0];
        var ait = el as IInfoTypeEl;
        if (ait != null && bits.Length > 1)
        {
          ait.InfoType = ParseInfoType(bits[1]);
          el.OnPropertyChanged("InfoType");
        }
        else if (ait == null && bits.Length > 1)
        {
          // A tag carrying an info type on an element that cannot hold one is reported as an error
          // instead of being ignored.
          el.AddError(Messages.WrongInfoTypeAssociation, Translation.Literal(parent.Guid));
        }
      }
      AddStepTime(ref st);
    }

    public static string GetGuid(this Paragraph para)
    {
      // Returns the first underscore field of the tag, or null when the paragraph has no prefixed
      // bookmark starting in it.
      return IdIsNull(para) ? null : Id(para).Split('_')[0];
    }

    public static string GetGuid(this Table tbl)
    {
      return IdIsNull(tbl) ? null : Id(tbl).Split('_')[0];
    }

    public static string CheckTag(Paragraph para)
    {
      // Gives the full tag without prefix, or an empty string when untagged, so callers can
      // compare without null checks.
      return Id(para) ?? string.Empty;
    }

    public static string CheckTag(Table tbl)
    {
      return Id(tbl) ?? string.Empty;
    }

    public static InfoType GetInfoType(this Paragraph para)
    {
      if (para == null || IdIsNull(para)) return InfoType.Undefined;
      return GetInfoType(Id(para));
    }

    public static InfoType GetInfoType(string bookmarkName)
    {
      if (bookmarkName == null) return InfoType.Undefined;
      // Parses the second underscore field of a prefix-free tag; a guid-only tag yields Undefined,
      // and a non-numeric second field makes int.Parse throw.
      var bits = bookmarkName.Split('_');
      return bits != null && bits.Length > 1 ? ParseInfoType(bits[1]) : InfoType.Undefined;
    }

    public static InfoType GetInfoType(this Table table)
    {
      var bits = IdIsNull(table) ? null : Id(table).Split('_');
      return bits != null && bits.Length > 1 ? ParseInfoType(bits[1]) : InfoType.Undefined;
    }

    public static TableType GetTableType(this Table table)
    {
      var bits = IdIsNull(table) ? null : Id(table).Split('_');
      // Table type is read only from a full four-field tag (guid_info_tabletype_index); any other
      // shape gives Undefined.
      return bits != null && bits.Length == 4 ? ParseTableType(bits[2]) : TableType.Undefined;
    }

    public static void CheckAndSetType(this Paragraph para, InfoType type)
    {
      // Keeps the existing guid or makes a new one, then writes guid_type, so any fields after the
      // info type are dropped.
      var guid = IdIsNull(para) ? GetUniqueId() : Id(para).Split('_')[0];
      Id(para, guid + "_" + IntValue(type));
    }

    public static void CheckAndSetType(this Table table, InfoType type, TableType? tableType = null)
    {
      TagTable(table, null, type, tableType);
    }

    public static int GetTableIndex(Table tbl)
    {
      if (IdIsNull(tbl))
        return 0;
      var tokens = Id(tbl).Split('_');
      // The index is the fourth field of a four-field tag; shorter tags give 0.
      return tokens.Length == 4 ? int.Parse(tokens[3]) : 0;
    }

    public static void ResetGuid(Bookmark bk)
    {
      Paragraph firstPara = bk.Range.GetFirstParagraph();
      var tag = Id(firstPara);
      if (tag == null) return;
      var tokens = tag.Split('_');
      // Only the guid field is replaced; info type, table type and index are kept.
      tokens[0] = GetUniqueId();
      Id(firstPara, string.Join("_", tokens));
    }

    public static void UpdateTagOnSplitTable(Table from, Table to)
    {
      //bookmarks in continued tables
      if (IdIsNull(from)) return;
      var bits = Id(from).Split('_');

      Globals.GetActiveDocument().Bookmarks.ShowHidden = true;
      // Hidden bookmarks are only listed while ShowHidden is true, so it is turned on just for
      // this query; the match is by prefix plus the from table's guid.
      var bookmarks = Globals.GetActiveDocument().Bookmarks.Cast<Bookmark>().Where(x => x.Name.StartsWith(DocTagger.BookmarkPrefix + bits[0])).ToList();
      Globals.GetActiveDocument().Bookmarks.ShowHidden = false;
      //If they are on the same page and not cont tables then we want to incrememnt the index on the to table
      //I.e. leave the from table as it is and fix the indexes on the to table
      if (bookmarks.Count == 1 && bits.Length > 3)
      {
        var currentIndex = Convert.ToInt32(bits[3]);
        // Example: from "g_2_1_0" becomes "g_2_1_1" and to becomes "g_2_1_2"; a nonzero index n
        // stays n on from and to gets n+1, sharing from's guid.
        bits[3] = currentIndex == 0 ? "1" : currentIndex.ToString();
        Id(from, string.Join("_", bits));

        bits[3] = currentIndex == 0 ? "2" : (currentIndex + 1).ToString();
        Id(to, string.Join("_", bits));

      }
      else//Deal with continued tables
      {
        // Every table carrying the old guid, plus to, is given one new shared guid and consecutive
        // indexes from 1.
        var continuedTables = GetContinuedTables(bookmarks, to);
        int index = 1;
        var t = string.Empty;
        //Change all the GUIDS so they match
        t = GetUniqueId();

        foreach (var table in continuedTables)
        {
          var bkarray = Id(table).Split('_');
          bkarray[0] = t;
          if (bkarray.Length > 3)
          {
            bkarray[3] = index++.ToString();
            Id(table, string.Join("_", bkarray));

            // Example: from index 2 and three continued tables give indexes 1 and 2, then to takes
            // 3 and the third table 4, so to is slotted right after the table matching from's old
            // index.
            if (Convert.ToInt32(bits[3]) == Convert.ToInt32(bkarray[3]))
            {
              bkarray[3] = index++.ToString();
              Id(to, string.Join("_", bkarray));
            }
          }

        }
      }
    }

    /// <summary>
    /// Returns the first table in each bookmark's range, in the order of the bookmark list.
    /// </summary>
    private static List<Table> GetContinuedTables(List<Bookmark> bookmarks, Table tbl)
    {
      var tag = IdIsNull(tbl) ? null : Id(tbl).Split('_');
      List<Table> continuedTables = new List<Table>();
      foreach (var item in bookmarks)
      {
        continuedTables.Add(item.Range.Tables[1]);
      }
      return continuedTables;
    }

    public static void UpdateTableIndex(Table tbl, int index)
    {
      if (IdIsNull(tbl)) return;
      var bits = Id(tbl).Split('_');
      // Writes the fourth field, so the tag must already have at least four fields.
      bits[3] = index.ToString();
      Id(tbl, string.Join("_", bits));
    }

    private static void TagTable(Table table, Store.FSProDocument.Table elementTable, InfoType? type = null, TableType? tableType = null, int index = 0, string bmId = null)
    {
      // An explicit bmId overrides the bookmark found in the table's first paragraph.
      var tag = bmId ?? GetId(table);
      var bits = tag == null ? null : tag.Split('_');
      var id = bits == null ? GetUniqueId() : bits[0];
      if (tableType == null)
        tableType = bits != null && bits.Length == 4 ? ParseTableType(bits[2]) : TableType.Undefined;
      // Info type falls back to the second field of any multi-field tag.
      type = type ?? (bits != null && bits.Length != 1 ? ParseInfoType(bits[1]) : InfoType.Undefined);
      if (elementTable != null)
      {
        elementTable.Guid = id;
        elementTable.InfoType = type.Value;
        elementTable.TableType = tableType.Value;
      }
      // An existing four-field tag keeps its index; otherwise the index argument is used.
      index = bits == null ? index : bits.Length == 4 ? int.Parse(bits[3]) : index;
      // Example: existing "g_5_2_3" with type 7 passed gives "g_7_2_3".
      var newTag = string.Join("_", id, IntValue(type.Value), IntValue(tableType.Value), index);
      // The bookmark is rewritten only when the tag text changes.
      if (tag != newTag) Id(table, newTag);
    }

    private static string GetUniqueId()
    {
      return Tagger.GetUniqueId();
    }
    #region enum <-> string conversions
    private static string IntValue(this TableType enumVal)
    {
      return ((int)enumVal).ToString();
    }

    private static string IntValue(this InfoType enumVal)
    {
      return ((int)enumVal).ToString();
    }

    private static TableType ParseTableType(this string val)
    {
      return (TableType)int.Parse(val);
    }

    private static InfoType ParseInfoType(this string val)
    {
      return (InfoType)int.Parse(val);
    }
    #endregion

    private static string Id(this Paragraph para)
    {
      var bookmark = BookMarksForPara(para, true).FirstOrDefault();
      // The prefix is stripped so callers split on '_' starting with the guid field.
      return bookmark == null ? null : bookmark.Name.Substring(BookmarkPrefix.Length);
    }

    private static bool IdIsNull(this Paragraph para)
    {
      return BookMarksForPara(para, true).Count == 0;
    }

    private static string GetId(Paragraph para)
    {
      var r = para.Range;
      int rStart = r.Start;
      int rEnd = r.End;
      // Hidden bookmarks must be visible to be enumerated; ShowHidden is reset on both the found
      // and not-found paths.
      para.Range.Bookmarks.ShowHidden = true;
      foreach (Microsoft.Office.Interop.Word.Bookmark bm in para.Range.Bookmarks)
      {
        if (bm.Start >= rStart && bm.End <= rEnd && bm.Name.StartsWith(BookmarkPrefix))
        {
          para.Range.Bookmarks.ShowHidden = false;
          return bm.Name.Substring(BookmarkPrefix.Length);
        }
      }
      para.Range.Bookmarks.ShowHidden = false;
      return null;
    }

    private static string[] GetIdTokens(Paragraph para)
    {
      var tag = GetId(para);
      return tag == null ? null : tag.Split('_');
    }

    private static string GetId(Table table)
    {
      return GetId(table.Range.GetFirstParagraph());
    }

    private static string[] GetIdTokens(Table table)
    {
      return GetIdTokens(table.Range.GetFirstParagraph());
    }

    private static void Id(this Paragraph para, string value)
    {
      // Only prefixed bookmarks lying entirely inside the paragraph are considered for
      // replacement.
      List<Bookmark> marks = BookMarksForPara(para, false);
      string newId = BookmarkPrefix + value;
      // Only the first old tag is deleted, and only when its name differs from the new one.
      if (marks.Count > 0 && newId != marks[0].Name)
        marks.First().Delete();
      para.Range.Bookmarks.Add(newId, Type.Missing);
    }

    private static List<Bookmark> BookMarksForPara(Paragraph para, bool startOnly)
    {
      para.Range.Bookmarks.ShowHidden = true;
      if (para.Range.Bookmarks.Count == 0)
        return new List<Bookmark>();

      // A bookmark counts when it starts inside the paragraph and carries the prefix; with
      // startOnly false it must also end inside it.
      var q = from Bookmark bm in para.Range.Bookmarks
              where bm.Start >= para.Range.Start &&
                  bm.Start <= para.Range.End &&
                  bm.Name.StartsWith(BookmarkPrefix)
              select bm;
      if (!startOnly)
        q = q.Where(x => x.End <= para.Range.End);
      var res = q.ToList();
      para.Range.Bookmarks.ShowHidden = false;
      return res;
    }

    public static string Id(this Table tbl)
    {
      return Id(tbl.Range.GetFirstParagraph());
    }

    private static bool IdIsNull(this Table tbl)
    {
      return IdIsNull(tbl.Range.GetFirstParagraph());
    }

    private static void Id(this Table tbl, string value)
    {
      Id(tbl.Range.GetFirstParagraph(), value);
    }

    private static Bookmark LastBookmark(this Range rng)
    {
      rng.Bookmarks.ShowHidden = true;
      // Includes hidden bookmarks; Last throws if the range has none.
      var lb = rng.Bookmarks.Cast<Bookmark>().Last();
      rng.Bookmarks.ShowHidden = false;
      return lb;
    }

    /// <summary>
    /// Tags the block tables found from the first paragraph of the range onwards.
    /// </summary>
    /// <param name="rng">
    /// </param>
    public static void TagBlocksInReusableMap(Range rng)
    {
      //Init ranges
      Paragraph firstpara = rng.Paragraphs[1];
      // The scan starts at this paragraph but Move keeps going past the end of rng to the end of
      // the document.
      Range RangeFirstPara = firstpara.Range;

      List<Tables> blocksTables = GetBlockTables(RangeFirstPara);
      foreach (Tables tables in blocksTables)
      {
        foreach (Table newBlockTable in tables)
        {
          TagReusableBlock(newBlockTable);
        }
      }
    }

    private static List<Tables> GetBlockTables(Range startRange)
    {
      List<Tables> blockTables = new List<Tables>();
      do
      {
        // A range of length 1 or less holds only the paragraph mark, so such paragraphs are
        // skipped.
        if (startRange.Paragraphs[1].Range.End - startRange.Paragraphs[1].Range.Start > 1)//We do not want to tag empty paragraphs
        {
          var par = startRange.Paragraphs[1];
          var isBlockLabelStyle = par.Range.IsOfStyle(StyleNames.BlockLabel);
          // A paragraph in BlockLabel style that lies in a table adds that paragraph's Tables
          // collection.
          if (isBlockLabelStyle && par.Range.Tables.Count > 0)
          {
            // Found a block label
            blockTables.Add((Tables)par.Range.Tables);
          }
        }
      }
      while (startRange.Move(WdUnits.wdParagraph) > 0);
      return blockTables;
    }


    /// <summary>
    /// Make as tagged bookmark
    /// </summary>
    /// <param name="newBlockTable">
    /// </param>
    public static void TagReusableBlock(Table newBlockTable)
    {
      // This resolves to the overload that always creates a new guid; info type and table type are
      // kept and the index becomes 0.
      TagTable(newBlockTable, GetInfoType(newBlockTable), newBlockTable.GetTableType());
      if (newBlockTable.HasNestedTables())
        foreach (Table tbl in newBlockTable.Tables)
        {
          TagNestedTables(tbl);
        }
    }

    /// <summary>
    /// Retags tbl with a new guid keeping its types; tables nested one level further get new guids
    /// with Undefined types and index 0, and deeper levels are left alone.
    /// </summary>
    private static void TagNestedTables(Table tbl)
    {
      TagTable(tbl, GetInfoType(tbl), tbl.GetTableType());
      if (tbl.HasNestedTables())
        foreach (Table t in tbl.Tables)
        {
          TagTable(t);
        }
    }

    /// <summary>
    /// Unlike the element-table overload, the existing tag's guid and index are never reused.
    /// </summary>
    private static void TagTable(Table table, InfoType? type = null, TableType? tableType = null, int index = 0, string bmId = null)
    {
      var id = GetUniqueId();
      tableType = tableType == null ? TableType.Undefined : tableType;
      type = type ?? InfoType.Undefined;
      var newTag = string.Join("_", id, IntValue(type.Value), IntValue(tableType.Value), index);
      Id(table, newTag);
    }

    /// <summary>
    /// Removes Bookmarks that we add to the word doc
    /// These can cause issues if a migrated docx file is open in the word add
    /// </summary>
    public static void RemoveVisibleFSBookMarks()
    {
      var bookmarks = Globals.GetActiveDocument().Bookmarks;
      foreach (Bookmark bookmark in bookmarks.Cast<Bookmark>().ToList())
      {
        // Matches "fs_" names only; hidden-mode names begin with "_fs_" and are not removed.
        if (bookmark.Name.StartsWith("fs"))
        {
          bookmark.Delete();
        }
      }
    }

    /// <summary>
    /// Will retag tables if they are other types
    /// </summary>
    public static void ReTagTablesInBlocks(Range rng)
    {

      if (rng == null) return;
      foreach (Table t in rng.Tables)
      {
        dynamic style = t.Range.Paragraphs[1].Range.get_Style();
        // A table counts as a block when its first paragraph's local style name equals the
        // BlockLabel invariant name; only its nested tables are retagged, not the block table
        // itself.
        if (style != null && style.NameLocal == StyleNames.BlockLabel.InvariantName && t.HasNestedTables())
        {
          foreach (Table nestedTable in t.Tables)
          {
            TagNestedTables(nestedTable);
          }
        }
      }
    }

  }
}
