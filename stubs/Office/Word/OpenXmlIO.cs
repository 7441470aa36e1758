// Stand-in for Word's object model (Microsoft.Office.Interop.Word): reading and writing a story as OpenXml (WordOpenXML, InsertXML, fragments, .docx files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using CP = DocumentFormat.OpenXml.CustomProperties;
using EP = DocumentFormat.OpenXml.ExtendedProperties;
using VT = DocumentFormat.OpenXml.VariantTypes;
using W = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Microsoft.Office.Interop.Word
{
    internal static class OpenXmlIO
    {
        internal sealed class Fragment
        {
            public readonly List<OpenXmlElement> Blocks = new List<OpenXmlElement>();
            public readonly List<W.Style> Styles = new List<W.Style>();
            public W.Numbering Numbering;
            /// <summary>The main part's relationships by id: an image's bytes or a hyperlink's address.</summary>
            public readonly Dictionary<string, object> Rels = new Dictionary<string, object>();
        }

        private static readonly Tuple<WdListNumberStyle, W.NumberFormatValues>[] NumFmts =
        {
            Tuple.Create(WdListNumberStyle.wdListNumberStyleArabic, W.NumberFormatValues.Decimal), Tuple.Create(WdListNumberStyle.wdListNumberStyleUppercaseRoman, W.NumberFormatValues.UpperRoman),
            Tuple.Create(WdListNumberStyle.wdListNumberStyleLowercaseRoman, W.NumberFormatValues.LowerRoman), Tuple.Create(WdListNumberStyle.wdListNumberStyleUppercaseLetter, W.NumberFormatValues.UpperLetter),
            Tuple.Create(WdListNumberStyle.wdListNumberStyleLowercaseLetter, W.NumberFormatValues.LowerLetter), Tuple.Create(WdListNumberStyle.wdListNumberStyleOrdinal, W.NumberFormatValues.Ordinal),
            Tuple.Create(WdListNumberStyle.wdListNumberStyleOrdinalText, W.NumberFormatValues.OrdinalText), Tuple.Create(WdListNumberStyle.wdListNumberStyleNone, W.NumberFormatValues.None)
        };

        // A paragraph border element by WdBorderType (-1 to -4), a border line by WdLineStyle.
        private static readonly Type[] BorderEls = { typeof(W.TopBorder), typeof(W.LeftBorder), typeof(W.BottomBorder), typeof(W.RightBorder) };
        private static readonly W.BorderValues[] LineStyles = { W.BorderValues.Nil, W.BorderValues.Single, W.BorderValues.Dotted, W.BorderValues.DashSmallGap };

        /// <summary>The list templates of a numbering part, one per numId, made when first asked for.</summary>
        private sealed class Lists
        {
            private readonly W.Numbering _n;
            private readonly Document _doc;
            private readonly Dictionary<int, ListTemplate> _made = new Dictionary<int, ListTemplate>();
            public Lists(W.Numbering n, Document doc) { _n = n; _doc = doc; }

            public ListTemplate Get(int numId, Func<ListTemplate> orElse)
            {
                if (numId == 0) return null;
                if (_made.TryGetValue(numId, out var t)) return t;
                var num = _n?.Elements<W.NumberingInstance>().FirstOrDefault(x => x.NumberID?.Value == numId);
                var abs = _n?.Elements<W.AbstractNum>().FirstOrDefault(x => x.AbstractNumberId?.Value == num?.AbstractNumId?.Val?.Value);
                _made[numId] = t = abs == null ? orElse() : new ListTemplate(abs.MultiLevelType?.Val?.Value == W.MultiLevelValues.Multilevel);
                foreach (var x in abs?.Elements<W.Level>() ?? Enumerable.Empty<W.Level>())
                {
                    var l = t.Levels[Math.Max(0, Math.Min(8, x.LevelIndex?.Value ?? 0))];
                    l.StartAt = x.StartNumberingValue?.Val?.Value ?? 1;
                    l.NumberStyle = NumFmts.FirstOrDefault(f => f.Item2 == x.NumberingFormat?.Val?.Value)?.Item1 ?? WdListNumberStyle.wdListNumberStyleArabic;
                    l.NumberFormat = x.LevelText?.Val?.Value ?? "";
                    string sid = x.ParagraphStyleIdInLevel?.Val?.Value;
                    l.LinkedStyle = sid == null ? "" : _doc.StyleList.FirstOrDefault(z => z.Id == sid)?.NameLocal ?? sid;
                    l.Alignment = x.LevelJustification?.Val?.Value == W.LevelJustificationValues.Right ? WdListLevelAlignment.wdListLevelAlignRight : WdListLevelAlignment.wdListLevelAlignLeft;
                    var ind = x.PreviousParagraphProperties?.Indentation;
                    l.TextPosition = Tw(ind?.Left ?? ind?.Start);
                    l.NumberPosition = l.TextPosition - Tw(ind?.Hanging);
                    if (x.LevelSuffix?.Val?.Value == W.LevelSuffixValues.Nothing) l.TrailingCharacter = WdTrailingCharacter.wdTrailingNone;
                }
                return t;
            }
        }

        // ---------------- reading ----------------

        private static Fragment From(WordprocessingDocument pkg)
        {
            var f = new Fragment();
            var body = pkg.MainDocumentPart?.Document?.Body;
            if (body != null) f.Blocks.AddRange(body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e.CloneNode(true)));
            var styles = pkg.MainDocumentPart?.StyleDefinitionsPart?.Styles;
            if (styles != null) f.Styles.AddRange(styles.Elements<W.Style>().Select(s => (W.Style)s.CloneNode(true)));
            var main = pkg.MainDocumentPart;
            if (main == null) return f;
            f.Numbering = (W.Numbering)main.NumberingDefinitionsPart?.Numbering?.CloneNode(true);
            foreach (var h in main.HyperlinkRelationships) f.Rels[h.Id] = h.Uri.OriginalString;
            foreach (var ip in main.ImageParts)
                using (var ms = new MemoryStream()) { using (var st = ip.GetStream()) st.CopyTo(ms); f.Rels[main.GetIdOfPart(ip)] = ms.ToArray(); }
            return f;
        }

        private static bool IsFlat(string xml) => xml.Contains("http://schemas.microsoft.com/office/2006/xmlPackage");

        internal static Fragment ReadXml(string xml)
        {
            if (IsFlat(xml)) { using (var pkg = WordprocessingDocument.FromFlatOpcString(xml)) return From(pkg); }
            var f = new Fragment();
            string trimmed = xml.TrimStart();
            if (trimmed.StartsWith("<?xml")) trimmed = trimmed.Substring(trimmed.IndexOf("?>") + 2).TrimStart();
            if (trimmed.Contains("<w:document")) f.Blocks.AddRange(new W.Document(trimmed).Body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e.CloneNode(true)));
            else f.Blocks.AddRange(new W.Body(trimmed).ChildElements.Select(e => e.CloneNode(true)));
            return f;
        }

        private static bool IsZip(byte[] bytes) => bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K';

        private static T WithPackage<T>(string path, Func<WordprocessingDocument, T> read) => WithPackage(File.ReadAllBytes(path), read);

        /// <summary>
        /// Bytes that start with "PK" are opened as a package, and anything else is parsed as flat
        /// OPC UTF-8 text, so .doc, .rtf or plain text files cannot be read here, unlike Word,
        /// which opens them.
        /// </summary>
        private static T WithPackage<T>(byte[] bytes, Func<WordprocessingDocument, T> read)
        {
            if (IsZip(bytes))
                using (var ms = new MemoryStream(bytes))
                using (var pkg = WordprocessingDocument.Open(ms, false))
                    return read(pkg);
            using (var pkg = WordprocessingDocument.FromFlatOpcString(Encoding.UTF8.GetString(bytes)))
                return read(pkg);
        }

        internal static Fragment ReadFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            return IsZip(bytes) ? WithPackage(bytes, From) : ReadXml(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Replaces the range with the fragment. At a collapsed point, or over a range ending with a paragraph mark, its paragraphs go in
        /// whole before what follows; as in Word, over any other range its last paragraph gives its formatting to the one it lands in.
        /// </summary>
        internal static void Insert(Range r, Fragment f)
        {
            var s = r.Story;
            var lists = new Lists(f.Numbering, s.Doc);
            var b = new Builder(s, ImportStyles(s.Doc, f.Styles, false, lists), lists, f.Rels);
            b.Blocks(f.Blocks, null);
            bool whole = r._end == r._start || r._end < s.Length && s.Text[r._end - 1] == '\r';
            int p = s.Clamp(r._start);
            s.Delete(r._start, r._end);
            p = s.Clamp(p);
            var items = b.Items;
            if (!whole && items.Count > 0 && items[items.Count - 1].Key == '\r' && items[items.Count - 1].Value.Cell == null)
            {
                var last = items[items.Count - 1].Value.Para;
                items.RemoveAt(items.Count - 1);
                if (s.ParaStart(p) == p && s.IsMark(p)) { var keep = s.Chars[p].Para; s.Chars[p].Para = last; last.ListLevel = keep.ListLevel; }
            }
            if (items.Count == 0) { r._start = r._end = p; return; }
            s.InsertChars(p, items, r, b.Tables);
            r._start = p;
            r._end = p + items.Count;
            foreach (var m in b.Marks.Where(m => m.Item2 >= 0 && m.Item3 >= 0))
            {
                s.Marks.RemoveAll(x => x.Name == m.Item1);
                s.Marks.Add(new Bookmark(m.Item1, new Range(s, p + Math.Min(m.Item2, items.Count), p + Math.Min(m.Item3, items.Count))));
            }
            foreach (var fl in b.Fields) s.Fields.Add(new Field(new Range(s, p + fl.Item1, p + fl.Item2), Field.TypeOf(fl.Item3), fl.Item3));
            foreach (var x in b.Pictures) s.Shapes.Add(new InlineShape(new Range(s, p + x.Item1, p + x.Item1 + 1)) { Width = x.Item2, Height = x.Item3, Image = x.Item4 });
            foreach (var h in b.Links) { h.Item3.Range = new Range(s, p + h.Item1, p + h.Item2); h.Item3.TextToDisplay = h.Item3.Range.Text; s.Links.Add(h.Item3); }
        }

        private static Dictionary<string, Style> ImportStyles(Document doc, IEnumerable<W.Style> styles, bool overwrite, Lists lists)
        {
            var map = new Dictionary<string, Style>();
            var linked = new List<Tuple<Style, W.NumberingProperties>>();
            foreach (var ws in styles)
            {
                string id = ws.StyleId?.Value ?? "", name = ws.StyleName?.Val?.Value ?? id, alias = ws.Aliases?.Val?.Value;
                var type = ws.Type?.Value == W.StyleValues.Character ? WdStyleType.wdStyleTypeCharacter : ws.Type?.Value == W.StyleValues.Table ? WdStyleType.wdStyleTypeTable
                    : ws.Type?.Value == W.StyleValues.Numbering ? WdStyleType.wdStyleTypeList : WdStyleType.wdStyleTypeParagraph;
                // As Word reads it, a style's alias follows its name ("Heading 4,Map Title").
                var st = (alias == null ? doc.StyleOrNull(name) : doc.StyleOrNull(name + "," + alias) ?? doc.StyleOrNull(name))
                    ?? doc.StyleList.FirstOrDefault(z => z.BuiltIn && z.Id == id);
                bool fresh = st == null;
                if (fresh) { st = new Style(doc, alias == null ? name : name + "," + alias, type, id); doc.StyleList.Add(st); }
                if (fresh || overwrite)
                {
                    // Only the style's own properties are read: its basedOn parent is not
                    // followed, so values it would inherit are missing, unlike Word.
                    var pp = ParaOf(ws.StyleParagraphProperties?.OuterXml, null, null);
                    if (pp != null) ParagraphFormat.Copy(pp, st.Para);
                    var lvl = ws.StyleParagraphProperties?.OutlineLevel?.Val;
                    if (lvl != null) st.Outline = lvl.Value + 1;
                    foreach (var bx in ws.StyleParagraphProperties?.ParagraphBorders?.Elements<W.BorderType>() ?? Enumerable.Empty<W.BorderType>())
                    {
                        // Only the top, left, bottom and right borders are kept; between and bar
                        // borders, and each border's spacing, shadow and theme colour, are
                        // dropped, unlike Word.
                        int i = Array.IndexOf(BorderEls, bx.GetType());
                        if (i < 0) continue;
                        var bo = st.Borders[(WdBorderType)(-1 - i)];
                        bo.LineStyle = (WdLineStyle)Math.Max(0, Array.IndexOf(LineStyles, bx.Val?.Value ?? W.BorderValues.Nil));
                        bo.LineWidth = (WdLineWidth)(bx.Size?.Value ?? 4);
                        bo.Color = Rgb(bx.Color?.Value, WdColor.wdColorAutomatic);
                    }
                    var rp = ws.StyleRunProperties;
                    if (rp != null) { var c = CharOf(new W.RunProperties(rp.OuterXml), null); st.Font = new Font(() => new[] { c }); }
                    var np = ws.StyleParagraphProperties?.NumberingProperties;
                    if (np?.NumberingId?.Val != null) linked.Add(Tuple.Create(st, np));
                }
                map[id] = st;
            }
            // Linked once all styles are in, so that each list level can name its style.
            foreach (var x in linked)
            {
                var lt = lists.Get(x.Item2.NumberingId.Val.Value, () => new ListTemplate(true));
                if (lt == null) continue;
                int? level = x.Item2.NumberingLevelReference?.Val?.Value + 1 ?? lt.Levels.FirstOrDefault(l => l.LinkedStyle == x.Item1.NameLocal)?.Index;
                x.Item1.LinkToListTemplate(lt, level ?? 1);
            }
            return map;
        }

        private static ParaProps ParaOf(string pPrXml, Dictionary<string, Style> styles, Document doc)
        {
            if (pPrXml == null) return null;
            var x = new W.ParagraphProperties(pPrXml);
            return ParaOf(x, styles, doc);
        }

        private static ParaProps ParaOf(W.ParagraphProperties pPr, Dictionary<string, Style> styles, Document doc)
        {
            Style st = null;
            string id = pPr?.ParagraphStyleId?.Val?.Value;
            if (id != null && styles != null && !styles.TryGetValue(id, out st)) st = doc?.StyleList.FirstOrDefault(z => z.Id == id);
            st = st ?? doc?.StyleOrNull("Normal");
            var pp = st?.Para.Clone() ?? new ParaProps();
            pp.Style = st;
            if (pPr == null) return pp;
            var jc = pPr.Justification?.Val?.Value;
            if (jc != null) pp.Alignment = jc == W.JustificationValues.Center ? WdParagraphAlignment.wdAlignParagraphCenter
                : jc == W.JustificationValues.Right || jc == W.JustificationValues.End ? WdParagraphAlignment.wdAlignParagraphRight
                : jc == W.JustificationValues.Both ? WdParagraphAlignment.wdAlignParagraphJustify : WdParagraphAlignment.wdAlignParagraphLeft;
            var ind = pPr.Indentation;
            if (ind != null) { pp.LeftIndent = Tw(ind.Left ?? ind.Start); pp.RightIndent = Tw(ind.Right ?? ind.End); pp.FirstLineIndent = ind.Hanging != null ? -Tw(ind.Hanging) : Tw(ind.FirstLine); }
            var sp = pPr.SpacingBetweenLines;
            if (sp != null) { pp.SpaceBefore = Tw(sp.Before); pp.SpaceAfter = Tw(sp.After); }
            if (sp?.Line != null)
            {
                pp.LineSpacing = Tw(sp.Line);
                pp.LineSpacingRule = sp.LineRule?.Value == W.LineSpacingRuleValues.Exact ? WdLineSpacing.wdLineSpaceExactly
                    : pp.LineSpacing == 18f ? WdLineSpacing.wdLineSpace1pt5 : pp.LineSpacing == 24f ? WdLineSpacing.wdLineSpaceDouble : WdLineSpacing.wdLineSpaceSingle;
            }
            if (pPr.PageBreakBefore != null) pp.PageBreakBefore = pPr.PageBreakBefore.Val == null || pPr.PageBreakBefore.Val.Value ? -1 : 0;
            return pp;
        }

        private static float Tw(StringValue v) => v?.Value != null && float.TryParse(v.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f / 20f : 0f;
        private static string Twips(float points) => ((int)(points * 20)).ToString(CultureInfo.InvariantCulture);
        private static WdColor Rgb(string hex, WdColor def) => hex != null && hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, null, out int rgb) ? (WdColor)(((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF)) : def;
        private static bool On(W.OnOffType t) => t != null && (t.Val == null || t.Val.Value);

        private static CharProps CharOf(W.RunProperties rPr, Dictionary<string, Style> styles)
        {
            var c = new CharProps();
            if (rPr == null) return c;
            string id = rPr.RunStyle?.Val?.Value;
            if (id != null && styles != null) styles.TryGetValue(id, out c.Style);
            c.Bold = Opt.Tri(On(rPr.Bold));
            c.Italic = Opt.Tri(On(rPr.Italic));
            c.Hidden = Opt.Tri(On(rPr.Vanish));
            // Every underline style other than none is read as single, and RPr writes only single,
            // so double, dotted or wavy underlines come back single, unlike Word.
            if (rPr.Underline?.Val != null && rPr.Underline.Val.Value != W.UnderlineValues.None) c.Underline = WdUnderline.wdUnderlineSingle;
            if (rPr.FontSize?.Val?.Value != null && float.TryParse(rPr.FontSize.Val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float hp)) c.Size = hp / 2f;
            // Only the ASCII font name is read; East Asian, complex-script and theme font settings
            // are dropped, which Word keeps.
            if (rPr.RunFonts?.Ascii?.Value != null) c.Name = rPr.RunFonts.Ascii.Value;
            c.Color = Rgb(rPr.Color?.Val?.Value, c.Color);
            return c;
        }

        /// <summary>Turns OpenXml blocks into the story's characters: paragraphs end with '\r', cells and rows with their marks.</summary>
        private sealed class Builder
        {
            private readonly Story _s;
            private readonly Dictionary<string, Style> _styles;
            private readonly Lists _lists;
            private readonly Dictionary<string, object> _rels;
            private readonly Dictionary<string, int> _open = new Dictionary<string, int>();
            private readonly Stack<Tuple<int, StringBuilder>> _complex = new Stack<Tuple<int, StringBuilder>>();
            public readonly List<KeyValuePair<char, Ch>> Items = new List<KeyValuePair<char, Ch>>();
            public readonly List<Table> Tables = new List<Table>();
            public readonly List<Tuple<string, int, int>> Marks = new List<Tuple<string, int, int>>();
            public readonly List<Tuple<int, int, string>> Fields = new List<Tuple<int, int, string>>();
            public readonly List<Tuple<int, float, float, byte[]>> Pictures = new List<Tuple<int, float, float, byte[]>>();
            public readonly List<Tuple<int, int, Hyperlink>> Links = new List<Tuple<int, int, Hyperlink>>();

            public Builder(Story s, Dictionary<string, Style> styles, Lists lists, Dictionary<string, object> rels) { _s = s; _styles = styles; _lists = lists; _rels = rels; }

            private void Add(char c, Ch ch) => Items.Add(new KeyValuePair<char, Ch>(c, ch));

            public void Blocks(IEnumerable<OpenXmlElement> els, Cell cell)
            {
                foreach (var e in els)
                {
                    // Content controls (w:sdt) and custom XML blocks are unwrapped: their content
                    // is read but the containers themselves are not kept, unlike Word.
                    if (e is W.Paragraph p) Para(p, cell);
                    else if (e is W.Table t) Table(t, cell);
                    else if (e is W.BookmarkStart || e is W.BookmarkEnd) Inline(e, cell, null);
                    else if (e is W.SdtBlock sdt) Blocks(sdt.SdtContentBlock?.ChildElements ?? Enumerable.Empty<OpenXmlElement>(), cell);
                    else if (e is W.CustomXmlBlock cx) Blocks(cx.ChildElements, cell);
                }
            }

            private void Para(W.Paragraph p, Cell cell)
            {
                var pp = ParaOf(p.ParagraphProperties, _styles, _s.Doc);
                var num = p.ParagraphProperties?.NumberingProperties;
                if (num?.NumberingId?.Val != null) pp.List = _lists.Get(num.NumberingId.Val.Value, () => pp.Style?.ListTemplate ?? new ListTemplate(false));
                if (num?.NumberingLevelReference?.Val != null) pp.ListLevel = num.NumberingLevelReference.Val.Value + 1;
                foreach (var c in p.ChildElements) Inline(c, cell, null);
                Add('\r', new Ch { Cell = cell, Para = pp, Font = CharOf(p.ParagraphProperties?.ParagraphMarkRunProperties == null ? null : new W.RunProperties(p.ParagraphProperties.ParagraphMarkRunProperties.OuterXml), _styles) });
            }

            private void Inline(OpenXmlElement e, Cell cell, CharProps font)
            {
                switch (e)
                {
                    case W.ParagraphProperties _:
                        return;
                    case W.Run run:
                        var cp = CharOf(run.RunProperties, _styles);
                        foreach (var c in run.ChildElements) Inline(c, cell, cp);
                        return;
                    case W.Text t:
                        foreach (char c in t.Text) Add(c, new Ch { Cell = cell, Font = font.Clone() });
                        return;
                    case W.TabChar _: Add('\t', new Ch { Cell = cell, Font = font.Clone() }); return;
                    case W.CarriageReturn _: Add('\v', new Ch { Cell = cell, Font = font.Clone() }); return;
                    // A column break and a text-wrapping break both become '\v' here; Word reads a
                    // column break as character 14.
                    case W.Break br: Add(br.Type?.Value == W.BreakValues.Page ? '\f' : '\v', new Ch { Cell = cell, Font = font.Clone() }); return;
                    case W.Drawing _:
                    case W.Picture _:
                        var ext = e.Descendants<DW.Extent>().FirstOrDefault();
                        string rid = e.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
                        Pictures.Add(Tuple.Create(Items.Count, ext?.Cx == null ? 100f : ext.Cx.Value / 12700f, ext?.Cy == null ? 100f : ext.Cy.Value / 12700f, rid != null && _rels.TryGetValue(rid, out var img) ? img as byte[] : null));
                        Add('/', new Ch { Cell = cell, Font = font.Clone() });
                        return;
                    case W.Hyperlink hl:
                        int ha = Items.Count;
                        foreach (var c in hl.ChildElements) Inline(c, cell, font);
                        string uri = hl.Id?.Value != null && _rels.TryGetValue(hl.Id.Value, out var u) ? u as string : null;
                        Links.Add(Tuple.Create(ha, Items.Count, new Hyperlink { Address = uri ?? "", SubAddress = hl.Anchor?.Value ?? "" }));
                        return;
                    case W.SimpleField sf:
                        int a = Items.Count;
                        foreach (var c in sf.ChildElements) Inline(c, cell, font);
                        Fields.Add(Tuple.Create(a, Items.Count, sf.Instruction?.Value ?? ""));
                        return;
                    case W.FieldChar fc:
                        var kind = fc.FieldCharType?.Value;
                        if (kind == W.FieldCharValues.Begin) _complex.Push(Tuple.Create(-1, new StringBuilder()));
                        else if (kind == W.FieldCharValues.Separate && _complex.Count > 0) _complex.Push(Tuple.Create(Items.Count, _complex.Pop().Item2));
                        else if (kind == W.FieldCharValues.End && _complex.Count > 0) { var f = _complex.Pop(); Fields.Add(Tuple.Create(f.Item1 < 0 ? Items.Count : f.Item1, Items.Count, f.Item2.ToString())); }
                        return;
                    case W.FieldCode code:
                        if (_complex.Count > 0) _complex.Peek().Item2.Append(code.Text);
                        return;
                    case W.BookmarkStart bs:
                        if (bs.Name?.Value != null && bs.Name.Value != "_GoBack") { _open[bs.Id?.Value ?? ""] = Marks.Count; Marks.Add(Tuple.Create(bs.Name.Value, Items.Count, -1)); }
                        return;
                    case W.BookmarkEnd be:
                        if (_open.TryGetValue(be.Id?.Value ?? "", out int i)) { Marks[i] = Tuple.Create(Marks[i].Item1, Marks[i].Item2, Items.Count); _open.Remove(be.Id.Value); }
                        return;
                    // Elements not listed here, such as w:ins, w:smartTag or inline content
                    // controls, are unwrapped and their text kept. The w:delText of a tracked
                    // deletion matches no case and has no children, so deleted text is lost, and
                    // footnote or comment references add no character; Word keeps revisions, notes
                    // and comments.
                    default:
                        foreach (var c in e.ChildElements) Inline(c, cell, font ?? new CharProps());
                        return;
                }
            }

            private void Table(W.Table wt, Cell parent)
            {
                // Of a table's properties only a cell's width in twips (dxa) and its shading fill
                // are read; table style, borders, row heights and merges (gridSpan, vMerge) are
                // ignored, so each w:tc becomes one cell, unlike Word.
                var table = new Table(_s) { ParentCell = parent };
                Tables.Add(table);
                foreach (var tr in wt.Elements<W.TableRow>())
                {
                    var row = new Row(table);
                    table.RowList.Add(row);
                    foreach (var tc in tr.Elements<W.TableCell>())
                    {
                        var cell = new Cell(row);
                        row.CellList.Add(cell);
                        var w = tc.TableCellProperties?.TableCellWidth;
                        if (w?.Type?.Value == W.TableWidthUnitValues.Dxa) cell.Width = Tw(w.Width);
                        cell.Shading.BackgroundPatternColor = Rgb(tc.TableCellProperties?.Shading?.Fill?.Value, cell.Shading.BackgroundPatternColor);
                        int before = Items.Count;
                        Blocks(tc.ChildElements, cell);
                        var lastItem = Items.Count > before ? Items[Items.Count - 1] : default(KeyValuePair<char, Ch>);
                        if (lastItem.Key == '\r' && lastItem.Value.Cell == cell)
                        {
                            lastItem.Value.CellEnd = true;
                            Items[Items.Count - 1] = new KeyValuePair<char, Ch>('\a', lastItem.Value);
                        }
                        else Add('\a', new Ch { Cell = cell, CellEnd = true, Para = ParaOf((W.ParagraphProperties)null, _styles, _s.Doc) });
                    }
                    Add('\a', new Ch { RowEnd = row, Cell = parent, Placed = true, Para = ParaOf((W.ParagraphProperties)null, _styles, _s.Doc) });
                }
            }
        }

        // ---------------- writing ----------------

        internal static string ToFlatOpc(Range r)
        {
            using (var ms = new MemoryStream())
            using (var pkg = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
            {
                Build(pkg, r, false);
                return pkg.ToFlatOpcString();
            }
        }

        internal static void Save(Range r, string path, bool flat) => Write(r, path, flat, r.Story == r.Story.Doc.Main && r.Start == 0 && r.End >= r.Story.Length);
        internal static void SaveDocument(Document d, string path, bool flat = false) => Write(d.Content, path, flat, true);

        private static void Write(Range r, string path, bool flat, bool whole)
        {
            using (var ms = new MemoryStream())
            {
                string text = null;
                using (var pkg = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                {
                    Build(pkg, r, whole);
                    if (flat) text = pkg.ToFlatOpcString();
                }
                if (flat) File.WriteAllText(path, text); else File.WriteAllBytes(path, ms.ToArray());
            }
        }

        private static void Build(WordprocessingDocument pkg, Range r, bool whole)
        {
            var doc = r.Story.Doc;
            var main = pkg.AddMainDocumentPart();
            var body = new W.Body();
            var lists = new List<ListTemplate>();
            var w = new Writer(r.Story, main, lists);
            w.Blocks(r.Start, Math.Max(r.End, r.Start), w.Context(r.Start, r.End), body);
            var sect = new W.SectionProperties();
            if (whole)
            {
                foreach (var kv in doc.Section.Headers.All.Where(h => h.Value.Story.Length > 1))
                {
                    var hp = main.AddNewPart<HeaderPart>();
                    hp.Header = new W.Header();
                    new Writer(kv.Value.Story, hp, lists).Blocks(0, kv.Value.Story.Length, null, hp.Header);
                    sect.Append(new W.HeaderReference { Type = HfType(kv.Key), Id = main.GetIdOfPart(hp) });
                }
                foreach (var kv in doc.Section.Footers.All.Where(h => h.Value.Story.Length > 1))
                {
                    var fp = main.AddNewPart<FooterPart>();
                    fp.Footer = new W.Footer();
                    new Writer(kv.Value.Story, fp, lists).Blocks(0, kv.Value.Story.Length, null, fp.Footer);
                    sect.Append(new W.FooterReference { Type = HfType(kv.Key), Id = main.GetIdOfPart(fp) });
                }
                WriteProperties(pkg, doc);
            }
            var ps = doc.PageSetup;
            sect.Append(new W.PageSize { Width = (uint)(ps.PageWidth * 20), Height = (uint)(ps.PageHeight * 20) },
                new W.PageMargin { Top = (int)(ps.TopMargin * 20), Bottom = (int)(ps.BottomMargin * 20), Left = (uint)(ps.LeftMargin * 20), Right = (uint)(ps.RightMargin * 20) });
            body.Append(sect);
            main.Document = new W.Document(body);
            var sp = main.AddNewPart<StyleDefinitionsPart>();
            sp.Styles = new W.Styles(doc.StyleList.Select(s => StyleXml(s, lists)));
            if (lists.Count > 0) main.AddNewPart<NumberingDefinitionsPart>().Numbering = NumberingXml(lists, doc);
        }

        private static int NumId(List<ListTemplate> lists, ListTemplate t)
        {
            if (!lists.Contains(t)) lists.Add(t);
            return lists.IndexOf(t) + 1;
        }

        private static W.Numbering NumberingXml(List<ListTemplate> lists, Document doc)
        {
            var n = new W.Numbering();
            for (int i = 0; i < lists.Count; i++)
            {
                var a = new W.AbstractNum(new W.MultiLevelType { Val = lists[i].OutlineNumbered ? W.MultiLevelValues.Multilevel : W.MultiLevelValues.SingleLevel }) { AbstractNumberId = i + 1 };
                foreach (var l in lists[i].Levels)
                {
                    var x = new W.Level(new W.StartNumberingValue { Val = l.StartAt }, new W.NumberingFormat { Val = NumFmts.FirstOrDefault(f => f.Item1 == l.NumberStyle)?.Item2 ?? W.NumberFormatValues.Decimal }) { LevelIndex = l.Index - 1 };
                    if (!string.IsNullOrEmpty(l.LinkedStyle)) x.Append(new W.ParagraphStyleIdInLevel { Val = doc.StyleOrNull(l.LinkedStyle)?.Id ?? l.LinkedStyle });
                    if (l.TrailingCharacter == WdTrailingCharacter.wdTrailingNone) x.Append(new W.LevelSuffix { Val = W.LevelSuffixValues.Nothing });
                    x.Append(new W.LevelText { Val = l.NumberFormat ?? "" }, new W.LevelJustification { Val = l.Alignment == WdListLevelAlignment.wdListLevelAlignRight ? W.LevelJustificationValues.Right : W.LevelJustificationValues.Left },
                        new W.PreviousParagraphProperties(new W.Indentation { Left = Twips(l.TextPosition), Hanging = Twips(Math.Max(0, l.TextPosition - l.NumberPosition)) }));
                    a.Append(x);
                }
                n.Append(a);
            }
            for (int i = 0; i < lists.Count; i++) n.Append(new W.NumberingInstance(new W.AbstractNumId { Val = i + 1 }) { NumberID = i + 1 });
            return n;
        }

        private static W.HeaderFooterValues HfType(WdHeaderFooterIndex i)
            => i == WdHeaderFooterIndex.wdHeaderFooterFirstPage ? W.HeaderFooterValues.First : i == WdHeaderFooterIndex.wdHeaderFooterEvenPages ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;

        private static W.Style StyleXml(Style s, List<ListTemplate> lists)
        {
            var type = s.Type == WdStyleType.wdStyleTypeCharacter ? W.StyleValues.Character : s.Type == WdStyleType.wdStyleTypeTable ? W.StyleValues.Table
                : s.Type == WdStyleType.wdStyleTypeList ? W.StyleValues.Numbering : W.StyleValues.Paragraph;
            // As Word writes it, a name given with its alias ("Heading 4,Map Title") is the name and the alias apart.
            int comma = s.NameLocal.IndexOf(',');
            var x = new W.Style(new W.StyleName { Val = comma < 0 ? s.NameLocal : s.NameLocal.Substring(0, comma) }) { Type = type, StyleId = s.Id };
            if (comma >= 0) x.Aliases = new W.Aliases { Val = s.NameLocal.Substring(comma + 1) };
            if (!s.BuiltIn) x.CustomStyle = true;
            if (type == W.StyleValues.Paragraph)
            {
                var pp = s.Para.Clone();
                pp.Style = null;
                pp.List = s.ListTemplate;
                var ppr = new W.StyleParagraphProperties(Writer.PPr(pp, lists).ChildElements.Select(e => e.CloneNode(true)));
                if (s.Outline > 0) ppr.OutlineLevel = new W.OutlineLevel { Val = s.Outline - 1 };
                var borders = s.Borders.All.Where(b => b.Value.LineStyle != WdLineStyle.wdLineStyleNone).OrderByDescending(b => b.Key).Select(b =>
                {
                    var e = (W.BorderType)Activator.CreateInstance(BorderEls[-1 - (int)b.Key]);
                    e.Val = LineStyles[(int)b.Value.LineStyle];
                    e.Size = (uint)b.Value.LineWidth;
                    e.Color = b.Value.Color == WdColor.wdColorAutomatic ? "auto" : Hex(b.Value.Color);
                    return e;
                }).ToList();
                if (borders.Count > 0) ppr.ParagraphBorders = new W.ParagraphBorders(borders);
                if (ppr.HasChildren) x.Append(ppr);
            }
            var rpr = new W.StyleRunProperties(Writer.RPr(s.CharFmt).ChildElements.Select(e => e.CloneNode(true)));
            if (rpr.HasChildren) x.Append(rpr);
            return x;
        }

        private static W.JustificationValues Jc(WdParagraphAlignment a)
            => a == WdParagraphAlignment.wdAlignParagraphCenter ? W.JustificationValues.Center : a == WdParagraphAlignment.wdAlignParagraphRight ? W.JustificationValues.Right
            : a == WdParagraphAlignment.wdAlignParagraphJustify ? W.JustificationValues.Both : W.JustificationValues.Left;

        private static string Hex(WdColor c) { int v = (int)c; return (((v & 0xFF) << 16) | (v & 0xFF00) | ((v >> 16) & 0xFF)).ToString("X6"); }

        /// <summary>Writes characters back as OpenXml blocks: paragraphs with runs, fields and bookmarks, and tables.</summary>
        private sealed class Writer
        {
            private readonly Story _s;
            private readonly OpenXmlPart _part;
            private readonly List<ListTemplate> _lists;
            private int _ids;
            public Writer(Story s, OpenXmlPart part, List<ListTemplate> lists) { _s = s; _part = part; _lists = lists; }

            public Cell Context(int a, int b)
            {
                if (a >= _s.Length) return null;
                for (var c = _s.Chars[a].Cell; c != null; c = c.Row.Table.ParentCell)
                {
                    var sp = _s.CellSpan(c);
                    if (sp[0] <= a && b < sp[1]) return c;
                }
                return null;
            }

            private Table TableUnder(int i, Cell ctx)
            {
                var ch = _s.Chars[i];
                var t = ch.RowEnd?.Table ?? ch.Cell?.Row.Table;
                while (t != null && t.ParentCell != ctx) t = t.ParentCell?.Row.Table;
                return t;
            }

            public void Blocks(int a, int b, Cell ctx, OpenXmlElement parent)
            {
                int i = a;
                if (a == b) { parent.Append(Para(a, a, -1)); return; }
                while (i < b && i < _s.Length)
                {
                    var t = TableUnder(i, ctx);
                    if (t != null) { parent.Append(TableXml(t)); i = _s.TableSpan(t)[1]; continue; }
                    int m = _s.MarkAtOrAfter(i);
                    parent.Append(Para(i, Math.Min(m, b), m < b ? m : -1));
                    i = m + 1;
                }
            }

            private W.Table TableXml(Table t)
            {
                var x = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }));
                var grid = new W.TableGrid();
                // The grid has one column per cell of the first row, and no table style, borders
                // or merge markup is written, unlike what Word writes for the same table.
                foreach (var c in t.RowList[0].CellList) grid.Append(new W.GridColumn { Width = ((int)(c.Width * 20)).ToString() });
                x.Append(grid);
                foreach (var r in t.RowList)
                {
                    var tr = new W.TableRow();
                    foreach (var c in r.CellList)
                    {
                        var tcpr = new W.TableCellProperties(new W.TableCellWidth { Width = ((int)(c.Width * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa });
                        if (c.Shading.BackgroundPatternColor != WdColor.wdColorAutomatic) tcpr.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(c.Shading.BackgroundPatternColor) });
                        var tc = new W.TableCell(tcpr);
                        var sp = _s.CellSpan(c);
                        Blocks(sp[0], sp[1], c, tc);
                        tr.Append(tc);
                    }
                    x.Append(tr);
                }
                return x;
            }

            /// <summary>The paragraph from a to e (e is its mark, or the end of the range when mark is -1).</summary>
            private W.Paragraph Para(int a, int e, int mark)
            {
                var pp = mark >= 0 ? _s.Chars[mark].Para : _s.ParaAt(a);
                var p = new W.Paragraph(PPr(pp, _lists));
                int limit = mark >= 0 ? mark + 1 : e;
                var marks = _s.Marks.Where(m => m.Start >= a && m.End <= limit).ToList();
                for (int j = a; j <= e; j++)
                {
                    foreach (var m in marks.Where(m => m.End == j && (j < e || mark < 0) && m.Start < j)) p.Append(new W.BookmarkEnd { Id = Id(m) });
                    foreach (var m in marks.Where(m => m.Start == j)) { p.Append(new W.BookmarkStart { Name = m.Name, Id = Id(m) }); if (m.End == j) p.Append(new W.BookmarkEnd { Id = Id(m) }); }
                    if (j == e) break;
                    var f = _s.Fields.FirstOrDefault(x => x.Result0.Start == j && x.Result0.End <= e);
                    var h = f == null ? _s.Links.FirstOrDefault(x => x.Range.Start == j && x.Range.End <= e && x.Range.End > j) : null;
                    if (f != null || h != null)
                    {
                        var sf = f != null ? new W.SimpleField { Instruction = f.Code.Text } : (OpenXmlElement)Link(h);
                        int end = f?.Result0.End ?? h.Range.End;
                        Runs(j, end, sf);
                        p.Append(sf);
                        j = Math.Max(j, end - 1);
                        continue;
                    }
                    var shape = _s.Shapes.FirstOrDefault(x => x.Anchor.Start == j);
                    if (shape != null) { p.Append(new W.Run(RPr(_s.Chars[j].Font), Drawing(shape))); continue; }
                    int k = j + 1;
                    while (k < e && Same(_s.Chars[k].Font, _s.Chars[j].Font) && !marks.Any(m => m.Start == k || m.End == k) && !_s.Fields.Any(x => x.Result0.Start == k)
                        && !_s.Links.Any(x => x.Range.Start == k) && !_s.Shapes.Any(x => x.Anchor.Start == k)) k++;
                    Runs(j, k, p);
                    j = k - 1;
                }
                if (mark >= 0) foreach (var m in marks.Where(m => m.End > e && m.Start < m.End)) p.Append(new W.BookmarkEnd { Id = Id(m) });
                return p;
            }

            private W.Hyperlink Link(Hyperlink h)
            {
                var x = new W.Hyperlink { History = true };
                if (h.SubAddress != "") x.Anchor = h.SubAddress;
                if (h.Address != "" && _part != null) x.Id = _part.AddHyperlinkRelationship(new Uri(h.Address, UriKind.RelativeOrAbsolute), true).Id;
                return x;
            }

            /// <summary>An inline picture of the shape's size, its image in a part of its own when it has one.</summary>
            private W.Drawing Drawing(InlineShape x)
            {
                long cx = (long)(x.Width * 12700), cy = (long)(x.Height * 12700);
                var blip = new A.Blip();
                if (x.Image != null && _part != null)
                {
                    // The image type is guessed from the first byte: 0xFF gives JPEG, 'G' gives
                    // GIF and anything else PNG, so a BMP or TIFF picture is labelled PNG. Word
                    // stores each picture with its own type.
                    var ip = _part.AddNewPart<ImagePart>(x.Image[0] == 0xFF ? "image/jpeg" : x.Image[0] == 'G' ? "image/gif" : "image/png", null);
                    using (var st = ip.GetStream(FileMode.Create)) st.Write(x.Image, 0, x.Image.Length);
                    blip.Embed = _part.GetIdOfPart(ip);
                }
                uint id = (uint)++_ids;
                return new W.Drawing(new DW.Inline(new DW.Extent { Cx = cx, Cy = cy }, new DW.DocProperties { Id = id, Name = "Picture " + id },
                    new A.Graphic(new A.GraphicData(new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(blip, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })));
            }

            private readonly Dictionary<Bookmark, string> _bm = new Dictionary<Bookmark, string>();
            private string Id(Bookmark m) => _bm.TryGetValue(m, out var id) ? id : _bm[m] = (++_ids).ToString();

            private void Runs(int a, int b, OpenXmlElement parent)
            {
                if (a >= b) return;
                var run = new W.Run(RPr(_s.Chars[a].Font));
                var text = new StringBuilder();
                void Flush() { if (text.Length > 0) { run.Append(new W.Text(text.ToString()) { Space = SpaceProcessingModeValues.Preserve }); text.Clear(); } }
                for (int i = a; i < b; i++)
                {
                    char c = _s.Text[i];
                    if (c == '\t') { Flush(); run.Append(new W.TabChar()); }
                    else if (c == '\v') { Flush(); run.Append(new W.Break()); }
                    else if (c == '\f') { Flush(); run.Append(new W.Break { Type = W.BreakValues.Page }); }
                    else text.Append(c);
                }
                Flush();
                parent.Append(run);
            }

            private static bool Same(CharProps x, CharProps y)
                => x.Style == y.Style && x.Bold == y.Bold && x.Italic == y.Italic && x.Hidden == y.Hidden && x.Underline == y.Underline && x.Size == y.Size && x.Name == y.Name && x.Color == y.Color;

            public static W.RunProperties RPr(CharProps c)
            {
                var r = new W.RunProperties();
                if (c.Style != null) r.Append(new W.RunStyle { Val = c.Style.Id });
                if (c.Name != "Calibri") r.Append(new W.RunFonts { Ascii = c.Name, HighAnsi = c.Name });
                if (c.Bold != 0) r.Append(new W.Bold());
                if (c.Italic != 0) r.Append(new W.Italic());
                if (c.Hidden != 0) r.Append(new W.Vanish());
                if (c.Color != WdColor.wdColorAutomatic) r.Append(new W.Color { Val = Hex(c.Color) });
                if (c.Size != 11f) r.Append(new W.FontSize { Val = ((int)(c.Size * 2)).ToString() });
                if (c.Underline != WdUnderline.wdUnderlineNone) r.Append(new W.Underline { Val = W.UnderlineValues.Single });
                return r;
            }

            public static W.ParagraphProperties PPr(ParaProps pp, List<ListTemplate> lists)
            {
                var x = new W.ParagraphProperties();
                if (pp.Style != null) x.Append(new W.ParagraphStyleId { Val = pp.Style.Id });
                if (pp.PageBreakBefore != 0) x.Append(new W.PageBreakBefore());
                if (pp.List != null) x.Append(new W.NumberingProperties(new W.NumberingLevelReference { Val = pp.ListLevel - 1 }, new W.NumberingId { Val = NumId(lists, pp.List) }));
                var rule = pp.LineSpacingRule;
                if (pp.SpaceBefore != 0 || pp.SpaceAfter != 0 || pp.LineSpacing != 12f || rule != WdLineSpacing.wdLineSpaceSingle)
                    x.Append(new W.SpacingBetweenLines { Before = ((int)(pp.SpaceBefore * 20)).ToString(), After = ((int)(pp.SpaceAfter * 20)).ToString(),
                        Line = Twips(rule == WdLineSpacing.wdLineSpace1pt5 ? 18f : rule == WdLineSpacing.wdLineSpaceDouble ? 24f : pp.LineSpacing), LineRule = rule == WdLineSpacing.wdLineSpaceExactly ? W.LineSpacingRuleValues.Exact : W.LineSpacingRuleValues.Auto });
                if (pp.LeftIndent != 0 || pp.RightIndent != 0 || pp.FirstLineIndent != 0)
                {
                    var ind = new W.Indentation { Left = ((int)(pp.LeftIndent * 20)).ToString(), Right = ((int)(pp.RightIndent * 20)).ToString() };
                    if (pp.FirstLineIndent < 0) ind.Hanging = Twips(-pp.FirstLineIndent); else ind.FirstLine = Twips(pp.FirstLineIndent);
                    x.Append(ind);
                }
                if (pp.Alignment != WdParagraphAlignment.wdAlignParagraphLeft) x.Append(new W.Justification { Val = Jc(pp.Alignment) });
                return x;
            }
        }

        // ---------------- whole documents ----------------

        internal static void Load(Document d, string path)
        {
            WithPackage(path, pkg =>
            {
                Insert(d.Content, From(pkg));
                var main = pkg.MainDocumentPart;
                // Only the body's last sectPr is read, and a sectPr inside a paragraph is ignored,
                // so a document of several sections loads as one with the last section's page
                // size, margins, headers and footers. Word keeps every section.
                var sect = main?.Document?.Body?.Elements<W.SectionProperties>().LastOrDefault();
                if (sect != null)
                {
                    var ps = d.PageSetup;
                    var size = sect.GetFirstChild<W.PageSize>();
                    if (size?.Width != null) ps.PageWidth = size.Width.Value / 20f;
                    if (size?.Height != null) ps.PageHeight = size.Height.Value / 20f;
                    var mar = sect.GetFirstChild<W.PageMargin>();
                    if (mar?.Left != null) ps.LeftMargin = mar.Left.Value / 20f;
                    if (mar?.Right != null) ps.RightMargin = mar.Right.Value / 20f;
                    if (mar?.Top != null) ps.TopMargin = mar.Top.Value / 20f;
                    if (mar?.Bottom != null) ps.BottomMargin = mar.Bottom.Value / 20f;
                    foreach (var hr in sect.Elements<W.HeaderReference>())
                        if (main.GetPartById(hr.Id) is HeaderPart hp) LoadStory(d.Section.Headers.All[Hf(hr.Type)].Story, hp.Header.ChildElements);
                    foreach (var fr in sect.Elements<W.FooterReference>())
                        if (main.GetPartById(fr.Id) is FooterPart fp) LoadStory(d.Section.Footers.All[Hf(fr.Type)].Story, fp.Footer.ChildElements);
                }
                var vars = main?.DocumentSettingsPart?.Settings?.GetFirstChild<W.DocumentVariables>();
                if (vars != null) foreach (var v in vars.Elements<W.DocumentVariable>()) d.Variables.Add(v.Name?.Value, v.Val?.Value);
                if (main != null) foreach (var cx in main.CustomXmlParts) using (var sr = new StreamReader(cx.GetStream())) d.CustomXml.Add(sr.ReadToEnd());
                ReadProperties(pkg, d);
                return 0;
            });
            d.Saved = true;
        }

        private static WdHeaderFooterIndex Hf(EnumValue<W.HeaderFooterValues> t)
            => t?.Value == W.HeaderFooterValues.First ? WdHeaderFooterIndex.wdHeaderFooterFirstPage : t?.Value == W.HeaderFooterValues.Even ? WdHeaderFooterIndex.wdHeaderFooterEvenPages : WdHeaderFooterIndex.wdHeaderFooterPrimary;

        private static void LoadStory(Story s, IEnumerable<OpenXmlElement> blocks)
        {
            var f = new Fragment();
            f.Blocks.AddRange(blocks.Select(b => b.CloneNode(true)));
            Insert(new Range(s, 0, s.Length), f);
        }

        internal static void CopyStyles(Document d, string path)
            => WithPackage(path, pkg => ImportStyles(d, pkg.MainDocumentPart?.StyleDefinitionsPart?.Styles?.Elements<W.Style>() ?? Enumerable.Empty<W.Style>(), true, new Lists(pkg.MainDocumentPart?.NumberingDefinitionsPart?.Numbering, d)));

        private static void ReadProperties(WordprocessingDocument pkg, Document d)
        {
            var pp = pkg.PackageProperties;
            void Set(string name, string value) { if (value != null) d.BuiltIn.Find(name).Value = value; }
            Set("Title", pp.Title); Set("Subject", pp.Subject); Set("Author", pp.Creator); Set("Keywords", pp.Keywords); Set("Comments", pp.Description); Set("Category", pp.Category);
            var ext = pkg.ExtendedFilePropertiesPart?.Properties;
            if (ext != null) { Set("Company", ext.Company?.Text); Set("Manager", ext.Manager?.Text); Set("Template", ext.Template?.Text); Set("Hyperlink base", ext.HyperlinkBase?.Text); }
            var custom = pkg.CustomFilePropertiesPart?.Properties;
            if (custom == null) return;
            foreach (var p in custom.Elements<CP.CustomDocumentProperty>())
            {
                var v = p.FirstChild;
                object value = v?.InnerText;
                var type = MsoDocProperties.msoPropertyTypeString;
                if (v is VT.VTInt32 || v is VT.VTInteger) { type = MsoDocProperties.msoPropertyTypeNumber; value = int.Parse(v.InnerText, CultureInfo.InvariantCulture); }
                else if (v is VT.VTBool) { type = MsoDocProperties.msoPropertyTypeBoolean; value = v.InnerText == "true" || v.InnerText == "1"; }
                else if (v is VT.VTDouble) { type = MsoDocProperties.msoPropertyTypeFloat; value = double.Parse(v.InnerText, CultureInfo.InvariantCulture); }
                else if (v is VT.VTFileTime) { type = MsoDocProperties.msoPropertyTypeDate; value = DateTime.Parse(v.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal); }
                d.Custom.Add(p.Name?.Value, false, type, value);
            }
        }

        private static void WriteProperties(WordprocessingDocument pkg, Document d)
        {
            string Get(string name) { var v = d.BuiltIn.Find(name)?.Value; return v == null || Convert.ToString(v) == "" ? null : Convert.ToString(v); }
            var pp = pkg.PackageProperties;
            pp.Title = Get("Title"); pp.Subject = Get("Subject"); pp.Creator = Get("Author"); pp.Keywords = Get("Keywords"); pp.Description = Get("Comments"); pp.Category = Get("Category");
            var ext = pkg.AddExtendedFilePropertiesPart();
            ext.Properties = new EP.Properties();
            if (Get("Company") != null) ext.Properties.Append(new EP.Company(Get("Company")));
            if (Get("Manager") != null) ext.Properties.Append(new EP.Manager(Get("Manager")));
            if (Get("Template") != null) ext.Properties.Append(new EP.Template(Get("Template")));
            if (Get("Hyperlink base") != null) ext.Properties.Append(new EP.HyperlinkBase(Get("Hyperlink base")));
            var settings = pkg.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
            settings.Settings = new W.Settings();
            if (d.Variables.Count > 0) settings.Settings.Append(new W.DocumentVariables(d.Variables.List.Select(v => new W.DocumentVariable { Name = v.Name, Val = v.Value })));
            foreach (var xml in d.CustomXml)
            {
                var part = pkg.MainDocumentPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using (var sw = new StreamWriter(part.GetStream(FileMode.Create))) sw.Write(xml);
            }
            if (d.Custom.Count == 0) return;
            var cp = pkg.AddCustomFilePropertiesPart();
            cp.Properties = new CP.Properties();
            int id = 2;
            foreach (DocumentProperty p in d.Custom)
            {
                OpenXmlElement v;
                object value = p.Value;
                switch (p.Type)
                {
                    case MsoDocProperties.msoPropertyTypeNumber: v = new VT.VTInt32(Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture)); break;
                    case MsoDocProperties.msoPropertyTypeBoolean: v = new VT.VTBool(Convert.ToBoolean(value) ? "true" : "false"); break;
                    case MsoDocProperties.msoPropertyTypeFloat: v = new VT.VTDouble(Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture)); break;
                    case MsoDocProperties.msoPropertyTypeDate: v = new VT.VTFileTime(Convert.ToDateTime(value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")); break;
                    default: v = new VT.VTLPWSTR(Convert.ToString(value)); break;
                }
                cp.Properties.Append(new CP.CustomDocumentProperty(v) { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = id++, Name = p.Name });
            }
        }
    }
}
