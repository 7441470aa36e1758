/*
 * Inserts a table of contents into the active Word document, or refreshes one that is already
 * there. CreateTocAtLocation first looks for a TOC starting at or after the document start. If one
 * exists and the user answers Yes, it only resets that TOC's lowest heading level and updates it.
 * If there is none, or the user declines, GetInsertRange picks the insertion point and
 * BuildTocAtRange writes the title paragraphs and the TOC field. The caller then finds the new
 * field, updates it and puts a page break before the first inserted paragraph.
 */
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.FSPro.Word.TableManager;
using System;
using static TorlaRio.FSPro.Store.UIData;
using Microsoft.Office.Interop.Word;
using ICore = TorlaRio.Core;

namespace TorlaRio.FSPro.Word.Elements
{
    public class TableOfContentsManager
    {
        public void CreateTocAtLocation(InsertTOC ip)
        {
            var toc = GetTocField(DocManager.ActiveDocument.Content);
            if (toc != null)
            {
                if (DlgMessages.TOCExists.Show() == DialogMsg.DialogResult.Yes)
                {
                    // Level 5 when block labels are included, otherwise 4, the same rule
                    // BuildTocAtRange uses when it adds the field.
                    toc.LowerHeadingLevel = ip.IncludeBlockLabels ? 5 : 4;
                    toc.Update();
                    return;
                }
            }
            var at = GetInsertRange(ip);
            // The copy keeps the original insertion point, since BuildTocAtRange moves at forward
            // past everything it writes.
            var titleRange = at.Duplicate;

            at = BuildTocAtRange(at, ip, ip.AddPublicationTitle);
            at.CollapseToEnd();
                
                var doc = at.Document;
                Microsoft.Office.Interop.Word.TableOfContents use = null;
                object startIndex = titleRange.Start;
                object endIndex = at.End;
                // GetTocField matches on start only, so this returns the first TOC at or after the
                // insertion point.
                use = GetTocField(doc.Range(ref startIndex, ref endIndex));

                use.Update();

                if (ip.AddPublicationTitle)
                {
                    // Leaves the selection on the publication-title paragraph, the first paragraph
                    // BuildTocAtRange wrote.
                    titleRange.GetFirstParagraph().Range.Select();
                }

                if (titleRange != null && titleRange.Paragraphs != null && titleRange.Paragraphs.Count > 0)
                {
                    // In Word interop -1 means true. With a publication title, BuildTocAtRange
                    // cleared the break on the TOC title, so the break lands before the
                    // publication title instead.
                    titleRange.Paragraphs.First.PageBreakBefore = -1; 
                }                
        }

        private static Range GetInsertRange(InsertTOC ip)
        {
            // Page 1 needs no GoTo: the insertion point is the start of the first paragraph.
            if (ip.PageNumber == 1)
            {
                return DocManager.ActiveDocument.Content.GetFirstParagraph().Range.CollapseToStart();
            }
            else
            {
                object wdGoToPage = WdGoToItem.wdGoToPage;
                object wdGoToNext = WdGoToDirection.wdGoToNext;
                object missing = Type.Missing;
                object ptTarget = ip.PageNumber - 1;

                object range = Globals.Application.ActiveDocument.Content.CollapseToStart();
                // The count passed is PageNumber - 1, with wdGoToNext as direction.
                var res = DocManager.ActiveDocument.GoTo(ref wdGoToPage, ref wdGoToNext, ref ptTarget, ref missing);

                Range at = null;
                // A null GoTo result leaves at null, and null is what the method returns.
                if (res != null)
                {
                    var doc2 = res.Document;
                    object end2 = res.Start;
                    object missing2 = Type.Missing;
                    at = doc2.Range(ref end2, ref missing2).CollapseToStart();
                }
                return at;
            }
        }

        /// <summary>
        /// Each paragraph follows one pattern: set text, add a paragraph after it, collapse to the
        /// start to style the current one, then move the start one paragraph on. In order it writes
        /// the optional publication title, the TOC title, an empty memo-line paragraph and a
        /// memo-line paragraph holding one space, where the TOC field is added. It returns the
        /// range past that paragraph.
        /// </summary>
        private Range BuildTocAtRange(Range rng, InsertTOC ip, bool removePageBreak)
        {
            if (ip.AddPublicationTitle)
            {
                rng.Text = EnumTranslator.GetEnumText(Enums.Headings.PublicationTitle);
                rng.InsertParagraphAfter();
                rng.CollapseToStart();
                rng.SetStyle(Domain.FSProStyles.Current.PublicationTitle);
                rng.MoveStart(WdUnits.wdParagraph, 1);
            }

            rng.Text = Translations.TOCTitle.Text;
            rng.Paragraphs.First.PageBreakBefore = -1;
            rng.InsertParagraphAfter();
                rng.CollapseToStart();
            rng.SetStyle(Domain.FSProStyles.Current.TOCTitle);

            // Set when a publication title comes first, so the page break leaves the TOC title.
            if (removePageBreak)
            {
                rng.Paragraphs[1].PageBreakBefore = 0;
            }

            rng.MoveStart(WdUnits.wdParagraph, 1);

            rng.InsertParagraphAfter();
            rng.CollapseToStart();
            rng.SetStyle(Domain.FSProStyles.Current.MemoLine);

            rng.MoveStart(WdUnits.wdParagraph, 1);

            rng.InsertParagraphAfter();
            rng.CollapseToStart();

            rng.Text = " ";
            // Keeps the single-space range, because rng moves on before the TOC is added over it.
            var rngStart = rng.Duplicate;
            rng.SetStyle(Domain.FSProStyles.Current.MemoLine);
            rng.MoveStart(WdUnits.wdParagraph, 1);

            // The arguments use heading styles from level 1 down to 5 or 4, with hyperlinks and
            // page numbers switched on.
            rng.Document.TablesOfContents.Add(rngStart, true, 1, ip.IncludeBlockLabels ? 5 : 4, null, null, true, true, true, true, true, true);           

            return rng;
        }

        private Microsoft.Office.Interop.Word.TableOfContents GetTocField(Range rng)
        {
            // Returns null when no TOC starts at or after rng.Start; rng's end plays no part.
            return DocManager.ActiveDocument.TablesOfContents.Cast<Microsoft.Office.Interop.Word.TableOfContents>().FirstOrDefault(x => x.Range.Start >= rng.Start);
        }
    }
}
