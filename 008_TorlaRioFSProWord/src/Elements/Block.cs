using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.Core;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Enums;
using DocumentFormat.OpenXml;
using System.Xml;
using WordTable = Microsoft.Office.Interop.Word.Table;

namespace TorlaRio.FSPro.Word.Elements
{
	/// <summary>
	///  Delete, create and extract blocks
	/// </summary>
	public class Block
	{
		
		/// <summary>
		/// Delete a block (but not the 'title')
		/// </summary>
		public static void Delete(Range range)
		{
			// Holds the parent and element looked up from the first table only, so the outline
			// entry can be removed after the Word content is gone.
			DocParentElement[] blockElements = null;
			TorlaRio.FSPro.Word.Domain.DocReader reader = new DocReader();
			if (range != null)
			{
				// Tables can be null if the cursor is outside a block line and
				// not inside any table.
				if (range.Tables != null)
				{
					// The Tables collection is read before any deletion, so every table that
					// overlaps the range is deleted, not only the first.
					foreach (WordTable tbl in range.Tables)
					{
						// The outline lookup runs once, before the first table is deleted, while
						// the table is still in the document and can be matched.
						if (blockElements == null)
						{
							blockElements = reader.GetElementsForBlock(tbl, DocManager.Active.Outline);
						}
						tbl.Delete();
					}
				}

				// Deletes whatever text and lines remain in the range once its tables are gone.
				range.TryDeleteRange();
			}

			if (blockElements != null)
			{
				// Index 0 is the parent and index 1 is the block element inside it, so the result
				// must hold at least two entries.
				DocParentElement parent = blockElements[0];
				var e = blockElements[1] as DocElement;

				// The outline is updated last, so it only changes after the document content has
				// been removed.
				parent.RemoveElement(e);
			}
		}

		/// <summary>
		/// Create and insert block, not including the block title
		/// </summary>
		public static WordTable CreateNew(bool NewMap = false, Range insertRange = null, InfoType infoType = InfoType.Undefined, string BlockLabelText = "", ReusableItem reusableItem = null)
		{
			// A reusable item is turned into a file path here. With no item the path is null and
			// an empty default block is created.
			var table = CreateNewFromPath(NewMap, insertRange, infoType, BlockLabelText, reusableItem == null ? null : SettingsManager.GetReusablePath(reusableItem));
			var docReader = new DocReader();
			// The new table is registered in the active outline. CreateNewFromPath alone does not
			// do this.
			docReader.AddBlockToDocument(table, DocManager.Active.Outline);

			return table;
		}

		public static WordTable CreateNewFromPath(bool NewMap = false, Range insertRange = null, InfoType infoType = InfoType.Undefined, string BlockLabelText = "", string copyFromPath = null)
		{
			// No block can be created while staging. The caller then gets null, the same as after
			// a bad reusable block.
			if (Globals.Staging)
			{
				DlgMessages.OperationNotAllowedInStaging.Show();
				return null;
			}
			WordTable newTable = null;
			try
			{
				var blockCreator = new BlockCreator();
				// NewMap is inverted to give locateInsertPoint, so a new map uses the cursor
				// position as it is.
				newTable = blockCreator.CreateBlock(insertRange, BlockLabelText, !NewMap, copyFromPath);
			}
			catch (BadReusableBlockException)
			{
				// A reusable file with no table is reported to the user and null is returned, so
				// callers must handle a null table.
				DlgMessages.BadReusableBlock.Show();
			}
			return newTable;
		}

		public static WordTable CreateContinuationBlock(Range insertRange, string blockLabelText)
		{
			var blockCreator = new BlockCreator();
			var result = blockCreator.CreateContinuationBlock(insertRange, blockLabelText);
			return result;
		}

		/// <summary>
		/// Moves the text of the range into the cell, before the cell's last paragraph; text from
		/// within a content table goes in as a nested table.
		/// </summary>
		public static void AddTextToBlock(Cell cell, Range text, bool isForContent)
		{
			text.Cut();
			Range target = cell.Range.Paragraphs.Last.Range;
			target.CollapseToStart();
			if (isForContent)
				target.PasteAsNestedTable();
			else
				target.Paste();
		}

		public static Range CreateOversizedBlock(Range range)
		{
			var blockCreator = new BlockCreator();
			var newRange = blockCreator.CreateOversizedBlock(range);
			return newRange;
		}

		/// <summary>
		/// Performs full table configuration
		/// </summary>
		/// <param name="tabl">Table reference</param>
		/// <param name="styles">Styles to be used in the document</param>
		/// <param name="insertRange">Insert Block range</param>
		public static void SetBlockTableProperties(WordTable tabl, FSProStyles styles, Range insertRange)
		{
			// The full table width, including the 7 point allowance that GetBlockTableWidth adds
			// past the margins.
			float blockTableWidth = GetBlockTableWidth(insertRange);

			tabl.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitFixed);
			tabl.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
			tabl.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthAuto;

			// A label width of 1 point or less counts as unset, and the configured block line
			// indent is used instead.
			float blockLineIndent = GetBlockLineIndent(styles);
			blockLineIndent = blockLineIndent <= 1 ? Settings42.BlockLineParagraphLeftIndent : blockLineIndent;
			tabl.Columns[1].Width = blockLineIndent;
			// The content column takes the rest of the width. For example, a width of 475 with a
			// 100 point label gives 375.
			tabl.Columns[2].Width = blockTableWidth - blockLineIndent;
		}
		public static void SetBlockTableProperties(WordTable table)
		{
			BlockCreator.SetBlockTableProperties(table);
		}
		public static float GetBlockTableWidth(Range range)
		{
			float width;
			// Text width between the margins plus 7 points. For example, 612 - 72 - 72 + 7 = 475.
			width = DocManager.ActiveDocument.PageSetup.PageWidth - DocManager.ActiveDocument.PageSetup.LeftMargin -
				DocManager.ActiveDocument.PageSetup.RightMargin + 7;
			// If the document-level page setup gives an out-of-range value, the first section of
			// the range is tried next.
			width = validWidth(width) ? width : range.Sections[1].PageSetup.PageWidth - range.Sections[1].PageSetup.LeftMargin -
				range.Sections[1].PageSetup.RightMargin + 7;
			// The last fallback is a fixed 475 points. This equals a 612 point page with 72 point
			// margins.
			width = validWidth(width) ? width : 475;
			return width;
		}
		private static bool validWidth(float w)
		{
			// Only widths strictly between 0 and 735.5 points are accepted. Anything else sends
			// the caller to the next fallback.
			return (w > 0) && w < 735.5;
		}

		/* * * * * * * * * *
		* Helper functions
		* * * * * * * * * */
		private static void RemoveTableBookMarks(Range copiedRange)
		{
			int start = copiedRange.Start;
			int end = copiedRange.End;
			Tables tables = copiedRange.Tables;
			Bookmarks bookmarks;
			foreach (WordTable table in tables)
			{
				// Hidden bookmarks are only listed while ShowHidden is on, so it is turned on
				// before enumerating and turned off afterwards.
				table.Range.Bookmarks.ShowHidden = true;
				bookmarks = table.Range.Bookmarks;
				foreach (Bookmark oBook in bookmarks.Cast<Bookmark>().ToList())
				{
					// Only bookmarks that lie wholly inside the copied range are deleted.
					// Bookmarks that only overlap it are kept.
					if (oBook.Start >= start && oBook.End <= end)
						oBook.Delete();
				}
				table.Range.Bookmarks.ShowHidden = false;
			}
		}

		/// <summary>Determines if the current selection is in a block or not
		/// </summary>
		public static bool IsInBlock(Range SelRange)
		{
			bool result = FSTools.IsInWordTable(SelRange);
			if (!result)
				return false; // No block here.

			// A top-level table whose selection is at the end of a row is the insert label case
			// and is treated as outside any block.
			WordTable t = SelRange.Tables[1];
			// If the only block is the insert label we'll treat it as not in a block.
			if (t.NestingLevel == 1 && SelRange.IsEOR())
			{
				return false;
			}

			Cell cell;
			// The earlier table check result is passed on, so it is not evaluated a second time.
			if (IsInBlockTable(SelRange, out cell, result))
				return true;
			else
				return Globals.ElementCreationSettings.Block.ShowBlockLines && Map.IsInMap(SelRange, false, null);
		}

		/// <summary>
		/// Determines if the selection is part of a Block Label
		/// </summary>
		public static bool IsInBlockTable(Range SelRange)
		{
			Cell cell;
			return IsInBlockTable(SelRange, out cell);
		}

		/// <summary>
		/// Determines if the selection is part of a Block Label, and if so returns that label cell
		/// </summary>
		public static bool IsInBlockTable(Range SelRange, out Cell blockLabelCell, bool isInWordTable = false)
		{
			blockLabelCell = null;
			isInWordTable = isInWordTable || FSTools.IsInWordTable(SelRange);
			if (!isInWordTable)
				return false; // No block here.

			// Only the first table of the selection is examined.
			return IsInBlockTable(SelRange.Tables.First(), out blockLabelCell);
		}
		
		/// <summary>
		/// This function just explores the passed table and determines whether or not it contains a block label cell
		/// </summary>
		public static bool NewIsInBlockTable(WordTable tbl, out Cell blockLabelCell)
		{
			blockLabelCell = null;

			// Nested tables are replaced by their outer table, because the label cell lives in the
			// outer block table.
			if (tbl.NestingLevel > 1) tbl = tbl.GetOuterTable();

			// A single-cell table (one row and one column) is never a block.
			if (tbl.Rows.Count < 2 && tbl.Columns.Count < 2)
				return false; // No block here. '< 2' will allow for a delete icon

			Row row = null;

			try
			{
				row = tbl.FirstRow();
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				//RPC server unavailable exception.
				//It means that we are shutting down, skip
				if (e.ErrorCode == -2146822297)
				{
					return false;
				}
				throw;
			}

			// A cell counts as the label if its first paragraph uses the label or continued-label
			// style. The first match wins.
			foreach (Cell currentCell in row.Cells)
			{
				string styleName = currentCell.Range.Paragraphs[1].GetStyleName();
				if (styleName == StyleNames.BlockLabel || styleName == StyleNames.BlockLabelContinued)
				{
					blockLabelCell = currentCell;
					return true; // We have a block.
				}
			}
			return false; // No block label cell here, most likely a term, list or continuation cell.
		}

		public static bool IsInBlockTable(WordTable tbl, out Cell blockLabelCell)
		{
			blockLabelCell = null;

			// For a nested table, the code walks back paragraph by paragraph until it reaches a
			// top-level table. If none is found, the nested table is checked as it is.
			if (tbl.NestingLevel > 1)
			{
				Range attempt = tbl.Range;

				while (attempt != null)
				{
					var b = attempt;
					attempt = b.Previous(WdUnits.wdParagraph);
					if (attempt == null) { break; }
					if (attempt.Tables.Count > 0 && attempt.Tables[1].NestingLevel == 1)
					{
						tbl = attempt.Tables[1];
						break;
					}
				}
			}

			// A single-cell table is never a block. Any table with two rows or two columns is
			// examined further.
			if (tbl.Rows.Count < 2 && tbl.Columns.Count < 2)
				return false; // No block here. '< 2' will allow for a delete icon

			Row row = null;

			try
			{
				row = tbl.FirstRow();
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				//RPC server unavailable exception.
				//It means that we are shutting down, skip
				if (e.ErrorCode == -2146822297)
				{
					return false;
				}
				throw;
			}

			// Only the first row is searched. The first cell styled as a label or continued label
			// is returned.
			foreach (Cell currentCell in row.Cells)
			{
				string styleName = currentCell.Range.Paragraphs[1].GetStyleName();
				if (styleName == StyleNames.BlockLabel || styleName == StyleNames.BlockLabelContinued)
				{
					blockLabelCell = currentCell;
					return true; // We have a block.
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the current block's Range
		/// </summary>
		public static Range GetBlockRangeFromSelection()
		{
			Range r = FSTools.GetCurrentSelectionsRange();
			return GetBlockRange(r);
		}

		public static Range GetBlockRange(Range rng)
		{
			if (!IsInBlockTable(rng))
			{
				return null;
			}
			// With block lines shown, the block runs from the paragraph after the preceding block
			// line to the end of the paragraph after the next block line.
			if (Globals.ElementCreationSettings.Block.ShowBlockLines)
			{
				// assumes a BlockLine then returns end range following Block Text until next BlockLine
				Range leftBlockLine = rng.FindNearest(true, false, true, null, StyleNames.BlockLine);
				if (leftBlockLine == null)
				{
					return null;
				}

				// The range starts after the left block line, so that line itself is excluded.
				leftBlockLine = leftBlockLine.Next();
				Range rightBlockLine = leftBlockLine.FindNearest(false, false, true, null, StyleNames.BlockLine);
				if (rightBlockLine == null)
				{
					return null;
				}
				Document doc = Globals.GetActiveDocument();
				// The end is taken from the paragraph after the right block line, so that
				// paragraph is included.
				return doc.Range(leftBlockLine.Start, rightBlockLine.Next().End);
			}
			else
			{
				// When block lines are not showing the actual block range is the containing table.
				WordTable curTable = rng.Tables[1];
				// The loop climbs outward until a table at nesting level 1 is reached, and that table's
				// range is returned.
				while (curTable.NestingLevel > 1)
				{
					curTable = curTable.GetOuterTable();
				}
				return curTable.Range;
			}
		}

		public static bool IsContainBlockLineContinued(Range rng)
		{
			Paragraphs pgs = rng.Paragraphs;

			foreach (Paragraph para in pgs)
			{
				Range inner = para.Range;
				if (inner.GetStyleName() == StyleNames.BlockLineContinued)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the range of the Table, BlockLine, and everything
		/// in between for the block containing the selected range.
		/// changed to range of BlockLine and up to next BlockLine == from BlockLabel to next BlockLabel including followings/continueds 
		/// regardless of ShowBlockTable
		/// </summary>
		public static Range GetBlockRangeForDeletion()
		{
			Range selectedRng = FSTools.GetCurrentSelectionsRange();
			if (!IsInBlockTable(selectedRng))
			{
				return null;
			}

			if (Globals.ElementCreationSettings.Block.ShowBlockLines)
			{
			Range blockLine = selectedRng;
			Range pBlkLabel;

			while (true)
			{
				// The search steps back past continued block lines until it finds a line whose
				// next paragraph is a real BlockLabel. That line is the start of the whole block.
				blockLine = blockLine.FindNearest(true, false, true, null, StyleNames.BlockLine, StyleNames.BlockLineContinued);
				if (blockLine == null)
				{
					return null;
				}
				pBlkLabel = blockLine.Duplicate.Next();
				if (pBlkLabel.Paragraphs[1].Range.IsOfStyle(StyleNames.BlockLabel))
					break;
			}
			
			var rightBlockLine = pBlkLabel.FindNearest(false, false, true, null, StyleNames.BlockLine, StyleNames.BlockLineContinued);
			if (rightBlockLine == null) return null;
			// The range is collapsed so that later style checks and the final range use the end of
			// the right-hand line.
			rightBlockLine.CollapseToEnd();

			// As long as the boundary is a continued line, the range is extended over each
			// continuation block until a plain BlockLine or the next BlockLabel ends it.
			while (rightBlockLine.IsOfStyle(StyleNames.BlockLineContinued))
			{
				var pBlkTitle = rightBlockLine.Duplicate.Next();
				pBlkTitle.CollapseToEnd();
				pBlkTitle = pBlkTitle.FindNearest(false, false, true, null, StyleNames.BlockLine, StyleNames.BlockLineContinued);
				if (pBlkTitle == null) return null;
				pBlkTitle.CollapseToEnd();
				if (pBlkTitle.IsOfStyle(StyleNames.BlockLine))
				{
					// we found the last block line
					break;
				}

				// we're still inside the block line continued table. need to find end
				var pBlkLine = pBlkTitle.Next();
				pBlkLine.CollapseToEnd();
				// Any paragraph after a continued line that is not a single table is ordinary
				// text. In that case no deletion range is returned.
				if (!(pBlkLine.Tables.Count == 1)) // Then there is BlkText before the next BlockLabel
					return null;
				if (pBlkLine.IsOfStyle(StyleNames.BlockLabel))
				{
					// we found the last block line
					break;
				}
				rightBlockLine = pBlkLine.FindNearest(false, false, true, null, StyleNames.BlockLine, StyleNames.BlockLineContinued);
				if (rightBlockLine == null) return null;
				rightBlockLine.CollapseToEnd();
			}

			Document doc = Globals.GetActiveDocument();
			// The result covers the first block line through all of its continuations.
			return doc.Range(blockLine.Start, rightBlockLine.End);
			}
			else
			{
				// Without block lines, the deletion range is the whole outermost table.
				var block = selectedRng.Tables[1];
				while (block.NestingLevel > 1)
					block = block.GetOuterTable();
				return block.Range;
			}
		}

		/// <summary>
		/// Returns the table of the current selection
		///		table is not ctx e.g. may be BlockText or Term or Link table
		/// </summary>
		public static WordTable GetCurrentBlocksTable()
		{
			Range r = FSTools.GetCurrentSelectionsRange();
			return r.Tables.First();
		}

		/// <summary>
		/// Finds the label of the block corresponding to the range
		/// rng assumed to be inside a block or equal to block start
		/// </summary>
		public static string GetBlockLabel(Range rng)
		{
			// ******** assumes the label for a given ctx is unique ********
			// ******* This fact can and does get violated from rtf imports and reused blocks. */
			// Also - this routine doesn't really make any sense in the context
			// of a reusable block (which has no label)
			// This should usually never get called with a reusable block. 
			// But it does allow for block continued labels.
			// It also allows a selection as an rng so that a table in a blcok can find it's label.

			Range label = rng.IsOfStyle(StyleNames.BlockLabel) ? rng : rng.FindNearest(true, false, true, StyleNames.BlockLabel, StyleNames.BlockLabel);  

			if (label == null)
			{
				return String.Empty;
			}
			// Returns the text of the label's first paragraph, including Word's paragraph or cell
			// end mark.
			return label.GetFirstParagraph().Range.Text;
		}

		public static WordTable GetParentBlock(Range range)
		{
			Cell blockLabelCell;
			if (IsInBlockTable(range, out blockLabelCell))
			{
				// A continued label points back to the nearest preceding real BlockLabel, and that
				// label's table is the parent.
				if (blockLabelCell.Range.GetStyleName() == StyleNames.BlockLabelContinued)
				{
					Range label = range.FindNearest(true, false, true, StyleNames.BlockLabel, StyleNames.BlockLabel);
					if (label == null)
						return null;
					return label.Tables[1];
				}
				else
					return blockLabelCell.Range.Tables[1];
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the indentation used by the block lines in the current doc
		/// </summary>
		public static float GetBlockLineIndent()
		{
			return GetBlockLineIndent(FSProStyles.Current);
		}

		/// <summary>
		/// Gets the next instance of a BlockLabel within the specified 
		/// range which is not an instance of one of the specified preventStyleNames.
		/// </summary>
		/// <param name="range">The range to search for BlockLabel</param>
		/// <param name="preventStyles">Styles that prevent finding a BlockLabel.  
		/// Select stops at the first occurrence of any of the specified preventStyles.</param>
		public static Range GetNextBlock(Range range, IEnumerable<StyleName> preventStyles)
		{
			BlockCreator blockCreator = new BlockCreator();
			// The search stops with null at the first paragraph in any of the prevent styles.
			Range result = blockCreator.FindNextBlockLabel(range, preventStyles);
			return result;
		}

		private static float GetBlockLineIndent(FSProStyles s)
		{
			return DocManager.Active.GetBlockLabelWidth();
		}

		/// <summary>
		/// Removes incorrectly formatted blank paragraphs at the end of a Reusable Block
		/// </summary>
		public static void CleanReusableBlock(string path)
		{
			XmlDocument tempPath = new XmlDocument();
			tempPath.Load(path);
			// Single throws unless the file holds exactly one WordML body and exactly one auxHint
			// sect.
			var body = tempPath.GetElementsByTagName("body", "http://schemas.microsoft.com/office/word/2003/wordml").
				OfType<XmlElement>().Single();
			var sect = body.GetElementsByTagName("sect", "http://schemas.microsoft.com/office/word/2003/auxHint").
				OfType<XmlElement>().Single();

			XmlElement firstPBdrGrp = null;
			List<XmlElement> nodesBeforeComplexElement = new List<XmlElement>();

			// The list is reset at each table, so it ends up holding only the paragraphs and
			// border groups that come after the last table.
			foreach (var node in sect.ChildNodes.OfType<XmlElement>())
			{
				if (node.LocalName == "tbl") nodesBeforeComplexElement.Clear();
				if (node.LocalName == "pBdrGroup")
				{
					nodesBeforeComplexElement.Add(node);
					// This is overwritten on every match, so it ends up as the last border group
					// in the section.
					firstPBdrGrp = node;
				}
				else if (node.LocalName == "p") nodesBeforeComplexElement.Add(node);
			}

			// This is in case we reach the end and the only node found is pBdrGroup.
			if (firstPBdrGrp != null && nodesBeforeComplexElement.Contains(firstPBdrGrp))
				nodesBeforeComplexElement.Remove(firstPBdrGrp);


			// Nodes are removed in a separate pass, because removing them during the ChildNodes
			// loop would change the collection being enumerated.
			foreach (var node in nodesBeforeComplexElement)
				sect.RemoveChild(node);

			// The cleaned XML overwrites the source file.
			tempPath.Save(path);
		}

		#region nested class Block Creator

		/// <summary>
		/// Encapsulates block creation logic
		/// </summary>
		private class BlockCreator
		{
			/// <summary>
			/// Create block, including label. 
			/// Set locateInsertPoint to true if the intended insertion
			/// point is not the real cursor position.
			/// If copyFrom item is specified, populates the block from a reusable block.
			/// If copyFrom is null, initializes table to empty default block.
			/// </summary>
			public WordTable CreateBlock(Range insertPosition, string initialLabelText, bool locateInsertPoint = false, string copyFromPathName = null)
			{
				return CreateBlock(insertPosition, initialLabelText, locateInsertPoint, copyFromPathName, skipContinuationBlocks: true);
			}

			/// <summary>
			/// Create a block (with the standard label) at the given position, but don't treat it as a new block.
			/// A new block is treated by the editor as a full block, including the label. This specific function
			/// creates a block to be treated as a continuation
			/// </summary>
			public WordTable CreateContinuationBlock(Range insertPosition, string initialLabelText)
			{
				return CreateBlock(insertPosition, initialLabelText, false, null, skipContinuationBlocks: false);
			}

			private WordTable CreateBlock(Range insertPosition, string initialLabelText, bool locateInsertPoint, string copyFromPathName, bool skipContinuationBlocks)
			{
				// make sure we are AFTER insertion point
				insertPosition.CollapseToEnd();
				insertPosition = FindBlockInsertPosition(insertPosition, skipContinuationBlocks);

				// With no block line ahead, the block goes at the end of the document, after the
				// last block line or table found by stepping backwards.
				if (insertPosition == null)
				{
					insertPosition = Globals.Application.ActiveDocument.Range();
					insertPosition.CollapseToEnd();

					var backwards = FindAlternativeLineBackwards(insertPosition);
					if (backwards != null)
					{
						if(backwards.GetStyleName() != StyleNames.BlockLine.Name)
							insertPosition = FSTools.AppendBlockLine(backwards);
						else
							insertPosition = backwards;
					}
					else
						insertPosition = FSTools.AppendBlockLine(insertPosition);
				}

				var backward = insertPosition.Duplicate;
				// The paragraph just before the insert point must be a BlockLine. If it is not,
				// one is appended so the new block always has its separator.
				backward.Move(WdUnits.wdParagraph, -1);
				
				if (backward.GetStyleName() != StyleNames.BlockLine.Name)
				{
					insertPosition = FSTools.AppendBlockLine(insertPosition);
				}

				WordTable result;
				if (copyFromPathName == null)
				{
					result = CreateAndInsertBlockTable(insertPosition);
					// The label text goes into the first cell. The content cell keeps its
					// BlockText style.
					result.Columns[1].Cells[1].Range.Text = initialLabelText;
				}
				else
				{
					result = InsertReusableBlock(copyFromPathName, insertPosition);
				}

				// The cursor is left at the insert point after creation.
				insertPosition.Select();

				return result;
			}

			private Range FindBlockInsertPosition(Range insertPosition, bool skipContinueBlocks)
			{
				#region findboundary
				var debug = new List<int>();
				debug.Add(insertPosition.Start);
				Range nextBlockLine = FindNextBlockLine(insertPosition);
				if (nextBlockLine == null) return null;
				debug.Add(nextBlockLine.Start);
				var previousBlockLine = nextBlockLine.Duplicate;
				// When skipping, the search steps over every block whose label is continued, so a
				// new block never splits a block from its continuations.
				if (nextBlockLine != null & skipContinueBlocks)
				{
					while ((nextBlockLine = FindNextBlockLabel(nextBlockLine)) != null)
					{
						debug.Add(nextBlockLine.Start);
						var style = nextBlockLine.GetStyleName();
						if (nextBlockLine.GetStyleName() != StyleNames.BlockLabelContinued.Name)
						{
							break;
						}
						nextBlockLine = FindNextBlockLine(nextBlockLine);
						// If the search returns to the same line, there has been no progress, so
						// the loop stops there.
						if (nextBlockLine == null)
							return null;
						if (nextBlockLine.Start == previousBlockLine.Start)
						{
							break;
						}
						previousBlockLine = nextBlockLine.Duplicate;
					}
				}
				// Returns the line at or after the last position reached. A null result here also
				// leads to insertion at the end of the document.
				return FindNextBlockLine(previousBlockLine);
				#endregion
			}

			private static HashSet<string> _headingStyles = new HashSet<string>()
				{
					StyleNames.MapTitle.Name,
					StyleNames.SectionTitle.Name
				};

			private static HashSet<string> _blockLineStyles = new HashSet<string>()
				{
					StyleNames.BlockLine.Name,
					StyleNames.BlockLineContinued.Name
				};

			private Range FindNextBlockLine(Range position)
			{
				var e = position.Duplicate;
				do
				{
					// The starting paragraph itself is checked first, so a range already on a
					// block line returns at once.
					if (_blockLineStyles.Contains(e.GetStyleName())) return e; // found it - return
					// otherwise advance range start by one paragraph
				}
				while (e.MoveStart(WdUnits.wdParagraph, 1) > 0);
				return null;
			}
			
			private Range FindAlternativeLineBackwards(Range position)
			{
				var e = position.Duplicate;
				do
				{
					if (e.GetStyleName() == StyleNames.BlockLine.Name)
						return e;
					// A table found while walking backwards ends the search one paragraph further
					// on, just past the table.
					if(e.IsInTable())
					{
						e.MoveStart(WdUnits.wdParagraph, 1);
						return e;
					}
				}
				while (e.MoveEnd(WdUnits.wdParagraph, -1) < 0);

				return null;
			}

			private Range FindNextBlockLabel(Range position)
			{
				var r = position.Duplicate;

				// The search starts at the paragraph after the position, so a label at the
				// position itself is skipped.
				r.MoveStart(WdUnits.wdParagraph, 1);
				do
				{
					if (r.Tables.Count > 0 && r.Tables[1].Rows.Count > 0)
					{
						// The result is collapsed to the start of the first cell in the first row,
						// which is where the label sits.
						r = r.Tables[1].Rows[1].Cells[1].Range;
						r.CollapseToStart();
						return r; // we have the label -- return it
					}
					// recall that the block has a receding block line that does not contain a label
					// at this point we haven't found a block label so we need to continue searching
					// rather we need to skip past the receding block line and move to the next paragraph
					// so that we will be at the label for the block following our block.
				} while (r.MoveStart(WdUnits.wdParagraph, 1) > 0);

				// a block line is always followed by a block label table.
				// we have either found it or not found it, we just moved it or not.
				// at this point if we are here we have not found the label
				// we are either in the outline after the start of our label
				// (hence no label found and no label moved) or we have reached end of story
				// where move start has no more to give and doesn't move
				return null;
			}
			
			public Range FindNextBlockLabel(Range position, IEnumerable<StyleName> preventStyleNames)
			{
				// Styles are compared by name, so both sides are converted to strings.
				string[] preventStyles = preventStyleNames.Select(x => x.Name).ToArray();
				var r = position.Duplicate;

				r.MoveStart(WdUnits.wdParagraph, 1);
				do
				{
					// The prevent styles are checked before the table test, so a blocking
					// paragraph stops the search even if it is inside a table.
					if (preventStyles.Contains(r.GetStyleName()))
					{
						// Hit a style that prevents us from finding a label.
						return null;
					}
					if (r.Tables.Count > 0 && r.Tables[1].Rows.Count > 0)
					{
						r = r.Tables[1].Rows[1].Cells[1].Range;
						r.CollapseToStart();
						return r; // we have the label -- return it
					}
				}
				while (r.MoveStart(WdUnits.wdParagraph, 1) > 0);
				return null;
			}

			private WordTable InsertReusableBlock(string pathName, Range selectedRange)
			{
				//Moving the range to the start of the paragraph fixes the problem of the block being inserted INSIDE the blockline
				//I think that we're touching the paragraph after the blockline style paragraph, because of this we're getting it's style.
				

				Range toTake = selectedRange.Duplicate;
				toTake.MoveStart(WdUnits.wdParagraph, 1);

				// Addressing the block line problem vs. nested block's problem
				// that doesn't need to have a block line inserted before.
				WordTable subtable = null;
				// This must be computed before the placeholder text changes the paragraph that
				// follows the insert point.
				bool addBlockLine = toTake.IsOfStyle(StyleNames.BlockLine) || toTake.IsInTable();

				toTake = selectedRange.Duplicate;
				// Two spaces give the import its own paragraph, which is deleted later.
				toTake.Text = "  ";
				toTake.CollapseToStart();
				toTake.MoveEnd();
				var insertedParagraph = toTake.Paragraphs[1];
				var firstParagraphRange = toTake.Duplicate;
				firstParagraphRange.MoveEnd(WdUnits.wdCharacter, 1);

				// The stored file is imported at the placeholder, replacing the range contents.
				toTake.ImportFragment(pathName, false);

				foreach (Paragraph p in firstParagraphRange.Paragraphs)
					if (!p.Range.IsInTable()) p.Reset();

				// A file with no table is rejected, and CreateNewFromPath reports this to the
				// user.
				if (toTake.Tables.Count == 0)
				{
					throw new BadReusableBlockException("What you try to insert is not a block");
				}
				subtable = toTake.Tables[1];

				DocTagger.TagReusableBlock(subtable);

				foreach (WordTable tbl in firstParagraphRange.Tables)
					if (tbl.NestingLevel == 1) SetBlockTableProperties(tbl);

				//Block Lines: inserting the first paragraph triggers a block line bug
				toTake = insertedParagraph.Range;
				// Removes the placeholder paragraph added before the import.
				toTake.Delete();
				
				if (addBlockLine)
				{
					// The line above was added to fix that bug, but unfortunately adds a bad block line.
					// This way we guarantee the block line before.
					toTake.Delete();
				}

				return subtable;
			}

			private WordTable CreateAndInsertBlockTable(Range selectedRange)
			{
				Tables tables = selectedRange.Tables;

				// A single row with two columns: the label cell and the content cell.
				WordTable newTable = tables.Add(selectedRange, 1, 2);
				
				Cell tempCell = selectedRange.Tables[1].Columns[1].Cells[1];
				tempCell.Range.set_Style(WdBuiltinStyle.wdStyleHeading5);

				tempCell = selectedRange.Tables[1].Columns[2].Cells[1];
				tempCell.Range.SetStyle(DocManager.Active.Styles.BlockText);

				SetBlockTableProperties(newTable);	// And basic properties.

				return newTable;
			}
			// Maybe this should be information about the config .xml or declarations
			// not sure this is the place
			public static void SetBlockTableProperties(WordTable table)
			{
				table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;

				float scalingWidth = DocManager.ActiveDocument.PageSetup.PageWidth - DocManager.ActiveDocument.PageSetup.LeftMargin -
									DocManager.ActiveDocument.PageSetup.RightMargin + 7;

				float blockLeftMargin = Block.GetBlockLineIndent();
				// The content width is the page text width plus 7 points, minus the label width.
				float blockRightMargin = GetTableWidth(DocManager.ActiveDocument.PageSetup) - blockLeftMargin;

				// Values below 1 or above 1584 points are treated as invalid, and the first
				// section's page setup is used instead.
				if (blockRightMargin < 1 || blockRightMargin > 1584)
				{
					blockRightMargin = GetTableWidth(table.Range.Sections[1].PageSetup) - blockLeftMargin;
				}

				Cell cellA = table.Range.Cells[1];

				//To verify if we have to ignore the cell colors
				string ignoreTableColors = SystemSettings.Instance.GetSetting("IgnoreTableStyles");

				///Only apply colors when it is explicitly set to "false"
				if (string.Equals("false", ignoreTableColors, StringComparison.InvariantCultureIgnoreCase))
				{
					//If the color is null we default it to Automatic
					table.Range.Cells[1].Shading.BackgroundPatternColor = DocManager.Active.Styles.BlockHeaderColor != null ? (WdColor)DocManager.Active.Styles.BlockHeaderColor.Value.ToHexInt() : WdColor.wdColorAutomatic;
					WdColor backgroundColor = DocManager.Active.Styles.BlockContentColor != null ? (WdColor)DocManager.Active.Styles.BlockContentColor.Value.ToHexInt() : WdColor.wdColorAutomatic;
					table.Range.Cells[2].Shading.BackgroundPatternColor = backgroundColor;
					// A third cell exists only after an oversized cell has been added, and it gets
					// the content colour too.
					if (table.Range.Cells.Count > 2)
						table.Range.Cells[3].Shading.BackgroundPatternColor = backgroundColor;
				}

				FSTools.SetTableBorderProperties(table, true);

				// Fitting to the window first and then turning off autofit makes the explicit
				// widths below stick.
				table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
				table.AllowAutoFit = false;

				table.Range.Cells[1].Width = blockLeftMargin;
				table.Range.Cells[2].Width = blockRightMargin;
				if (table.Range.Cells.Count > 2)
				{
					table.Range.Cells[3].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
					// The third cell spans 100 percent rather than a point width.
					table.Range.Cells[3].PreferredWidth = 100;
				}

				foreach (Cell cell in table.Range.Cells)
				{
					if (cell.ColumnIndex == 1 && cell.RowIndex == 1)
					{
						// Block Label, skip.
					}
					else
					{
						// Every cell except the label cell has its nested tables recoloured.
						foreach (WordTable tableBlockText in cell.Tables)
						{
							Table.SetTableColors(tableBlockText);
						}
					}
				}
			}

			private static float GetTableWidth(PageSetup pageSetup)
			{
				// Fine tune for table width:
				return pageSetup.PageWidth - pageSetup.LeftMargin -
									pageSetup.RightMargin + 7;
			}

			/// <summary>
			/// Create block, including label. 
			/// Set locateInsertPoint to true if the intended insertion
			/// point is not the real cursor position.
			/// 
			/// The only intended use of this fn is from the Insert Oversized
			/// 		and I am pretty sure that this always  over writes (cf. strictly
			/// 		appends) so that CollapsedTo(wdCollapseEnd) happens all the time.
			/// </summary>
			public Range CreateOversizedBlock(Range insertPosition)
			{
				insertPosition.CollapseToEnd();

				insertPosition = FindBlockInsertPosition(insertPosition, true);
				if (insertPosition == null)
				{
					insertPosition = Globals.Application.ActiveDocument.Range();
					insertPosition.CollapseToEnd();

					var backwards = FindAlternativeLineBackwards(insertPosition);
					if (backwards != null)
					{
						if (backwards.GetStyleName() != StyleNames.BlockLine.Name)
							insertPosition = FSTools.AppendBlockLine(backwards);
						else
							insertPosition = backwards;
					}
					else
						insertPosition = FSTools.AppendBlockLine(insertPosition);
				}

				// fixing cases where insert is positioned before block
				insertPosition = insertPosition.FindNearest(true, true, false, null, StyleNames.AllBlockLabels);
				Range newRange = Table.CreateOversizedCell(insertPosition, insertPosition.Tables[1]);
				// Borders are reapplied because the added cell changes the table layout.
				FSTools.SetTableBorderProperties(newRange.Tables[1], true);

				return newRange;
			}

			private void AppendBlockTable(OpenXmlCompositeElement parent)
			{
			}
		}

		#endregion nested class BlockCreator

	}
}
