/*
 * Keeps one DocState per Word document, keyed by the interop Document, and tracks which one is
 * Active. Word's open, new-document and window-activate events, wired in Initialize, create states
 * and switch Active. A state's DocClosed event removes it, releases the license session once no
 * attached document is left, and activates another open document. The Range extensions paste,
 * insert or delete and then refresh the active document's outline. The store's settings callbacks
 * read and save through Active, so they need an active state.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.TargetManager;

namespace TorlaRio.FSPro.Word.Domain
{
    using Microsoft.Office.Interop.Word;
    using System.Web;

    public static class DocManager
    {
        #region Public
        /// <summary>
        /// Receives the activated window's selection; only one handler is held, and each call to
        /// RegisterSelectedContextHandler replaces it.
        /// </summary>
        public delegate void SetSelectedContextHandler(Selection sel);

        public static bool DisableLegacyCheck { get; set; }
        /// <summary>
        /// While set, both the open and the activate handlers return early without creating or
        /// switching any state.
        /// </summary>
        public static bool ActivatingTempDoc { get; set; }
        /// <summary>
        /// Read by the next open handler that gets past its early returns, which resets it to false
        /// in its finally block even if opening fails.
        /// </summary>
        public static bool CreateByTemplateRequested { get; set; }

        public static bool IsInactive
        {
            // True when no window has been activated yet, when no state is active, or when the
            // active document is not attached.
            get { return !(IsApplicationActive && Active != null) || !Active.IsAttached; }
        }

        public static DocState Active { get; private set; }

        public static Document ActiveDocument
        {
            // Throws a NullReferenceException when Active is null, so callers check Active first,
            // as the activate handler does.
            get { return Active.Doc; }
        }

        public static bool HasAttachedDocuments()
        {
            return Documents.Any(x => x.Value.IsAttached);
        }

        public static void InactivateAll()
        {
            foreach (var docState in Documents.Values)
                docState.Inactivate();
        }

        public static void UpdatePaneTitles()
        {
            foreach (var doc in Documents)
            {
                // Panes that are not yet initialized are skipped rather than having their titles
                // updated.
                if (doc.Value.Pane.IsInitialized)
                {
                    doc.Value.Pane.UpdateTitle();
                }
            }
        }

        /// <summary>
        /// Pastes the clipboard at rng. Inside a table it pastes as a nested table and falls back
        /// to a plain paste if any step fails. Outside a table, a "Block Line" paragraph first gets
        /// a new paragraph after it, so the paste lands after it.
        /// </summary>
        public static void PasteAndUpdate(this Range rng, Headings h)
        {
            if ((bool)rng.Information[WdInformation.wdWithInTable])
            {
                try
                {
                    // A range of fewer than two characters within one paragraph is collapsed to
                    // its start before pasting.
                    if (rng.Characters.Count < 2 && rng.Paragraphs.Count == 1)
                        rng.Collapse(WdCollapseDirection.wdCollapseStart);

                    rng.Paragraphs[1].Range.InsertAfter(" ");
                    rng.PasteAsNestedTable();
                }
                catch
                {
                    // This catch covers both the space insertion and the nested paste, so the
                    // space may already be in place when the plain paste runs.
                    rng.Paste();
                }
            }
            else
            {
                var style = (Style)rng.Paragraphs[1].Range.get_Style();
                if (style.NameLocal == "Block Line")
                {
                    rng.InsertParagraphAfter();
                    rng.CollapseToEnd();
                }
                
                rng.Paste();
            }

            // The range covers the whole document, so this check looks at the document's last
            // paragraph, not at the end of the pasted content.
            var EndOfPasteRng = rng.Document.Range();

            EndOfPasteRng.CollapseToEnd();
            // A last paragraph with fewer than two characters (only its mark) is deleted unless it
            // is a Block Line.
            if (EndOfPasteRng.Paragraphs[1].Range.Characters.Count < 2
                && !EndOfPasteRng.Paragraphs[1].Range.IsOfStyle(TorlaRio.FSPro.Domain.StyleNames.BlockLine))
                EndOfPasteRng.Paragraphs[1].Range.Delete();

            // The outline refresh dereferences Active, so an active document is required.
            Active.UpdateOutline(h, forceUpdate: false);
        }


        /// <summary>
        /// Same steps as the clipboard overload, but it inserts the given Open XML. The fallback
        /// retries the same InsertXML call, so a second failure propagates to the caller.
        /// </summary>
        public static void PasteAndUpdate(this Range rng, Headings h, string oxml)
        {
            if ((bool)rng.Information[WdInformation.wdWithInTable])
            {
                try
                {
                    if (rng.Characters.Count < 2 && rng.Paragraphs.Count == 1)
                        rng.Collapse(WdCollapseDirection.wdCollapseStart);

                    rng.Paragraphs[1].Range.InsertAfter(" ");
                    rng.InsertXML(oxml);
                }
                catch
                {
                    rng.InsertXML(oxml);
                }
            }
            else
            {
                var style = (Style)rng.Paragraphs[1].Range.get_Style();
                if (style.NameLocal == "Block Line")
                {
                    rng.InsertParagraphAfter();
                    rng.CollapseToEnd();
                }
                
                rng.InsertXML(oxml);
            }

            var EndOfPasteRng = rng.Document.Range();

            EndOfPasteRng.CollapseToEnd();
            if (EndOfPasteRng.Paragraphs[1].Range.Characters.Count < 2
                && !EndOfPasteRng.Paragraphs[1].Range.IsOfStyle(TorlaRio.FSPro.Domain.StyleNames.BlockLine))
                EndOfPasteRng.Paragraphs[1].Range.Delete();

            Active.UpdateOutline(h, forceUpdate: false);
        }
        

        /// <summary>
        /// Deletes the range, then refreshes the active outline without forcing it.
        /// </summary>
        public static void DeleteAndUpdate(this Range rng, Headings h)
        {
            // workaround to try to fix crashes where delete is causing the textbox to take over the SP (6.5.13)
            rng.Delete();

            Active.UpdateOutline(h, forceUpdate: false);
        }

        #endregion
        #region Private

        /// <summary>
        /// Set true on the first window activation; no code here sets it back to false.
        /// </summary>
        private static bool IsApplicationActive;
        /// <summary>
        /// Documents.Add throws on a duplicate key, which the ContainsKey check in the open handler
        /// prevents.
        /// </summary>
        private static Dictionary<Document, DocState> Documents = new Dictionary<Document, DocState>();
        private static SetSelectedContextHandler _setSelectedContextHandler;
        /// <summary>
        /// A document this class closes from inside the open handler; later open events for it are
        /// ignored. It is never cleared.
        /// </summary>
        private static Document closingDoc;
        
        private static void Application_DocumentOpen(Document doc)
        {
            LogHelper.Info("Document Open Handler started");
            if (ActivatingTempDoc || Equals(doc, closingDoc))
                return;
            LogHelper.Info("Requesting active protected view window");
            LogHelper.Info("Checking document existance");//another protected view doc open window request

            // A document that already has a state is ignored, so reactivating or reopening it does
            // not replace its state.
            if (Documents.ContainsKey(doc))
            {
                return;
            }
            try
            {
                try
                {
                    ThisAddIn.EvidenceForIsolatedStorage();
                    // Any exception from the license check falls to the general catch below, so no
                    // state is added.
                    LicenseHelper.CheckLicense();

                    var targetManager = new TorlaRio.FSPro.Domain.TargetManager(doc.Variables, Globals.FeaturesManager.TargetManagerEnabled);
                    // The handler is attached only while Load runs, so the corrupt-targets message
                    // can appear only during this open.
                    targetManager.LoadFailed += TargetManager_LoadFailed;
                    var filter = new TargetFilter(doc.Variables, Globals.FeaturesManager.TargetManagerEnabled) { TargetManager = targetManager, };
                    targetManager.Load();
                    targetManager.LoadFailed -= TargetManager_LoadFailed;
                    var docState = new DocState(doc, targetManager, filter);
                    LogHelper.Info("Adding Doc State");
                    // The state is added and made Active before Initialize, so the settings
                    // callbacks resolve to this document while it initializes.
                    Documents.Add(docState.Doc, docState);
                    Active = docState;
                    LogHelper.Info("Initializing");
                    docState.Initialize();
                    docState.DocClosed += DocState_DocClosed;

                    // closingDoc is set before Close so that any open event raised for the same
                    // document returns at once.
                    if (docState.ShouldClose)
                    {
                        closingDoc = doc;
                        ((_Document)doc).Close();
                    }
                    else
                    {
                        if (docState.IsAttached)
                        {
                            Globals.Ribbon.SetupRibbonMode();
                        }

                        Globals.Ribbon.SetHasDocuments(true);
                    
                        if (CreateByTemplateRequested)
                        {
                            new CustomPropertyController().UpdateCustomFields(doc, false);
                        }
                    }
                }
                catch (UriFormatException)
                {
                    // A UriFormatException from any setup step is treated as bad hyperlinks. The
                    // path is saved and the document is closed whatever the user answers. Only a
                    // false result stops here; true or null goes on to rewrite the file with
                    // URL-encoded links and reopen it, which raises the open handler again.
                    string fileLocation = doc.FullName;
                    bool? result = new FixHyperlinksDialog().ShowDialog();

                    closingDoc = doc;
                    Documents.Remove(doc);
                    ((_Document)doc).Close();

                    if (result == false) return;

                    Dictionary<string, string> storedBookmarks = new Dictionary<string, string>();
                    OpenXmlHelper.FixHyperlinks(fileLocation, System.Web.HttpUtility.UrlEncode, ref storedBookmarks);

                    // to avoid add-in exceptions when next document is open.
                    Globals.Application.Documents.Open(fileLocation);

                }
                catch (Exception ex)
                {
                    Globals.HandleError("Document Open", ex);
                }
            }
            finally
            {
                CreateByTemplateRequested = false;
            }
        }

        private static void TargetManager_LoadFailed(object sender, EventArgs e)
        {
            DlgMessages.CorruptLocalTargetsFile.Show();
        }

        /// <summary>
        /// win is null when SetHasDocuments calls this, and then the selection handler is skipped.
        /// </summary>
        private static void Application_WindowActivate(Document doc, Window win)
        {
            LogHelper.Info("Activating");
            // The highlighter is reset on every activation, including activations that return
            // early below.
            VisibleOutlineElementHighlighter.ReleaseHandle(); // if we switch from another thesaurus document this handle is initialized, the new doc is the same stream of code so it can use it.
            VisibleOutlineElementHighlighter.NeedToInitialize = true;
            IsApplicationActive = true;

            if (ActivatingTempDoc) return;

            // An unknown document is opened first. Because && binds before ||, the handler returns
            // either when doc is already active or when the active state is closing. For example,
            // activating B while A is closing leaves A as Active.
            if (!Documents.ContainsKey(doc))
            {
                Application_DocumentOpen(doc);
            }
            else if (Active != null && ActiveDocument != null && Equals(doc, ActiveDocument)
                || Active != null && Active.Closing)
                return;

            // The open step can decline (temp doc, closingDoc, or a caught error), so the document
            // is checked again before it is looked up.
            if (!Documents.ContainsKey(doc)) return;

            Active = Documents[doc];
            Active.UpdateUI();
            if (_setSelectedContextHandler != null && win != null && win.Selection != null) _setSelectedContextHandler(win.Selection);

        }

        /// <summary>
        /// Follows Word's documents and windows: an opened or new document gets its state, an
        /// activated window makes its document the active one, and the selection of the active
        /// window sets the ribbon's context. The store reads and saves the active document's
        /// settings through this class. Documents that were open before are taken as opened now.
        /// </summary>
        public static void Initialize(Application application)
        {
            application.DocumentOpen += Application_DocumentOpen;
            // New documents share the open handler, so they get a state the same way as opened
            // files.
            application.NewDocument += Application_DocumentOpen;
            application.WindowActivate += Application_WindowActivate;
            application.WindowDeactivate += Application_WindowDeactivate;
            // The store callbacks are registered before existing documents are processed, so those
            // documents' initialization can already use them.
            RegisterDocSettingsCallbacks();
            RegisterSelectedContextHandler(WordHandler.SetSelectedContext);
            WordHandler.Initialize(application);
            foreach (Document doc in application.Documents)
                Application_DocumentOpen(doc);
        }

        public static void RegisterSelectedContextHandler(SetSelectedContextHandler setSelectedContextHandler)
        {
            _setSelectedContextHandler = setSelectedContextHandler;
        }

        private static void Application_WindowDeactivate(Document doc, Window win)
        {
        }

        /// <summary>
        /// The closed state is removed and Active is cleared if it was that state. The session is
        /// released when no remaining state is attached, including when none remain.
        /// SetHasDocuments runs even after an error, with closedDocument still null if the error
        /// came before it was set.
        /// </summary>
        private static void DocState_DocClosed(object sender, EventArgs e)
        {
            Document closedDocument = null;
            try
            {
                var docState = (DocState)sender;
                docState.Close();
                closedDocument = docState.Doc;

                Documents.Remove(docState.Doc);
                if (Equals(docState, Active)) Active = null;

                //release the license session when no document is attached anymore
                bool isAnyDocumentAttached = false;
                foreach (DocState ds in Documents.Values)
                {
                    if (ds.IsAttached)
                    {
                        isAnyDocumentAttached = true;
                        break;
                    }
                }
                if (!isAnyDocumentAttached)
                    LicenseHelper.ReleaseSession();
            }
            catch (Exception exc)
            {
                Globals.HandleError("Document BeforeClose", exc);
            }
            SetHasDocuments(closedDocument);
        }

        /// <summary>
        /// Picks the first Word document other than the one being closed, which Word's collection
        /// may still list. That document is then activated, so Active moves to it, or it is opened
        /// first if it has no state.
        /// </summary>
        private static void SetHasDocuments(Document closedDocument = null)
        {
            Document opendDoc = null;
            foreach (Document doc in Globals.Application.Documents)
                if (!Equals(doc, closedDocument))
                {
                    opendDoc = doc;
                    break;
                }
            Globals.Ribbon.SetHasDocuments(opendDoc != null);
            if (opendDoc != null)
            {
                Application_WindowActivate(opendDoc, null);
            }
        }

        private static void RegisterDocSettingsCallbacks()
        {
            StoreInfo.SetDocSettingsCallbacks(GetDocSettings, SaveDocSettings);
        }

        /// <summary>
        /// Dereferences Active, so saving settings needs an active document.
        /// </summary>
        private static void SaveDocSettings(FSProDocumentSettings s)
        {
            Active.SaveSettings(s);
        }

        private static FSProDocumentSettings GetDocSettings()
        {
            return Active.Settings;
        }

        /// <summary>
        /// Returns false for a document without a state instead of throwing.
        /// </summary>
        public static bool RemoveImagesForScan(Document document)
        {
            return Documents.ContainsKey(document) && RemoveImagesForScan(Documents[document]);
        }

        public static bool RemoveImagesForScan()
        {
            return RemoveImagesForScan(Active);
        }

        /// <summary>
        /// Once true, the flag is cached on the state; a false result is recomputed on each call.
        /// For example, 21 inline shapes gives true, 20 inline shapes with no floating shapes gives
        /// false, and a single floating shape gives true.
        /// </summary>
        private static bool RemoveImagesForScan(DocState docState)
        {
            if (docState.RemoveImagesForScan) return true;

            var inline
                = new List<InlineShape>();
            foreach (InlineShape s in docState.Doc.InlineShapes)
                inline.Add(s);

            var shape = new List<Shape>();
            foreach (Shape s in docState.Doc.Shapes)
                shape.Add(s);

            docState.RemoveImagesForScan = inline.Count > 20 || shape.Count > 0;

            return docState.RemoveImagesForScan;
        }

        #endregion
    }
}
