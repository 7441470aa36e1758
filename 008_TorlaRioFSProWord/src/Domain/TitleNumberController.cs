/*
 * Applies and removes Word list numbering on the title paragraphs of the active document, chosen
 * by the heading types passed in. ApplyNumbering walks the outline tree recursively. For each
 * heading it decides whether to number it, from the chosen heading types and a running count of
 * maps under the latest part, chapter, section or publication. All numbered titles share one list
 * template so the numbers continue. Afterwards the first paragraph of every page is revisited to
 * add, update or strip a STYLEREF number field on continued map and block titles. The chosen
 * headings are then stored on the active document manager. ClearNumbering reverses both steps and
 * stores an empty heading list.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Style = Microsoft.Office.Interop.Word.Style;
using System.Text;
using System.Text.RegularExpressions;

namespace TorlaRio.FSPro.Word.Domain
{
	public class TitleNumberController
	{
		#region fields

		/// <summary>
		/// Style whose list template supplies number formats, levels and indents; it is modified in
		/// place while numbering.
		/// </summary>
		private Style _listStyle;
		private static List<Headings> _titleHeadersInUse;
		/// <summary>
		/// Type names compared against DocElement.Name to recognise map and block headings in the
		/// outline.
		/// </summary>
		private static readonly string _mapName = typeof(FSProDocument.Map).Name;
		private static readonly string _blockName = typeof(FSProDocument.Block).Name;

		/// <summary>
		/// Headings that open a new scope: meeting one resets the map count and the block flag in
		/// ProcessList.
		/// </summary>
		private static HashSet<string> _headersAboveMap = new HashSet<string>
		{
			typeof(FSProDocument.Publication).Name,
			typeof(FSProDocument.Part).Name,
			typeof(FSProDocument.Chapter).Name,
			typeof(FSProDocument.Section).Name
		};

		/// <summary>
		/// Mutable state shared by one whole recursive walk; a single instance is created per
		/// ApplyNumbering call.
		/// </summary>
		private class NumberingParameters
		{
			/// <summary>
			/// Type names of the headings to number, built by GetHeaderSet.
			/// </summary>
			public HashSet<string> HeadersToNumber { get; set; }
			/// <summary>
			/// Becomes true once any part, chapter, section or publication heading has been met;
			/// before that every chosen heading is numbered.
			/// </summary>
			public bool NonMapRoot { get; set; }
			/// <summary>
			/// Number of maps met since the last above-map heading, or 2 when a block preceded the
			/// first map.
			/// </summary>
			public int MapCount { get; set; }
			public bool BlockPassed { get; set; }
			/// <summary>
			/// Template captured from the first numbered paragraph, so later paragraphs join the
			/// same list instead of restarting.
			/// </summary>
			public ListTemplate ListTemplate { get; set; }
			/// <summary>
			/// Paragraphs grouped by list level; NewProcessList files unnumbered headings under key
			/// 0.
			/// </summary>
			public Dictionary<short, List<Paragraph>> NumberMap { get; set; }
			/// <summary>
			/// Plain-text trace of the walk, one "level : content" line per heading.
			/// </summary>
			public System.Text.StringBuilder Builder { get; set; }
			public FontSet.NumberType NumberType { get; set; }
			public bool AutomapFirstSession { get; set; }
			public int StartAtNumbering { get; set; }

			public NumberingParameters()
			{
				NumberMap = new Dictionary<short, List<Paragraph>>();
			}

			/// <summary>
			/// Appends to the level's list, creating it on first use, so paragraphs keep document
			/// order within a level.
			/// </summary>
			public void AddParagraph(Paragraph para, short level)
			{
				if (NumberMap.ContainsKey(level))
				{
					NumberMap[level].Add(para);
				}
				else
				{
					NumberMap.Add(level, new List<Paragraph> { para });
				}
			}
		}

		/// <summary>
		/// Reference type holding the 1-based list level; a new instance is made only below a
		/// numbered heading, so unnumbered headings pass their level to their children unchanged.
		/// </summary>
		private class NumberingState
		{
			public short Level { get; set; }
		}

		#endregion

		#region constructor

		public TitleNumberController(Style listStyle)
		{
			_listStyle = listStyle;
		}

		#endregion

		#region public members

		/// <summary>
		/// Strips list numbers from title paragraphs, then calls SetContinuedNumbering with null.
		/// That gives an empty name set, so every continued title loses its number field.
		/// </summary>
		public void ClearNumbering()
		{
			Document activeDocument = Globals.GetActiveDocument();
			Microsoft.Office.Interop.Word.Range rng = activeDocument.Content;
			ClearExistingNumbering(rng.Paragraphs.OfType<Paragraph>().ToList());
			SetContinuedNumbering(null);
			DocManager.Active.TitleHeadersInUse = new List<Headings>();
		}

		private void ClearExistingNumbering(List<Paragraph> paraList)
		{
			foreach (Paragraph para in paraList)
			{
				// Because && binds tighter than ||, WithNumberedStyle is checked only together
				// with PublicationTitle; the other styles are stripped unconditionally.
				if (para.GetStyleName() == StyleNames.BlockLabel.ToString() ||
					para.GetStyleName() == StyleNames.BlockLabelContinued.ToString() ||
					para.GetStyleName() == StyleNames.MapTitle.ToString() ||
					para.GetStyleName() == StyleNames.MapTitleContinued.ToString() ||
					para.GetStyleName() == StyleNames.ChapterTitle.ToString() ||
					para.GetStyleName() == StyleNames.SectionTitle.ToString() ||
					para.GetStyleName() == StyleNames.PartTitle.ToString() ||
					para.GetStyleName() == StyleNames.PublicationTitle.ToString() && para.WithNumberedStyle())
				{
					para.Range.ListFormat.RemoveNumbers();
				}
			}
		}

		/// <summary>
		/// Clears and reapplies numbering in a depth-first pass starting at list level 1, then
		/// syncs continued titles and saves the chosen headings.
		/// </summary>
		public void ApplyNumbering(FSProDocument outline, List<Headings> data, FontSet.NumberType numberType, int startAtNumbering, bool autoMapFirstSection = false)
		{
			System.Text.StringBuilder numberingList = new System.Text.StringBuilder();
			NumberingParameters numberingParameters = new NumberingParameters
			{
				HeadersToNumber = GetHeaderSet(data),
				Builder = new System.Text.StringBuilder(),
				NumberType = numberType,
				AutomapFirstSession = autoMapFirstSection,
				StartAtNumbering = startAtNumbering
			};

			NumberingState state = new NumberingState { Level = 1 };
			ProcessList(numberingParameters, outline.RootItems, state);

			SetContinuedNumbering(data);
			string x = numberingParameters.Builder.ToString();
			DocManager.Active.TitleHeadersInUse = data;
		}

		/// <summary>
		/// The set holds both string forms of each heading, so a STYLEREF style name matches
		/// whichever form the field code uses.
		/// </summary>
		private void SetContinuedNumbering(List<Headings> data)
		{
			var names = data == null ? new HashSet<string>() : new HashSet<string>(data.Select(d => d.ToString()).Concat(data.Select(d => d.ToString("", false))));

			int PageCount = DocContinuer.getPageCount();
			int pageCount = PageCount;
			Microsoft.Office.Interop.Word.Range range = Globals.Application.ActiveDocument.Paragraphs.First.Range;
			Microsoft.Office.Interop.Word.Range origRange = range;

			origRange.Start = range.Start;
			origRange.End = range.Start;

			Microsoft.Office.Interop.Word.Range finalRange = range;
			// Pages are visited from 1; only a page whose first paragraph is a continued map title
			// that carries a field is changed.
			for (int i = 1; i <= PageCount; i++)
			{
				Microsoft.Office.Interop.Word.Range newRange = range.GoTo(Microsoft.Office.Interop.Word.WdGoToItem.wdGoToPage, Microsoft.Office.Interop.Word.WdGoToDirection.wdGoToFirst, i);
				Microsoft.Office.Interop.Word.Range para1 = newRange.Paragraphs[1].Range;
				if (!para1.IsOfStyle(StyleNames.MapTitleContinued) || para1.Fields.Count == 0) continue;

				SetNumberingField(names, para1);

				// Set numbering on following block title
				para1 = para1.FindNearest(false, false, false, null, new StyleName[] { StyleNames.BlockLabel, StyleNames.BlockLabelContinued });
				if (para1 != null && para1.IsOfStyle(StyleNames.BlockLabelContinued) && para1.Fields.Count != 0)
					SetNumberingField(names, para1);
			}
		}

		/// <summary>
		/// The field code splits on quotes, so a code such as STYLEREF "X" yields the style name at
		/// index 1. The code must contain a quote, or index 1 throws. With one field, a number
		/// field is added; with two, the first is the number field.
		/// </summary>
		private static void SetNumberingField(HashSet<string> numberedStyles, Microsoft.Office.Interop.Word.Range para1)
		{
			string fieldCode = para1.Fields[1].Code.Text;

			string[] fieldCodeAr = fieldCode.Split('\"');


			if (numberedStyles.Contains(fieldCodeAr[1]))
			{
				if (para1.Fields.Count != 2)
				{
					Microsoft.Office.Interop.Word.Range rng = para1.Duplicate;
					rng.CollapseToStart();
					object opt = Microsoft.Office.Interop.Word.WdFieldType.wdFieldStyleRef;
					Microsoft.Office.Interop.Word.Field NumberField = rng.Fields.Add(rng, ref opt, Type.Missing, Type.Missing);
					// Rebuilds the same code with the \r switch, so the new field shows the list
					// number of the referenced heading rather than its text.
					NumberField.Code.Text = String.Join("\"", new string[] { fieldCodeAr[0], fieldCodeAr[1], " \\r" + fieldCodeAr[2] });
					NumberField.Update();

					// A result of "0" means the referenced heading has no number, so the field is
					// removed instead of leaving a bare zero.
					if (NumberField.Result.Text == "0")
						NumberField.Delete();
					else
					{
						// The range is widened over the shown number before ". " is appended and
						// the whole prefix is bolded, giving e.g. "3. ".
						rng.MoveEnd(Microsoft.Office.Interop.Word.WdUnits.wdCharacter, NumberField.Result.Text.Length);
						rng.InsertAfter(". ");
						rng.Font.Bold = 1;
					}
				}
				else
					para1.Fields[1].Update();
			}
			else
			{
				// The heading type is no longer numbered. The number field is removed first, then
				// the two ". " characters that now sit at the start.
				if (para1.Fields.Count == 2)
				{
					para1.Fields[1].Delete();
					Microsoft.Office.Interop.Word.Range rng = para1.Duplicate;
					rng.CollapseToStart();
					rng.MoveEnd(Microsoft.Office.Interop.Word.WdUnits.wdCharacter, 2);
					rng.Delete();
				}
			}
		}


		/// <summary>
		/// Compares the first paragraph of each page with that of the next page. A match, such as
		/// "Overview" against "Overview, continued", gets a page break, the list number prefix and
		/// the continued map style.
		/// </summary>
		private void SetContinuedMapName()
		{
			int PageCount = DocContinuer.getPageCount();
			int pageCount = PageCount;
			Microsoft.Office.Interop.Word.Range range = Globals.Application.ActiveDocument.Paragraphs.First.Range;
			Microsoft.Office.Interop.Word.Range origRange = range;
			origRange.Start = range.Start;
			origRange.End = range.Start;
			Microsoft.Office.Interop.Word.Range finalRange = range;

			for (int i = 1; i <= pageCount; i++)
			{

				// capture the first paragraph of the page
				Microsoft.Office.Interop.Word.Range newRange1 = range.GoTo(
				Microsoft.Office.Interop.Word.WdGoToItem.wdGoToPage,
				Microsoft.Office.Interop.Word.WdGoToDirection.wdGoToFirst, i);
				Microsoft.Office.Interop.Word.Range title1 = newRange1.Paragraphs[1].Range;
				string title1String = newRange1.Paragraphs[1].Range.Text;

				//get numebering of the Map title if there is any
				string mapListString = newRange1.ListFormat.ListString;

				// get the first paragraph of the next page
				Microsoft.Office.Interop.Word.Range nextPara1 = range.GoTo(
						  Microsoft.Office.Interop.Word.WdGoToItem.wdGoToPage,
						  Microsoft.Office.Interop.Word.WdGoToDirection.wdGoToFirst, i + 1);

				string nextPara1String = nextPara1.Paragraphs[1].Range.Text;// this is what we look for
				Microsoft.Office.Interop.Word.Range nextPara1Range = nextPara1.Paragraphs[1].Range;
				string textS = title1String;

				// use this to obtain the first instance of a new line
				string[] arySubProp1 = System.Text.RegularExpressions.Regex.Split(textS, "\r");
				// Only text before the first paragraph mark is compared, while the next page's
				// text is cut at its first comma.
				if (arySubProp1.Length > 0)
				{

					// compare the first paragraph of the next page to the first paragraph of this page
					if (arySubProp1[0] ==
							 System.Text.RegularExpressions.Regex.Split(nextPara1String, ",")[0])
					{
						FSTools.Insert_PageBreak(nextPara1Range);

						nextPara1Range.Text = mapListString + " " + nextPara1String;
						nextPara1Range.ParagraphFormat.LeftIndent = nextPara1.ParagraphFormat.LeftIndent;

						FSProStyles styles = FSProStyles.Current;
						Microsoft.Office.Interop.Word.Range rng = nextPara1Range;
						rng.SetStyle(styles.MapTitleContinued);
						DocContinuer.SetContinuedStyle(rng);
					}
				}
			}
		}

		// This procedure was added to block numbering when the block spans 2 pages.
		private void SetContinuedBlockName()
		{
			Microsoft.Office.Interop.Word.Document doc = Globals.Application.ActiveDocument;
			int tableCount = doc.Tables.Count;

			string blockText = "";
			string blockTextS = "";

			// run this for loop through all tables. If this table title contains "continued", then...
			for (int i = 1; i <= tableCount; i++)
			{
				blockText = doc.Tables[i].Cell(1, 1).Range.Text;
				if (blockText.Contains(", continued"))
				{
					blockTextS = doc.Tables[i - 1].Cell(1, 1).Range.Text;
					string blockText1 = doc.Tables[i].Cell(1, 1).Range.Text;
					String blockListString = doc.Tables[i - 1].Range.ListFormat.ListString;


					// Use this to obtain the first instance of a new paragraph
					string[] aryBlockText = System.Text.RegularExpressions.Regex.Split(blockText, ", continued");
					string[] aryBlockTextS = System.Text.RegularExpressions.Regex.Split(blockTextS, "\r");

					// When names match, the cell text is rebuilt as list number, name and ",
					// continued". Character 7 is Word's end-of-cell mark.
					if (aryBlockText[0] == aryBlockTextS[0])
					{
						doc.Tables[i].Cell(1, 1).Range.Text = blockListString + " " + aryBlockTextS[0] + ", continued\r" + char.ConvertFromUtf32(7);

					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Maps chosen headings to outline type names; enum values without a case are skipped, so
		/// they are never numbered.
		/// </summary>
		private HashSet<string> GetHeaderSet(List<Headings> data)
		{
			HashSet<string> set = new HashSet<string>();
			foreach (Headings item in data)
			{
				switch (item)
				{
					case Headings.ChapterTitle:
						set.Add(typeof(FSProDocument.Chapter).Name);
						break;
					case Headings.SectionTitle:
						set.Add(typeof(FSProDocument.Section).Name);
						break;
					case Headings.PartTitle:
						set.Add(typeof(FSProDocument.Part).Name);
						break;
					case Headings.MapTitle:
						set.Add(typeof(FSProDocument.Map).Name);
						break;
					case Headings.BlockLabel:
						set.Add(typeof(FSProDocument.Block).Name);
						break;
				}
			}
			return set;
		}

		/// <summary>
		/// Recursive walk in document order. Items that are not headers are skipped together with
		/// their children.
		/// </summary>
		private void ProcessList(NumberingParameters parameters, IEnumerable<DocElement> list, NumberingState numberingState)
		{
			foreach (DocElement item in list)
			{
				if (!FSProDocument.AllHeaders.Contains(item.Name)) continue;
				bool isAboveMap = _headersAboveMap.Contains(item.Name);
				if (isAboveMap)
				{
					parameters.NonMapRoot = true;
					parameters.MapCount = 0;
					parameters.BlockPassed = false;
				}
				else if (item.Name == _mapName)
				{
					// A map whose count is still 0 after a block jumps to 2, so it is numbered at
					// once. Otherwise the first map under a scope counts 1 and stays unnumbered
					// unless AutomapFirstSession is set; the second counts 2 and is numbered.
					if (parameters.MapCount == 0 && parameters.BlockPassed)
						parameters.MapCount = 2;
					else
						parameters.MapCount++;
				}
				else if (item.Name == _blockName)
					parameters.BlockPassed = true;

				Paragraph p = item.Tag as Paragraph;
				parameters.Builder.Append(string.Format("{0} : {1}\n", numberingState.Level, item.Content));
				NumberingState newNumberingState = numberingState;
				if (p != null)
				{
					// Old numbering is always removed first, so headings that fail the test below
					// end up unnumbered.
					p.Range.ListFormat.RemoveNumbers();
					if (parameters.HeadersToNumber.Contains(item.Name)
						&& (!(parameters.MapCount <= 1 && !parameters.AutomapFirstSession) || !parameters.NonMapRoot || isAboveMap))
					{
						float indentThresh = p.LeftIndent;

						//1. set number style or list level
						ListLevel listLevel;
						float textIndentThresh;
						// Style errors are logged but do not stop numbering, which then goes on
						// with the level's previous settings.
						try
						{
							WdListNumberStyle NumberStyle = FSProStyles.NumberStyleMap[parameters.NumberType];
							listLevel = _listStyle.ListTemplate.ListLevels[numberingState.Level];
							listLevel.NumberStyle = NumberStyle;
							listLevel.StartAt = parameters.StartAtNumbering;
						}
						catch (Exception ex)
						{
							LogHelper.Error("Setting number style failed", ex, true);
						}

						//2. set numbering
						if (parameters.ListTemplate == null)
						{
							p.Range.ListFormat.ApplyListTemplate(_listStyle.ListTemplate, true, Type.Missing, Type.Missing);
							parameters.ListTemplate = p.Range.ListFormat.ListTemplate;
						}
						else
						{
							p.Range.ListFormat.ApplyListTemplate(parameters.ListTemplate, true, Type.Missing, Type.Missing);
						}

						//3. set numbering level
						p.Range.SetListLevel(numberingState.Level);

						//4. set indent
						listLevel = parameters.ListTemplate.ListLevels[numberingState.Level];
						// Hanging indent: with a left indent of 36 and a text position of 18, the
						// left indent becomes 54 and the first line -18, so the number starts at
						// 36. Block labels use 0.25 instead.
						textIndentThresh = p.Range.GetStyleName() == StyleNames.BlockLabel ? .25f : listLevel.TextPosition;
						p.Format.FirstLineIndent = -textIndentThresh;
						p.LeftIndent = indentThresh + textIndentThresh;

						parameters.Builder.Append("Created a new state\n");
						// Only numbered headings push their children one list level deeper.
						newNumberingState = new NumberingState { Level = (short)(numberingState.Level + 1) };
					}
				}
				ProcessList(parameters, (item as DocParentElement).Children, newNumberingState);
			}
		}

		/// <summary>
		/// Variant walk that groups heading paragraphs by level in NumberMap instead of formatting
		/// them. It does not filter non-headers or reset map counts.
		/// </summary>
		private void NewProcessList(NumberingParameters parameters, IEnumerable<DocElement> list, NumberingState numberingState)
		{
			foreach (DocElement item in list)
			{
				if (!parameters.NonMapRoot && _headersAboveMap.Contains(item.Name))
					parameters.NonMapRoot = true;

				Paragraph p = item.Tag as Paragraph;
				parameters.Builder.Append(string.Format("{0} : {1}\n", numberingState.Level, item.Content));
				NumberingState newNumberingState = numberingState;
				if (p != null)
				{
					// if header is one in use
					if (parameters.HeadersToNumber.Contains(item.Name))
					{
						// add the paragraph to number in the list
						parameters.AddParagraph(p, numberingState.Level);
						newNumberingState = new NumberingState { Level = (short)(numberingState.Level + 1) };
					}
					else
					{
						parameters.AddParagraph(p, 0);
					}
				}
				NewProcessList(parameters, (item as DocParentElement).Children, newNumberingState);
			}
		}
	}
}
