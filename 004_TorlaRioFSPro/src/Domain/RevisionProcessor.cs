using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace TorlaRio.FSPro.Domain
{
    /// <summary>
    /// Accepts the tracked changes in a part of a document: inserted and moved-to content stays,
    /// deleted and moved-from content goes, and the records of formatting changes are dropped.
    /// </summary>
    public static class RevisionProcessor
    {
        /// <summary>
        /// Returns the element itself when it holds no tracked changes, else a copy of it with all
        /// changes accepted.
        /// </summary>
        public static OpenXmlElement AcceptRevisionsForPart(OpenXmlElement part)
        {
            if (!part.Descendants().Any(IsRevision))
                return part;

            var result = part.CloneNode(true);

            // Rows, paragraph marks and runs that were deleted
            foreach (var row in result.Descendants<TableRow>().Where(r => r.TableRowProperties?.GetFirstChild<Deleted>() != null).ToList())
                row.Remove();
            foreach (var para in result.Descendants<Paragraph>().Where(p => p.ParagraphProperties?.ParagraphMarkRunProperties?.GetFirstChild<Deleted>() != null).ToList())
                JoinWithNext(para);
            foreach (var el in result.Descendants().Where(e => e is DeletedRun || e is MoveFromRun || e is DeletedMathControl).ToList())
                el.Remove();

            // Inserted and moved-to runs keep their content in place
            foreach (var el in result.Descendants().Where(e => e is InsertedRun || e is MoveToRun).ToList())
            {
                foreach (var child in el.ChildElements.ToList())
                {
                    child.Remove();
                    el.InsertBeforeSelf(child);
                }
                el.Remove();
            }

            // Marks and change records that remain
            foreach (var el in result.Descendants().Where(IsRevision).ToList())
                el.Remove();

            return result;
        }

        private static bool IsRevision(OpenXmlElement el)
        {
            return el is InsertedRun || el is DeletedRun || el is MoveFromRun || el is MoveToRun || el is DeletedMathControl
                || el is Inserted || el is Deleted || el is MoveFrom || el is MoveTo
                || el is MoveFromRangeStart || el is MoveFromRangeEnd || el is MoveToRangeStart || el is MoveToRangeEnd
                || el is ParagraphPropertiesChange || el is RunPropertiesChange || el is ParagraphMarkRunPropertiesChange
                || el is SectionPropertiesChange || el is TablePropertiesChange || el is TablePropertyExceptionsChange
                || el is TableRowPropertiesChange || el is TableCellPropertiesChange || el is TableGridChange
                || el is NumberingChange;
        }

        /// <summary>
        /// A deleted paragraph mark joins the paragraph's content to the start of the next one,
        /// whose mark then holds both.
        /// </summary>
        private static void JoinWithNext(Paragraph para)
        {
            var next = para.NextSibling<Paragraph>();
            if (next == null)
                return;
            var insertAfter = (OpenXmlElement)next.ParagraphProperties;
            foreach (var child in para.ChildElements.Where(c => !(c is ParagraphProperties)).ToList())
            {
                child.Remove();
                if (insertAfter == null)
                    next.PrependChild(child);
                else
                    insertAfter.InsertAfterSelf(child);
                insertAfter = child;
            }
            para.Remove();
        }
    }
}
