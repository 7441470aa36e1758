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

namespace Microsoft.Office.Interop.Word
{
    internal static class OpenXmlIO
    {
        internal sealed class Fragment
        {
            public readonly List<OpenXmlElement> Blocks = new List<OpenXmlElement>();
            public readonly List<W.Style> Styles = new List<W.Style>();
        }

        // ---------------- reading ----------------

        private static Fragment From(WordprocessingDocument pkg)
        {
            var f = new Fragment();
            var body = pkg.MainDocumentPart?.Document?.Body;
            if (body != null) f.Blocks.AddRange(body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e.CloneNode(true)));
            var styles = pkg.MainDocumentPart?.StyleDefinitionsPart?.Styles;
            if (styles != null) f.Styles.AddRange(styles.Elements<W.Style>().Select(s => (W.Style)s.CloneNode(true)));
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

        private static T WithPackage<T>(string path, Func<WordprocessingDocument, T> read)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K')
                using (var ms = new MemoryStream(bytes))
                using (var pkg = WordprocessingDocument.Open(ms, false))
                    return read(pkg);
            using (var pkg = WordprocessingDocument.FromFlatOpcString(Encoding.UTF8.GetString(bytes)))
                return read(pkg);
        }

        internal static Fragment ReadFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K') return WithPackage(path, From);
            return ReadXml(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>Replaces the range with the fragment. As in Word, a fragment inserted where no paragraph ends gives its last paragraph to the one it lands in.</summary>
        internal static void Insert(Range r, Fragment f)
        {
            var s = r.Story;
            var b = new Builder(s, ImportStyles(s.Doc, f.Styles, false));
            b.Blocks(f.Blocks, null);
            bool hadMark = r._end > r._start && r._end < s.Length && s.Text[r._end - 1] == '\r';
            int p = s.Clamp(r._start);
            s.Delete(r._start, r._end);
            p = s.Clamp(p);
            var items = b.Items;
            if (!hadMark && items.Count > 0 && items[items.Count - 1].Key == '\r' && items[items.Count - 1].Value.Cell == null)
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
            foreach (int x in b.Pictures) s.Shapes.Add(new InlineShape(new Range(s, p + x, p + x + 1)));
        }

        private static Dictionary<string, Style> ImportStyles(Document doc, IEnumerable<W.Style> styles, bool overwrite)
        {
            var map = new Dictionary<string, Style>();
            foreach (var ws in styles)
            {
                string id = ws.StyleId?.Value ?? "", name = ws.StyleName?.Val?.Value ?? id;
                var type = ws.Type?.Value == W.StyleValues.Character ? WdStyleType.wdStyleTypeCharacter : ws.Type?.Value == W.StyleValues.Table ? WdStyleType.wdStyleTypeTable
                    : ws.Type?.Value == W.StyleValues.Numbering ? WdStyleType.wdStyleTypeList : WdStyleType.wdStyleTypeParagraph;
                var st = doc.StyleOrNull(name);
                bool fresh = st == null;
                if (fresh) { st = new Style(doc, name, type, id); doc.StyleList.Add(st); }
                if (fresh || overwrite)
                {
                    var pp = ParaOf(ws.StyleParagraphProperties?.OuterXml, null, null);
                    if (pp != null) { st.Para.Alignment = pp.Alignment; st.Para.LeftIndent = pp.LeftIndent; st.Para.SpaceBefore = pp.SpaceBefore; st.Para.SpaceAfter = pp.SpaceAfter; st.Para.PageBreakBefore = pp.PageBreakBefore; }
                    var lvl = ws.StyleParagraphProperties?.OutlineLevel?.Val;
                    if (lvl != null) st.Outline = lvl.Value + 1;
                    var rp = ws.StyleRunProperties;
                    if (rp != null) { var c = CharOf(new W.RunProperties(rp.OuterXml), null); st.CharFmt.Bold = c.Bold; st.CharFmt.Italic = c.Italic; st.CharFmt.Size = c.Size; st.CharFmt.Name = c.Name; st.CharFmt.Color = c.Color; }
                }
                map[id] = st;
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
            if (ind != null) { pp.LeftIndent = Tw(ind.Left); pp.RightIndent = Tw(ind.Right); pp.FirstLineIndent = ind.Hanging != null ? -Tw(ind.Hanging) : Tw(ind.FirstLine); }
            var sp = pPr.SpacingBetweenLines;
            if (sp != null) { pp.SpaceBefore = Tw(sp.Before); pp.SpaceAfter = Tw(sp.After); }
            if (pPr.PageBreakBefore != null) pp.PageBreakBefore = pPr.PageBreakBefore.Val == null || pPr.PageBreakBefore.Val.Value ? -1 : 0;
            return pp;
        }

        private static float Tw(StringValue v) => v?.Value != null && float.TryParse(v.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f / 20f : 0f;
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
            if (rPr.Underline?.Val != null && rPr.Underline.Val.Value != W.UnderlineValues.None) c.Underline = WdUnderline.wdUnderlineSingle;
            if (rPr.FontSize?.Val?.Value != null && float.TryParse(rPr.FontSize.Val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float hp)) c.Size = hp / 2f;
            if (rPr.RunFonts?.Ascii?.Value != null) c.Name = rPr.RunFonts.Ascii.Value;
            if (rPr.Color?.Val?.Value is string hex && hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, null, out int rgb))
                c.Color = (WdColor)(((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF));
            return c;
        }

        /// <summary>Turns OpenXml blocks into the story's characters: paragraphs end with '\r', cells and rows with their marks.</summary>
        private sealed class Builder
        {
            private readonly Story _s;
            private readonly Dictionary<string, Style> _styles;
            private readonly Dictionary<string, ListTemplate> _lists = new Dictionary<string, ListTemplate>();
            private readonly Dictionary<string, int> _open = new Dictionary<string, int>();
            private readonly Stack<Tuple<int, StringBuilder>> _complex = new Stack<Tuple<int, StringBuilder>>();
            public readonly List<KeyValuePair<char, Ch>> Items = new List<KeyValuePair<char, Ch>>();
            public readonly List<Table> Tables = new List<Table>();
            public readonly List<Tuple<string, int, int>> Marks = new List<Tuple<string, int, int>>();
            public readonly List<Tuple<int, int, string>> Fields = new List<Tuple<int, int, string>>();
            public readonly List<int> Pictures = new List<int>();

            public Builder(Story s, Dictionary<string, Style> styles) { _s = s; _styles = styles; }

            private void Add(char c, Ch ch) => Items.Add(new KeyValuePair<char, Ch>(c, ch));

            public void Blocks(IEnumerable<OpenXmlElement> els, Cell cell)
            {
                foreach (var e in els)
                {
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
                if (num != null)
                {
                    string numId = num.NumberingId?.Val?.Value.ToString() ?? "0";
                    if (!_lists.TryGetValue(numId, out var lt)) _lists[numId] = lt = pp.Style?.ListTemplate ?? new ListTemplate(false);
                    pp.List = lt;
                    pp.ListLevel = (num.NumberingLevelReference?.Val?.Value ?? 0) + 1;
                }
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
                    case W.Break br: Add(br.Type?.Value == W.BreakValues.Page ? '\f' : '\v', new Ch { Cell = cell, Font = font.Clone() }); return;
                    case W.Drawing _:
                    case W.Picture _:
                        Pictures.Add(Items.Count);
                        Add('/', new Ch { Cell = cell, Font = font.Clone() });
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
                    default:
                        foreach (var c in e.ChildElements) Inline(c, cell, font ?? new CharProps());
                        return;
                }
            }

            private void Table(W.Table wt, Cell parent)
            {
                var table = new Table(_s) { ParentCell = parent };
                Tables.Add(table);
                foreach (var tr in wt.Elements<W.TableRow>())
                {
                    var row = new Row(table);
                    table.RowList.Add(row);
                    ParaProps last = null;
                    foreach (var tc in tr.Elements<W.TableCell>())
                    {
                        var cell = new Cell(row);
                        row.CellList.Add(cell);
                        var w = tc.TableCellProperties?.TableCellWidth;
                        if (w?.Type?.Value == W.TableWidthUnitValues.Dxa) cell.Width = Tw(w.Width);
                        string fill = tc.TableCellProperties?.Shading?.Fill?.Value;
                        if (fill != null && fill.Length == 6 && int.TryParse(fill, NumberStyles.HexNumber, null, out int rgb))
                            cell.Shading.BackgroundPatternColor = (WdColor)(((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF));
                        int before = Items.Count;
                        Blocks(tc.ChildElements, cell);
                        var lastItem = Items.Count > before ? Items[Items.Count - 1] : default(KeyValuePair<char, Ch>);
                        if (lastItem.Key == '\r' && lastItem.Value.Cell == cell)
                        {
                            lastItem.Value.CellEnd = true;
                            Items[Items.Count - 1] = new KeyValuePair<char, Ch>('\a', lastItem.Value);
                        }
                        else Add('\a', new Ch { Cell = cell, CellEnd = true, Para = ParaOf((W.ParagraphProperties)null, _styles, _s.Doc) });
                        last = Items[Items.Count - 1].Value.Para;
                    }
                    Add('\a', new Ch { RowEnd = row, Cell = parent, Placed = true, Para = (last ?? ParaOf((W.ParagraphProperties)null, _styles, _s.Doc)).Clone() });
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
            var w = new Writer(r.Story);
            w.Blocks(r.Start, Math.Max(r.End, r.Start), w.Context(r.Start, r.End), body);
            var sect = new W.SectionProperties();
            if (whole)
            {
                foreach (var kv in doc.Section.Headers.All.Where(h => h.Value.Story.Length > 1))
                {
                    var hp = main.AddNewPart<HeaderPart>();
                    hp.Header = new W.Header();
                    new Writer(kv.Value.Story).Blocks(0, kv.Value.Story.Length, null, hp.Header);
                    sect.Append(new W.HeaderReference { Type = HfType(kv.Key), Id = main.GetIdOfPart(hp) });
                }
                foreach (var kv in doc.Section.Footers.All.Where(h => h.Value.Story.Length > 1))
                {
                    var fp = main.AddNewPart<FooterPart>();
                    fp.Footer = new W.Footer();
                    new Writer(kv.Value.Story).Blocks(0, kv.Value.Story.Length, null, fp.Footer);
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
            sp.Styles = new W.Styles(doc.StyleList.Select(StyleXml));
        }

        private static W.HeaderFooterValues HfType(WdHeaderFooterIndex i)
            => i == WdHeaderFooterIndex.wdHeaderFooterFirstPage ? W.HeaderFooterValues.First : i == WdHeaderFooterIndex.wdHeaderFooterEvenPages ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;

        private static W.Style StyleXml(Style s)
        {
            var type = s.Type == WdStyleType.wdStyleTypeCharacter ? W.StyleValues.Character : s.Type == WdStyleType.wdStyleTypeTable ? W.StyleValues.Table
                : s.Type == WdStyleType.wdStyleTypeList ? W.StyleValues.Numbering : W.StyleValues.Paragraph;
            var x = new W.Style(new W.StyleName { Val = s.NameLocal }) { Type = type, StyleId = s.Id };
            if (!s.BuiltIn) x.CustomStyle = true;
            if (type == W.StyleValues.Paragraph)
            {
                var ppr = new W.StyleParagraphProperties();
                if (s.Para.Alignment != WdParagraphAlignment.wdAlignParagraphLeft) ppr.Append(new W.Justification { Val = Jc(s.Para.Alignment) });
                if (s.Outline > 0) ppr.Append(new W.OutlineLevel { Val = s.Outline - 1 });
                if (ppr.HasChildren) x.Append(ppr);
            }
            var rpr = new W.StyleRunProperties();
            if (s.CharFmt.Bold != 0) rpr.Append(new W.Bold());
            if (s.CharFmt.Italic != 0) rpr.Append(new W.Italic());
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
            private int _ids;
            public Writer(Story s) { _s = s; }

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
                var p = new W.Paragraph(PPr(pp));
                int limit = mark >= 0 ? mark + 1 : e;
                var marks = _s.Marks.Where(m => m.Start >= a && m.End <= limit).ToList();
                for (int j = a; j <= e; j++)
                {
                    foreach (var m in marks.Where(m => m.End == j && (j < e || mark < 0) && m.Start < j)) p.Append(new W.BookmarkEnd { Id = Id(m) });
                    foreach (var m in marks.Where(m => m.Start == j)) { p.Append(new W.BookmarkStart { Name = m.Name, Id = Id(m) }); if (m.End == j) p.Append(new W.BookmarkEnd { Id = Id(m) }); }
                    if (j == e) break;
                    var f = _s.Fields.FirstOrDefault(x => x.Result0.Start == j && x.Result0.End <= e);
                    if (f != null)
                    {
                        var sf = new W.SimpleField { Instruction = f.Code.Text };
                        Runs(j, f.Result0.End, sf);
                        p.Append(sf);
                        j = Math.Max(j, f.Result0.End - 1);
                        continue;
                    }
                    int k = j + 1;
                    while (k < e && Same(_s.Chars[k].Font, _s.Chars[j].Font) && !marks.Any(m => m.Start == k || m.End == k) && !_s.Fields.Any(x => x.Result0.Start == k)) k++;
                    Runs(j, k, p);
                    j = k - 1;
                }
                if (mark >= 0) foreach (var m in marks.Where(m => m.End > e && m.Start < m.End)) p.Append(new W.BookmarkEnd { Id = Id(m) });
                return p;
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

            private static W.RunProperties RPr(CharProps c)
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

            private static W.ParagraphProperties PPr(ParaProps pp)
            {
                var x = new W.ParagraphProperties();
                if (pp.Style != null) x.Append(new W.ParagraphStyleId { Val = pp.Style.Id });
                if (pp.PageBreakBefore != 0) x.Append(new W.PageBreakBefore());
                if (pp.List != null) x.Append(new W.NumberingProperties(new W.NumberingLevelReference { Val = pp.ListLevel - 1 }, new W.NumberingId { Val = 1 }));
                if (pp.SpaceBefore != 0 || pp.SpaceAfter != 0) x.Append(new W.SpacingBetweenLines { Before = ((int)(pp.SpaceBefore * 20)).ToString(), After = ((int)(pp.SpaceAfter * 20)).ToString() });
                if (pp.LeftIndent != 0 || pp.RightIndent != 0 || pp.FirstLineIndent != 0)
                    x.Append(new W.Indentation { Left = ((int)(pp.LeftIndent * 20)).ToString(), Right = ((int)(pp.RightIndent * 20)).ToString(), FirstLine = ((int)(Math.Max(0, pp.FirstLineIndent) * 20)).ToString() });
                if (pp.Alignment != WdParagraphAlignment.wdAlignParagraphLeft) x.Append(new W.Justification { Val = Jc(pp.Alignment) });
                return x;
            }
        }

        // ---------------- whole documents ----------------

        internal static void Load(Document d, string path)
        {
            WithPackage(path, pkg =>
            {
                Insert(new Range(d.Main, 0, 0), From(pkg));
                var main = pkg.MainDocumentPart;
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
            Insert(new Range(s, 0, 0), f);
        }

        internal static void CopyStyles(Document d, string path)
            => WithPackage(path, pkg => ImportStyles(d, pkg.MainDocumentPart?.StyleDefinitionsPart?.Styles?.Elements<W.Style>() ?? Enumerable.Empty<W.Style>(), true));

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
