/*
 * Finds Word's document window handles and highlights the outline element for the part of the
 * document now on screen. Initialize walks down the window tree from the process main window to
 * attach a scroll bar listener and a document listener, then highlights once and clears
 * NeedToInitialize. If any window is not found it returns early and the flag keeps its value.
 * Highlight takes the first story range with valid visible text and lets WordExtensions highlight
 * from its paragraphs; ReleaseHandle detaches both listeners.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Word.Events;
using Microsoft.Office.Interop.Word;
using FSPro.Word;

namespace TorlaRio.FSPro.Word.Helpers
{
	public class VisibleOutlineElementHighlighter
	{
        private static ScrollBarEvent _scrollBarEvent;
        private static DocumentEvent _documentEvent;
		
        public static bool NeedToInitialize { get; set; }

        public static void Initialize()
        {
            var document = Globals.GetActiveDocument();
            if (document != null)
            {
                // Both listeners are replaced on every call, before the window lookups run.
                _scrollBarEvent = new ScrollBarEvent();
                _documentEvent = new DocumentEvent();

                IntPtr WordHWND = Process.GetCurrentProcess().MainWindowHandle;
                if (WordHWND == IntPtr.Zero)
                    return;
                else
                {
                    WordHWND = NativeMethods.FindWindowExW(WordHWND, new IntPtr(0), "_WwF", "");
                    if (WordHWND == IntPtr.Zero)
                        return;
                    else
                    {
                        // The _WwB child is matched by the active window's caption, so the lookup
                        // picks the pane showing the active document.
                        WordHWND = NativeMethods.FindWindowExW(WordHWND, new IntPtr(0), "_WwB", document.ActiveWindow.Caption);
                        if (WordHWND == IntPtr.Zero)
                            return;
                        else
                        {
                            _scrollBarEvent.AssignHandle(WordHWND);
                            WordHWND = NativeMethods.FindWindowExW(WordHWND, new IntPtr(0), "_WwG", null);
                            if (WordHWND == IntPtr.Zero)
                                return;
                            else
                            {
                                _documentEvent.AssignHandle(WordHWND);
                                Highlight();
                                NeedToInitialize = false;
                            }
                        }
                    }
                }
            }
        }

        public static void ReleaseHandle()
        {
            // The null-conditional calls let this run before Initialize has created the listeners.
            _documentEvent?.ReleaseHandle();
            _scrollBarEvent?.ReleaseHandle();
        }

        public static void Highlight()
        {
            var settings = Globals.Settings;
			if (settings.HideOutlinPane)
				return;
			var document = Globals.GetActiveDocument();
            // Declared outside the try so the catch can log the range being handled.
            Range visibleRange = null;
            try
            {
                foreach (var storyRange in document.StoryRanges)
			    {
				    var range = storyRange as Range;
				    // Skips story ranges that are not Range objects, have no letter or digit, or
				    // are headers or footers.
				    if (range == null || !(ContainsLetterOrDigit(range.Text)) || WordExtensions.IsHeaderOrFooter(range, range.Text))
					    continue;
				    visibleRange = WordExtensions.GetVisibleRange(range);
				    if (visibleRange == null)
					    continue;
				    if (!IsValidVisibleRange(visibleRange))
				        continue;
				    // Stops at the first story whose highlight call returns true.
				    if (WordExtensions.HighlightVisibleOutlineElement(visibleRange.Paragraphs, visibleRange))
                    {
					    break;
                    }
			    }
            }
            catch(Exception ex)
            {
                LogHelper.Error("Failed to highlight of visible outline element.", ex, true);
                if (visibleRange != null)
                    LogHelper.Error($"Visible range. Text: '{visibleRange.Text}'. Start position: '{visibleRange.Start}'. End position: '{visibleRange.End}'", ex, true);
            }
        }

        private static bool IsValidVisibleRange(Range range)
        {
            if (range.Text == null)
                return false;
            else
            {
                // Word's Paragraphs collection returns whole paragraphs, so when the visible range
                // starts mid-paragraph the first paragraph's text is not inside it; the range is
                // then accepted only if a second paragraph lies wholly inside.
                string visibleRangeFirstParagraphText = range.Paragraphs[1].Range.Text;
                if (!range.Text.Contains(visibleRangeFirstParagraphText))
                {
                    if (range.Paragraphs.Count > 1)
                    {
                        visibleRangeFirstParagraphText = range.Paragraphs[2].Range.Text;
                        if (!range.Text.Contains(visibleRangeFirstParagraphText))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

		private static bool ContainsLetterOrDigit(string text)
		{
			char[] chars = text.ToCharArray();
			// Empty text yields false, so empty stories are skipped.
			return chars.Any(char.IsLetterOrDigit);
		}		
	}
}
