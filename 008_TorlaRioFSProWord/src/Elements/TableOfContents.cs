/*
 * Inserts a Word table of contents into the active document, or refreshes the existing one if the
 * user agrees. Otherwise BuildTocInTempDoc writes an optional publication title, a TOC title and
 * the TOC field into a temporary document. Create then adds page breaks for the chosen location,
 * cuts that content, pastes it into the active document and updates the pasted TOC.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using static TorlaRio.FSPro.Store.UIData;

namespace TorlaRio.FSPro.Word.Elements
{
	public static class TableOfContents
	{
		public static void Create(InsertTOC ip)
		{
			// Searching from the start of the whole content returns the first TOC anywhere in the
			// document.
			Microsoft.Office.Interop.Word.TableOfContents tocField = GetTocField(DocManager.ActiveDocument.Content);
            if (tocField != null)
            {
                var result = DlgMessages.TOCExists.Show();
                if (result == DialogMsg.DialogResult.Yes)
                {
                    // Headings 1 to 5 are listed when block labels are included, otherwise 1 to 4,
                    // the same rule used when building a new TOC.
                    tocField.LowerHeadingLevel = ip.IncludeBlockLabels ? 5 : 4;
                    tocField.Update();
                    return;
                }
            }
            BuildTocInTempDoc(ip);
            Range tempRange = FSTools.GetRangeFromTempDoc();

            Range startingRange, endingRange;

            switch (ip.Location)
            {
                case DocLocation.OnTopOfFirstPageBreakAfter:
                    // Content is pasted before the first paragraph of the selection's page, with
                    // page breaks both before and after it (the second break is added below).
                    startingRange = Globals.Application.Selection.Range.GetFirstParagraphOfPage().Range.CollapseToStart();
                    endingRange = tempRange.GetFirstParagraph().Range.CollapseToStart();
                    FSTools.Insert_PageBreak(endingRange);
                    endingRange = tempRange.GetLastParagraph().Range.CollapseToEnd();
                    break;
                case DocLocation.AfterLastParagraph:
                    // An empty final paragraph is appended to paste into, and the break at the
                    // start of the temp content puts the TOC on a new page.
                    DocManager.ActiveDocument.Content.InsertParagraphAfter();
                    startingRange = DocManager.ActiveDocument.Content.GetLastParagraph().Range.CollapseToEnd();
                    endingRange = tempRange.GetFirstParagraph().Range.CollapseToStart();
                    break;
                case DocLocation.AssignHeading:
                default:
                    // Content is pasted at the very start of the document, with a page break after
                    // it.
                    startingRange = DocManager.ActiveDocument.Content.GetFirstParagraph().Range.CollapseToStart();
                    endingRange = tempRange.GetLastParagraph().Range.CollapseToEnd();
                    break;
            }
            FSTools.Insert_PageBreak(endingRange);
            // Normal style is reset only where the break was placed after the TOC.
            if(ip.Location!=DocLocation.AfterLastParagraph)
                endingRange.SetStyle(FSProStyles.Current.Normal);
            // Fetched again so the cut includes the page breaks just inserted.
            tempRange = FSTools.GetRangeFromTempDoc();
			tempRange.Cut();
			startingRange.Paste();
            // Finds the first TOC starting at or after the paste point and updates it so page
            // numbers match its new position.
            Microsoft.Office.Interop.Word.TableOfContents toc = GetTocField(startingRange);
            toc.Update();
            
            if (ip.AddPublicationTitle)
            {
                // The first pasted paragraph is the publication title.
                startingRange.GetFirstParagraph().Range.Select();
            }
        }		

        static void BuildTocInTempDoc(InsertTOC ip)
        {
            Range tempDoc = FSTools.GetRangeFromTempDoc();
            // Collapsing makes the writing below start at the top of the temp document.
            object colapse = WdCollapseDirection.wdCollapseStart;
            tempDoc.Collapse(ref colapse);
            if (ip.AddPublicationTitle)
            {
                tempDoc.SetStyle(FSProStyles.Current.PublicationTitle);
                tempDoc.Text = EnumTranslator.GetEnumText(Headings.PublicationTitle);
                tempDoc.InsertParaAfterAndMove();
            }
			
            tempDoc.SetStyle(FSProStyles.Current.TOCTitle);
            tempDoc.Text = Translations.TOCTitle.Text;
            tempDoc.InsertParaAfterAndMove();
            tempDoc.SetStyle(FSProStyles.Current.MemoLine);

            object useHeadingStyles = true;
            object upperHeadingLevel = 1;
            object lowerHeadingLevel = ip.IncludeBlockLabels ? (object)5 : (object)4;
            // Missing.Value leaves the remaining optional arguments at Word's defaults.
            object useHeadingOutlineLevels = Missing.Value;
            object useHeadingOutlineLevels2 = Missing.Value;
            object tableId = Missing.Value;
            object rightAlignPageNumbers = Missing.Value;
            object includePageNumbers = Missing.Value;
            object hideInWeb = Missing.Value;
            object useOutlineField = Missing.Value;
            object useFields = Missing.Value;
            // add toc
            tempDoc.Document.TablesOfContents.Add(tempDoc, ref useHeadingStyles, ref upperHeadingLevel, ref lowerHeadingLevel,
                ref useHeadingOutlineLevels, ref useHeadingOutlineLevels2, ref tableId, ref rightAlignPageNumbers, ref includePageNumbers,
                 ref hideInWeb, ref useOutlineField, ref useFields);

            tempDoc.InsertParaAfterAndMove();
            tempDoc.SetStyle(FSProStyles.Current.MemoLine);
        }

        private static Microsoft.Office.Interop.Word.TableOfContents GetTocField(Range rng)
        {
            // Returns null when no TOC starts at or after rng.
            return DocManager.ActiveDocument.TablesOfContents.Cast<Microsoft.Office.Interop.Word.TableOfContents>().FirstOrDefault(x => x.Range.Start >= rng.Start);
        }
	}
}
