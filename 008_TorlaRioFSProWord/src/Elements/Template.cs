/*
 * Inserts wizard template documents after the current block line and builds translation keys for
 * their paragraphs. Translation data is kept per language in static fields. CheckLoaded rereads
 * the store file only when the language differs from the last one loaded. Load returns that data
 * and then clears the remembered language, so the next call reads the file again. ProcessDoc walks
 * each paragraph of a template and builds a key from the template name, heading counters and style
 * names. It hands every key, with the trimmed text and line ending, to a callback; Process turns
 * that into a key/text callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.FSPro.Store;
using System.IO;
using TorlaRio.FSPro.Word.TableManager;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;
using ICore = TorlaRio.Core;

namespace TorlaRio.FSPro.Word.Elements
{       
    public static class Template
    {
        static string lastLoadedLang;
        static string DataFile;
        static TranslationStore Data;
        static Dictionary<string, string> TransDict;

        public static readonly bool UsingTranslations = false;
        static readonly string TSPPlaceholder = "[TSPTable]";

        public static void Insert(WizardDoc doc)
        {
            var path = WizardManager.GetDocPathOf(doc);
            path.CheckFileExists("Wizard document");

            var range = GetRangeToInsertTemplate();
            // The target is the fresh Normal-style paragraph made by GetRangeToInsertTemplate.
            range.InsertFile(path);
        }

        static void ReplaceTSPPlaceholder()
        {
            if (!Globals.Application.Selection.Document.Content.Text.Contains(TSPPlaceholder))
                return;

            var para = Globals.Application.Selection.Document.Content.GetParagraphOfText(TSPPlaceholder);
            if (para == null)
                return;

            // The offset is read before the replacement, because the marker is gone afterwards.
            // With the marker at offset 6, the table is created 6 characters into the paragraph.
            var offsetInPara = para.Range.Text.IndexOf(TSPPlaceholder);
            para.Range.Text = para.Range.Text.Replace(TSPPlaceholder, string.Empty);
            var rng = para.Range.CollapseToStart();
            if (offsetInPara != 0)
                rng.Start += offsetInPara;

            TableManager.TableManager.TableCreate(new TopicSeePage(), rng);
        }

        /// <summary>
        /// Loads the translation data for the specified lng;
        /// </summary>
        /// <param name="lng">Language to use; Current if not specified</param>
        /// <param name="store">Loaded translation store object</param>
        /// <param name="trans">A dictionary key => translated text</param>
        /// <returns>Path of the translation data file</returns>
        public static string Load(ICore.I18n.Language lng, out TranslationStore store, out Dictionary<string, string> trans)
        {
            CheckLoaded(lng);
            store = Data;
            trans = TransDict;
            // Forces the next CheckLoaded call to reload the file, even for the same language.
            lastLoadedLang = null;
            return DataFile;
        }

        public static void Process(WizardDoc item, Document doc, Action<string, string> useKeyVal)
        {
            ProcessDoc(item, doc, x => useKeyVal(x.Key, x.Text));
        }

        static void ResetGuids(Document doc)
        {
            doc.Bookmarks.ShowHidden = true;

            // Names are collected with ShowHidden on, so hidden bookmarks count too. BookmarkNamed
            // switches ShowHidden off on each call and on again for its own lookup.
            var bookmarkNames = doc.Bookmarks.Cast<Bookmark>().Select(BookmarkName).ToArray();
            foreach (var name in bookmarkNames)
            {
                var bk = BookmarkNamed(doc, name);
                if (bk != null)
                {
                    DocTagger.ResetGuid(bk);
                }
            }

            doc.Bookmarks.ShowHidden = false;
        }

        static string BookmarkName(Bookmark bk)
        {
            return bk.Name;
        }

        static Bookmark BookmarkNamed(Document doc, string name)
        {
            doc.Bookmarks.ShowHidden = true;
            var bk = doc.Bookmarks.Cast<Bookmark>().FirstOrDefault(x => x.Name == name);
            doc.Bookmarks.ShowHidden = false;
            return bk;
        }

        static void ProcessDoc(WizardDoc item, Document doc, Action<ParaContext> actOnPara)
        {
            var baseKey = "Templates." + item.Name + ".";
            var mapKey = string.Empty;
            // majors counts heading aliases and blocks across the whole template; minors counts
            // other styles and is cleared at each block label.
            var majors = new Dictionary<string, int>();
            var minors = new Dictionary<string, int>();
            var p = doc.Content.GetFirstParagraph();
            while(p != null)
            {
                // the check for TSP is a hack right now, so the tables in the TopicSerePage templates are not translated
                if (p.Range.Text.Length <= 2 || p.Range.Text == "[TSPTable]")
                {
                    p = p.Next();
                    continue;
                }

                var res = (string)null;
                var txt = StringHelper.TrimAndRemoveEndingChars(p.Range.Text, DocReader.EndingChars);
                // end is the raw text past txt's length, kept so a translation can be written back
                // with the same trailing characters.
                var end = p.Range.Text.Substring(txt.Length);

                if (p.Range.IsOfStyle(StyleNames.BlockLabel))
                {
                    // The current map number (set to 1 if no map title came first) joins the next
                    // block number. The second block under the first map gives Map1.Block2.
                    mapKey = string.Format("Map{0}.Block{1}", majors.ContainsKey("Map Title") ? majors["Map Title"] : majors["Map Title"] = 1, GetIndexOf(majors, "Block"));
                    minors.Clear();
                    res = baseKey + mapKey;
                }
                else if (p.Range.IsOneOfStyles(StyleNames.AllHeadingsAboveBlock))
                {
                    var name = StyleNames.GetAliasof(p.Range.StyleIfHeading());
                    var idx = GetIndexOf(majors, name);
                    res = baseKey + name + idx;
                    if(p.Range.IsOfStyle(StyleNames.MapTitle))
                    {
                        // Each map title restarts block numbering, so the next block label becomes
                        // Block1.
                        majors["Block"] = 0;
                    }
                }
                else
                {
                    var name = p.Range.GetStyleName();
                    if (char.IsNumber(name[name.Length - 1]))
                    {
                        // The hyphen keeps the counter apart from a trailing digit: style Level2
                        // gives Level2-1 rather than Level21.
                        name += "-";
                    }
                    var idx = GetIndexOf(minors, name);
                    // Before any block label mapKey is empty, so a key reads
                    // Templates.Name..Style1.
                    res = baseKey + mapKey + "." + name + idx;
                }

                actOnPara(new ParaContext(p, res, txt, end));
                p = p.Next();
            }
        }

        /// <summary>
        /// Bundles one paragraph with its key, trimmed text and trailing characters for the
        /// callback.
        /// </summary>
        class ParaContext
        {
            public ParaContext(Paragraph p, string k, string t, string e)
            {
                Para = p;
                Key = k;
                Text = t;
                Ending = e;
            }

            public Paragraph Para { get; private set; }
            public string Key { get; private set; }
            public string Text { get; private set; }
            public string Ending { get; private set; }
        }
        
        static void TranslatePara(ParaContext c)
        {
            string text;
            // With no translation for the key, the paragraph's own text is written back with its
            // ending.
            if (!TransDict.TryGetValue(c.Key, out text))
                text = c.Text;

            c.Para.Range.Text = text + c.Ending;
        }

        static void CheckLoaded(ICore.I18n.Language lng = null)
        {
            // A null language means the current UI language.
            var currLang = (lng != null ? lng.Code : TranslationHelper.CurrentLanguage);
            if (lastLoadedLang == currLang)
                return;

            lastLoadedLang = currLang;

            DataFile = Path.Combine(WizardManager.WizardDocsPath, StoreRegistry.GetName<TranslationStore>(currLang));
            // A null read result falls back to an empty store, so TransDict can still be built.
            Data = StoreHelper.ReadFrom<TranslationStore>(DataFile, null) ?? new TranslationStore();

            // Duplicate keys in the store make ToDictionary throw.
            TransDict = Data.Translations.ToDictionary(x => x.Key, x => x.Text);
        }

        /// <summary>
        /// Counters start at 1 for a style not yet seen: the first call gives 1, the next 2, and so
        /// on.
        /// </summary>
        static int GetIndexOf(Dictionary<string, int> dict, string style)
        {
            int res;
            dict.TryGetValue(style, out res);
            res++;
            dict[style] = res;
            return res;
        }

        static Range GetRangeToInsertTemplate()
        {
            FSTools.MoveToNextBlockLine();
            FSTools.GetCurrentSelection().InsertParagraphAfter();
            FSTools.GetCurrentSelection().Move(WdUnits.wdParagraph, 1);

            var rng = FSTools.GetCurrentSelection().Range;
            object style = WdBuiltinStyle.wdStyleNormal;
            // Normal style keeps the inserted file from taking on the style of the surrounding
            // block line.
            rng.set_Style(ref style);
            return rng;
        }
    }
}
