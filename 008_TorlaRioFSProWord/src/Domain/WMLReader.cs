/*
 * Turns Word interop tables into an XML markup of TABLE, THEAD, TBODY, TR, TH/TD and P elements,
 * with EMPH, BULLIST and MEDIA-OBJECT inside cells, and returns each table as a CDATA section
 * keyed by table. BuildTableXml groups tables by GetGuid, converts lone tables with ConvertToHtml
 * and merges pairs with ConvertToHtmlByMerge. Cell content flows through AppendCell and
 * AppendCellData; nested tables recurse into ConvertToHtml, and paragraph text comes from
 * IncludeStyleInfo, which matches the paragraph against its body XML runs. All writing goes
 * through Enclosure over one XmlWriter, so every Element call must be balanced by an End call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Store;
using Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Domain
{
  public static class WMLReader
  {
    /// <summary>
    /// Character 7 is stripped from every finished table string in RemoveNonValidChar.
    /// </summary>
    private static readonly char EndingChar = Convert.ToChar(7);

    /// <summary>
    /// Fluent wrapper over a single XmlWriter; each method returns the same instance so calls
    /// chain, and the caller tracks open elements itself.
    /// </summary>
    private class Enclosure
    {
      private XmlWriter xml;
      private char RemoveChar = Convert.ToChar(7);

      public Enclosure(XmlWriter writer)
      {
        xml = writer;
      }

      public Enclosure Element(string elementName)
      {
        xml.WriteStartElement(elementName);
        return this;
      }

      public Enclosure Attribute(string name, string value)
      {
        xml.WriteAttributeString(name, value);
        return this;
      }

      public Enclosure End()
      {
        xml.WriteEndElement();
        return this;
      }

      /// <summary>
      /// WriteRaw does no escaping, so the string must already be valid markup or escaped text;
      /// surrounding whitespace is trimmed first.
      /// </summary>
      public Enclosure Append(string raw)
      {
        xml.WriteRaw(raw.Trim());
        return this;
      }

      /// <summary>
      /// Wraps the range text in EMPH with the style as TYPE when GetTextStyle returns something,
      /// otherwise writes the escaped text bare.
      /// </summary>
      public Enclosure AppendTextWithStyle(Range range)
      {
        string typeStr = range.GetTextStyle();
        if (!string.IsNullOrEmpty(typeStr))
        {
          Element("EMPH")
            .Attribute("TYPE", typeStr)
            .Append(SecurityElement.Escape(range.Text))
            .End();
        }
        else
        {
          Append(SecurityElement.Escape(range.Text));
        }
        return this;
      }

      public void Close()
      {
        xml.Close();
      }
    }

    private static IDictionary<string, string> tspBookmarkMapper;

    /// <summary>
    /// Writes the header from the first table only, then one TBODY holding the body rows of both
    /// tables in order; row 1 of the second table is skipped as well, so its header row is dropped.
    /// </summary>
    public static string ConvertToHtmlByMerge(Table tbl, Table with, FSProDocument.ImageList imageList)
    {
      var result = new StringBuilder();
      using (var writer = XmlWriter.Create(result, DefaultXmlWriterSettings()))
      {
        var x = new Enclosure(writer);
        x.Element("TABLE")
         .Attribute("tabletype", tbl.GetTableType().ToString().ToLower());
        TableHeader(tbl.FirstRow(), writer);
        x.Element("TBODY");
        new[] { tbl, with }.ToList().ForEach(t =>
                                                {
                                                  foreach (Row row in t.Rows)
                                                  {
                                                    if (row.Index == 1)
                                                      continue;

                                                    WMLReader.TableRow(imageList, x, row);
                                                  }
                                                });
        // The two End calls close TBODY and then TABLE before the writer is closed.
        x.End();
        x.End().Close();
      }

      return RemoveNonValidChar(result);
    }

    public static string ConvertToHtml(Table table, FSProDocument.ImageList imageList)
    {
      var result = new StringBuilder();

      using (XmlWriter writer = XmlWriter.Create(result, DefaultXmlWriterSettings()))
      {
        var x = new Enclosure(writer);
        x.Element("TABLE")
          .Attribute("tabletype", table.GetTableType().ToString().ToLower());
        TableHeader(table.FirstRow(), writer);
        TableBody(table, writer, imageList);
        x.End().Close();
      }
      return RemoveNonValidChar(result);
    }

    /// <summary>
    /// Returns inline markup for one paragraph: the runs of the matching body XML paragraph, with
    /// EMPH for bold, italic or underline and FSHYPERLINK for hyperlink runs. Blank content gives
    /// an empty string.
    /// </summary>
    public static string IncludeStyleInfo(string docxml, string content, string paraText, string prefix = "")
    {
      if (string.IsNullOrEmpty(content.Trim()))
      {
        return string.Empty;
      }

      // Drops the r: prefix from hyperlink attributes in the content before it is parsed.
      if (content.Contains("<hyperlink r:"))
      {
        content = content.Replace("<hyperlink r:", "<hyperlink ");
      }

      var output = new StringBuilder();
      try
      {
        var xdoc = XDocument.Load(new MemoryStream(Encoding.Unicode.GetBytes(content)));

        // One forward-only reader over docxml serves every hyperlink search in the paragraph, so
        // each search resumes where the last stopped and links are matched in document order.
        using (var reader = XmlReader.Create(new StringReader(docxml)))
        {
          // Element names are matched without namespace.
          foreach (var item in xdoc.Descendants("p"))
          {
            var xLines = string.Empty;
            foreach (var r in item.Descendants("r"))
            {
              XElement x = r as XElement;
              xLines += (string)x.Element("t");
            }
            // Only the first paragraph whose concatenated run text equals the trimmed paragraph
            // text is emitted; if none matches, the result is empty.
            if (paraText.TrimAndRemoveEndingChars(DocReader.EndingChars).Equals(xLines.Trim()))
            {
              foreach (var r in item.Descendants("r"))
              {
                XElement x = r as XElement;
                // Any b, u or i descendant counts, whatever its value attribute says.
                var hasBold = x.Descendants("b").Count() > 0;
                var hasUnderline = x.Descendants("u").Count() > 0;
                var hasItalic = x.Descendants("i").Count() > 0;

                // The prefix is added to every run, not once per paragraph; a run without t gives
                // empty text.
                var text = prefix + SecurityElement.Escape((string)x.Element("t") ?? string.Empty);
                if (x.FirstNode.ToString().Contains("<rStyle val=\"Hyperlink\" />"))
                {
                  string url = "";
                  var anchor = x.Parent.Attribute(XName.Get("anchor"));
                  // Internal link: an anchor of "fs_intro" becomes url "#intro".
                  if (anchor != null && anchor.Value.StartsWith("fs_"))
                  {
                    var name = anchor.Value.Substring("fs_".Length);
                    text = "<FSHYPERLINK><url>#" + name + "</url><name>" + text + "</name></FSHYPERLINK>";
                  }
                  else
                  {
                    //Go to the hlink tag and then extract the URL after the text tag
                    while (reader.ReadToFollowing("w:hlink"))
                    {
                      // The first attribute of w:hlink is taken as the URL, then the next w:t text
                      // is compared with the escaped run text, prefix included.
                      reader.MoveToFirstAttribute();
                      url = reader.Value;
                      reader.ReadToFollowing("w:t");
                      string hLinkText = reader.ReadElementContentAsString();

                      if (SecurityElement.Escape(hLinkText).Equals(text))
                      {
                        text = "<FSHYPERLINK><url>" + SecurityElement.Escape(url) + "</url><name>" + text + "</name></FSHYPERLINK>";
                        break;
                      }
                    }
                  }
                }
                if (hasBold || hasUnderline || hasItalic)
                {
                  var emphType = (hasBold ? "B" : string.Empty) +
              (hasItalic ? "I" : string.Empty) +
              (hasUnderline ? "U" : string.Empty);
                  output.Append("<EMPH TYPE=\"").Append(emphType).Append("\">")
                    .Append(text).Append("</EMPH>");
                }
                else
                {
                  output.Append(text);
                }
              }
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged and whatever was appended before it is returned.
        LogHelper.Error("Cannot read the styled text of a paragraph", ex);
      }
      return output.ToString();
    }
    
    /// <summary>
    /// Tables whose guid is unique are converted alone; for shared guids only the first two tables
    /// are merged and the first is the key.
    /// </summary>
    public static Dictionary<Table, XmlCDataSection> BuildTableXml(List<Table> list, FSProDocument doc)
    {
      Dictionary<Table, XmlCDataSection> sections = new Dictionary<Table, XmlCDataSection>();
      foreach (var e in list.GroupBy(f=> f.GetGuid()).Where(f=> f.Count() == 1))
      {
        var table = e.First();

        var text = ConvertToHtml(table, doc.Images);
        var cleanedText = string.Empty;
        // Up to three cleanup passes, stopping as soon as a pass changes nothing; merged tables
        // skip this cleanup.
        for (int i = 0; i < 3; i++)
        {
          cleanedText = clearLevelNumberedList(text);
          if (cleanedText.Equals(text))
          {
            break;
          }
          text = cleanedText;
        }
        XmlCDataSection content = new XmlDocument().CreateCDataSection(text);
        sections.Add(table, content);
      }

      foreach (var e in list.GroupBy(f => f.GetGuid()).Where(f => f.Count() > 1))
      {
        var t = e.ElementAt(0);
        var text = ConvertToHtmlByMerge(t, e.ElementAt(1), doc.Images);
      
        XmlCDataSection content = new XmlDocument().CreateCDataSection(text);
        sections.Add(t, content); 
      }
      return sections;
    }

    /// <summary>
    /// Drops a line containing "&lt;/BULLIST&gt;" and the next line when that next line contains
    /// "&lt;BULLIST", so a closed list and a following opened one are joined. Relies on each tag
    /// sitting on its own line from the indented writer.
    /// </summary>
    private static string clearLevelNumberedList(string text)
    {
      StringReader sr = new StringReader(text);
      StringWriter sw = new StringWriter();

      var line = sr.ReadLine();
      var PrevLine = string.Empty;
      var found = false;
      var changed = false;
      while (line != null)
      {
        PrevLine = line;
        line = sr.ReadLine();
        if (PrevLine.Contains("</BULLIST>") && line != null && line.Contains("<BULLIST"))
        {
          changed = true;
          found = true;
        }
        else
        {
          // After a match, found makes the following line (the opening BULLIST) be skipped once,
          // then resets.
          if (!found)
          {
            sw.WriteLine(PrevLine);
          }
          else
            found = false;
        }
      }
      // Returns the input itself when nothing changed, so the caller's Equals check ends the loop.
      return changed ? sw.ToString() : text;
    }

    private static string RemoveNonValidChar(StringBuilder result)
    {
      // Character 11 is passed to RemoveNonXmlChar after the ending character.
      char c = (char)11;
      return result.ToString()
        .RemoveNonXmlChar(EndingChar)
        .RemoveNonXmlChar(c);
    }

    /// <summary>
    /// Each cell of the first row becomes TH containing P with styled text; the Ends close P, TH,
    /// then TR and THEAD.
    /// </summary>
    private static void TableHeader(Row firstRow, XmlWriter xml)
    {
      var x = new Enclosure(xml);
      x.Element("THEAD").Element("TR");
      foreach (Cell cell in firstRow.Cells)
      {
        x.Element("TH").Element("P").AppendTextWithStyle(cell.Range).End().End();
      }
      x.End().End();
    }

    private static void TableBody(Table table, XmlWriter xml, FSProDocument.ImageList imageList)
    {
      var x = new Enclosure(xml).Element("TBODY");
      foreach (Row row in table.Rows)
      {
        // Row 1 was already written as the header.
        if (row.Index == 1)
          continue;

        TableRow(imageList, x, row);
      }
      x.End();
    }

    private static void TableRow(FSProDocument.ImageList imageList, Enclosure x, Row row)
    {
      x.Element("TR");
      foreach (Cell cell in row.Cells)
      {
        AppendCell(cell, imageList, x);
      }
      x.End();
    }

    /// <summary>
    /// A cell holding a nested table is written entirely as that table's converted markup, and its
    /// paragraphs are not read separately.
    /// </summary>
    private static void AppendCell(Cell cell, FSProDocument.ImageList imageList, Enclosure x)
    {
      x.Element("TD");
      var newtable = cell.HasTable();

      if (newtable != null)
      {
        x.Append(ConvertToHtml(newtable, imageList));
      }
      else
      {
        foreach (Paragraph para in cell.Range.Paragraphs)
        {
          AppendCellData(para, imageList, x);
        }
      }

      x.End();
    }

    /// <summary>
    /// For list level n, opens n-1 wrapper BULLIST elements named by replacing the style name's
    /// last character with the level, then the paragraph's own BULLIST and ITEM. Example: style
    /// "List 3" at level 3 opens "List 1", "List 2", then "List 3". Each paragraph opens and closes
    /// its own list, which the line cleanup later joins.
    /// </summary>
    private static void AppendCellData(Paragraph para, FSProDocument.ImageList imageList, Enclosure x)
    {
      var styleName = para.GetStyleName();
      var listLevel = FSTools.ListLevel(para.Range);

      if (listLevel != null)
      {
        var type = FSTools.ListIsOrdered(para.Range) ? "OL" : "UL";
        for (int i = 1; i < listLevel; i++)
        {
          var name = styleName.Remove(styleName.Length - 1) + i;
          x.Element("BULLIST")
            .Attribute("Type", type)
            .Attribute("Name", name)
            .Attribute("Liststyle", type);
        }
        x.Element("BULLIST")
          .Attribute("Type", type)
          .Attribute("Name", styleName)
          .Attribute("Liststyle", type)
        .Element("ITEM");
      }

      x.Element("P");

      // Only the first inline shape is checked; if it yields no image, the P stays empty and the
      // paragraph text is not written.
      if (para.Range.InlineShapes.Count > 0)
      {
        var image = para.Range.InlineShapes[1].Range.GetMediaImage();
        if (image != null)
        {
          var name = imageList.Add(image);
          x.Element("MEDIA-OBJECT")
            .Element("IMG")
              .Attribute("SRC", name + ".jpg")
              .Attribute("ALT", string.Empty)
            .End()
          .End();
        }
      }
      else
      {
        string prefix = string.Empty;
        x.Append(WMLReader.IncludeStyleInfo(para.Range.get_XML(false), para.Range.GetBodyXml(), para.Range.Text, prefix));
      }
      x.End();
      if (listLevel != null)
      {
        // Closes the n-1 wrappers after P, then ITEM and the innermost BULLIST.
        for (int i = 1; i < listLevel; i++)
        {
          x.End();
        }
        x.End().End();
      }
    }
    
    /// <summary>
    /// CheckCharacters off lets characters 7 and 11 pass the writer before they are stripped;
    /// Indent puts tags on separate lines for clearLevelNumberedList.
    /// </summary>
    private static XmlWriterSettings DefaultXmlWriterSettings()
    {
      return new XmlWriterSettings()
      {
        CheckCharacters = false,
        Indent = true,
        OmitXmlDeclaration = true
      };
    }
  }
}
