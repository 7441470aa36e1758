using TorlaRio.Core.I18n;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.TargetManager.Domain;
using TorlaRio.FSPro.UI;
using TorlaRio.FSPro.UI.Commands;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Word.Helpers;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static TorlaRio.FSPro.Store.FSProDocument;
using static TorlaRio.FSPro.UI.OutlinePane;
using TorlaRio.Core.Helpers.Word;

namespace TorlaRio.FSPro.Word.Domain
{
    ///<summary>
    ///  Links the document to the outline
    ///</summary>
    public class DocState
    {
        public const string VersionKey = "FSProVersion";
        public const string SettingsKey = "FSProSettings";
        public const string ConversionStatusKey = "FSProConversion";

        const int MaxPagesAutoScan = 25;

        private Microsoft.Office.Core.DocumentProperties DocProperties;
        private bool _isAttached;
        private bool _closing;
        private List<Headings> _titleHeadersInUse;
        private HashSet<string> _numberedStyleNames;
        private bool _setOutline;

        public ITargetManager TargetManager { get; set; }


        public bool RemoveImagesForScan { get; set; }

        public bool NeedToClose { get; set; }
        public bool Closing { get { return _closing; } }
        public List<Headings> TitleHeadersInUse
        {
            get
            {
                if (_titleHeadersInUse == null)
                {
                    // Starts from the stored document settings the first time it is read and
                    // rebuilds the numbered-style set from that list.
                    _titleHeadersInUse = Settings.ApplyTitleNumberingTo;
                    SetNumberedStyleNames();
                }
                return _titleHeadersInUse;
            }
            set
            {
                _titleHeadersInUse = value;
                SetNumberedStyleNames();
            }
        }
        public ITargetFilter TargetFilter { get; private set; }

        public event EventHandler DocClosed;

        public Microsoft.Office.Interop.Word.Range LastSelection { get; set; }
        public Microsoft.Office.Interop.Word.Document Doc { get; private set; }
        public FSProStyles Styles { get; set; }
        public FSProDocumentSettings Settings { get; private set; }
        public String Version { get; private set; }
        public FSProDocument Outline { get; private set; }
        public OutlinePane Pane { get; private set; }
        public bool ShouldClose { get; private set; } = false;
        public bool IsAttached { get => _isAttached; private set => _isAttached = value; }

        public void Detach()
        {
            // Clears the in-memory state and also deletes the version and settings properties, so
            // the document no longer counts as attached when it is opened again.
            Outline = null;
            Styles = null;
            Settings = null;
            RemoveVariableFromDoc();
            CheckShortcutsClosable();
            IsAttached = false;
            UpdateUI();
        }

        /// <summary>
        /// Unlike Detach, this keeps the document properties, so a later open reattaches the
        /// document.
        /// </summary>
        public void Inactivate()
        {
            Outline = null;
            Styles = null;
            Settings = null;
            CheckShortcutsClosable();
		        IsAttached = false;
			      if(Pane.IsInitialized) Pane.Visible = false;
        }


        public bool IsLegacyVersion { get; private set; }
        public void Initialize()
        {
            // Captures the dirty flag before attaching or detecting a legacy document, so the
            // finally block can restore it and opening an attached document does not by itself
            // leave it marked as modified.
            bool wasUnchangedBeforeInitialize = Doc.Saved;

            try
            {
                //If variable is set, then document is already attached.
                LogHelper.Info("Checking variable");
                if (IsVariableInDoc())
                {
                    // An embedded document is reported and the caller is asked to close it instead
                    // of attaching.
                    if (Globals.CheckEmbeddedAndReport())
                    {
                        ShouldClose = true;
                        return;
                    }
                    AttachToDoc(true);
                }
                else if (DocConverter.Is42Doc(Doc))
                {
                    if (Globals.CheckEmbeddedAndReport())
                    {
                        ShouldClose = true;
                        return;
                    }
                    //UI And Validation
                    IsLegacyVersion = true;
                    // A read-only legacy document stops here with a message and is not converted.
                    if (IsReadonly(DlgMessages.MustNotBeReadonlyConvert)) return;
                }
            }
            finally
            {
                //In case there were any unchanged changes when converting.
                if (Doc != null && Doc.Saved != wasUnchangedBeforeInitialize)
                    Doc.Saved = wasUnchangedBeforeInitialize;
            }

            // Runs after the finally block, so the conversion's edits are not reset to saved.
            // Conversion happens only when the legacy check passed and the user answers Yes.
            if (IsLegacyVersion && ShouldUpdateLegacy()) //UI Interaction
            {
                try
                {
                    Globals.Application.ScreenUpdating = true;
                    // Attaches as a new document first, which adds the version and settings
                    // properties and the styles, so that conversion works on an attached document.
                    AttachToDoc(false); // we need to fix the document before we can convert it!

                    ConvertDocument();
                }
                finally
                {
                    Globals.Application.ScreenUpdating = true;
                    Globals.Application.ScreenRefresh();
                }
                // AttachToDoc already finalizes, so after conversion FinalizeAttachment runs a
                // second time, rebuilding the outline from the converted text.
                FinalizeAttachment();
            }
        }

        public bool IsReadonly(DialogMsg what)
        {
            if (!Doc.ReadOnly) return false;
            what.Show(Translation.Literal("FS Pro"));
            return true;
        }
        public bool ShouldUpdateLegacy()
        {
            return DlgMessages.UpdateLegacy.Show(Translation.Literal("FS Pro")) == DialogMsg.DialogResult.Yes;
        }

        public void ConvertDocument()
        {
            string convertedDocumentFullName = IOHelper.PrependFileName(Doc.FullName, "Converted - ");

            LogHelper.Timing("Started Converting " + Doc.FullName);


            bool converted = DocConverter.UpdateToCurrentVersion(Doc);

            string fullName = Doc.FullName;
            string name = Doc.Name;

            LogHelper.Timing("Finished Conversion");
            SetConversionProperty(converted);
            IsLegacyVersion = false;

            if (converted)
            {
                DlgMessages.Converted.Show(Translation.Literal("FS Pro"), Translation.Literal(Path.GetFileName(convertedDocumentFullName)));
            }
            else
            {
                LogHelper.Timing("Finished Conversion with Errors");
                if (DlgMessages.ConversionFailedButWillBeAttached.Show() == DialogMsg.DialogResult.Yes) DocConverter.OpenErrorLog(name);
            }
        }

        public void UpdateUI()
        {
            Globals.Ribbon.SetupRibbonMode();
            if (IsAttached)
            {
                // When the pane was never created and the user has hidden it, nothing is built
                // just to show the outline.
                if (!Pane.IsInitialized && Globals.Settings.HideOutlinPane) return;
                Pane.CheckCreated();
                string name = string.Empty;
                try { name = Doc.Name; }
                catch { name = Translations.Outline.Text; }

                if (Outline != null)
                {
                    Outline.Name = name;
                    LogHelper.Timing("Begin Displaying Document: " + name);

                    // Sends the outline to the pane only once per pending request.
                    if (_setOutline)
                    {
                        Pane.SetDocument(Outline);
                        _setOutline = false;
                    }

                    LogHelper.Timing("End Displaying Document: " + name);
                }
            }
        }

        public void ShowPane()
        {
            Pane.CheckCreated();
            UpdateOutline(true);
        }

        public void Close()
        {
            if (Pane.IsInitialized)
            {
                Pane.Close();
            }
        }

        public void UpdateOutline(bool forceUpdate = false, bool syncDoc = true)
        {
            // When syncDoc is false, the outline is pushed to the pane without rereading the
            // document.
            if (syncDoc) {
                DocReader reader = new DocReader();
                reader.FillFSProDocument(Doc, Outline);
            }
            CheckTextVisibility();
            if (!Pane.IsInitialized && Globals.Settings.HideOutlinPane) return;
            Pane.SetOutlineDirty(true);
            LogHelper.Timing("UpdateOutline");
            Pane.CheckCreated();
            Pane.IsUpdating = true;
            Pane.SetDocument(Outline);
            Pane.UpdateErrors();
            Pane.SetOutlineDirty(false);
            Pane.IsUpdating = false;
            LogHelper.Timing("UpdateOutline end");

            DocumentHelper.CheckHiddenTextOption();
        }

        public static void CheckTextVisibility()
        {
            try
            {
                // Any failure, such as there being no active window, is ignored, and a null value
                // turns the option off.
                bool? showHiddenText = Globals.GetActiveDocument()?.ActiveWindow.View.ShowHiddenText;

                var v = DocManager.Active;
                if (v == null) return;
                v.Pane.ShowHiddenTextEnabled = showHiddenText ?? false;
            }
            catch
            {
                // ignored
            }
        }

        public void UpdateOutline(Headings where, bool forceUpdate = false)
        {
            if (!Pane.IsInitialized && Globals.Settings.HideOutlinPane) return;
            if (Outline == null)
            {
                LogHelper.Info("DocState.UpdateOutline: Outline is null, IsAttached:"+DocManager.Active.IsAttached);
                LogHelper.Error("Ex for Stack Info", new Exception(),true);
                return;
            }
            if (!DoScan(forceUpdate))
            {
                Pane.SetOutlineDirty(true);
                return;
            }
            LogHelper.Timing("UpdateOutlineWhere");
            Pane.CheckCreated();
            Pane.IsUpdating = true;

            // Falls back to a full reread when the outline is empty or when the change cannot be
            // applied to part of the outline only.
            if (Outline.IsEmpty())
                UpdateOutline(forceUpdate: false);
            else if (!DocReader.UpdateScope(where))
                UpdateOutline(forceUpdate: false);
            else
                Pane.UpdateErrors();

            Pane.SetOutlineDirty(false);
            Pane.IsUpdating = false;
            LogHelper.Timing("UpdateOutlineWhere end");
        }

        public void SaveSettings(FSProDocumentSettings s)
        {
            Settings = s;
            SaveSettings();
        }

        public void SetConversionProperty(bool success)
        {
            SetStringProperty(ConversionStatusKey, success ? "Complete" : "Partial");
        }
        private void SaveSettings()
        {
            SetStringProperty(SettingsKey, Settings.ToXml());
        }
        private void SetCurrentVersion()
        {
            SetStringProperty(VersionKey, "FS Pro 6.2");
        }
        private void SetStringProperty(string propertyName, string propertyValue)
        {
            // Updates the property in place if it exists and otherwise adds it as a string
            // property that is not linked to content.
            if (ContainsVar(propertyName))
                DocProperties[propertyName].Value = propertyValue;
            else
            {
                DocProperties.Add(propertyName, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, propertyValue, FSTools.objMissing);
            }
        }
        private bool IsVariableInDoc()
        {
            return ContainsVar(VersionKey);
        }
        private void RemoveVariableFromDoc()
        {
            // Deletes only the version and settings entries. The conversion status property is
            // kept.
            foreach (Microsoft.Office.Core.DocumentProperty dp in DocProperties)
            {
                if (dp.Name.Equals(VersionKey) || dp.Name.Equals(SettingsKey))
                {
                    dp.Delete();
                }
            }
        }
        private void AddVariableToDoc()
        {
            if (!IsVariableInDoc())
            {
                // The first stamp is "FS Pro 6". The conversion status is written only if it is
                // not already present, so the result stored by ConvertDocument is kept.
                DocProperties.Add(VersionKey, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, "FS Pro 6", FSTools.objMissing);
                if (!ContainsVar(ConversionStatusKey))
                {
                    DocProperties.Add(ConversionStatusKey, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, "None", FSTools.objMissing);
                }
            }
            // Always overwrites any stored settings with the defaults, even if the version
            // property already existed.
            Settings = FSProDocumentSettings.FromDefault();
            SaveSettings();
        }
        private void ReadSettings()
        {
            if (ContainsVar(SettingsKey))
                Settings = FSProDocumentSettings.FromXml(DocProperties[SettingsKey].Value.ToString());
            // Leaves Settings and Version unchanged when the properties are missing.
            if (ContainsVar(VersionKey))
                Version = DocProperties[VersionKey].Value.ToString();
        }
        private bool ContainsVar(string key)
        {
            LogHelper.Info("Get doc property with name");
            return DocProperties.ContainsKey<Microsoft.Office.Core.DocumentProperty>(f => f.Name, key);
        }

        public void AttachToDoc(bool opening)
        {
            AttachToDoc2020(opening);
        }

        public void AttachToDoc2020(bool opening)
        {
            LicenseHelper.CheckLicense();
            if (!LicenseHelper.IsValid) return;

            _isAttached = true;
            Styles = new FSProStyles();

            var fontsets = FontSetManager.GetFontSets();

            if (opening)
            {
                // Reading settings, fixing styles and writing the version property can all mark
                // the document dirty; the flag is put back afterwards so that only opening the
                // document leaves no pending changes.
                var initialSave = Doc.Saved;
                ReadSettings();

                // A stored font set name of "Default" is looked up as null, which selects the
                // built-in default set, and the lookup is strict.
                var active = FontSetManager.GetByName(fontsets, Settings.FontSetName == "Default" ? null : Settings.FontSetName, SearchType.Strict);
                if (active != null)
                {
                    // A font set without a name copies styles under the translated default label.
                    CopyStyles(active.Name == null ? Translations.Default.Text : active.Name);
                    Styles.SetFontset(active);
                }
	              else FSProStyles.EnsureNewPageProperties(DocManager.ActiveDocument);
                Styles.SetupStyles();


                var canConvert = true;
                Styles.FixDocument(Doc,active,GetBlockLabelWidth());
                
                // Overwrites the stored version on every open, so a document stamped "FS Pro 6" at
                // attach time is stamped "FS Pro 6.2" the next time it is opened.
                SetCurrentVersion();
                
                if(Doc.Saved != initialSave)Doc.Saved = initialSave;
            }
            else
            {
                // Writing the defaults first means Settings is never null when FontSetName is
                // assigned below.
                AddVariableToDoc();

                var defaultFontSet = FontSetManager.GetDefault(fontsets);
                if (defaultFontSet != null)
                {
                    Globals.Settings.DefaultFontSetName = defaultFontSet.Name == null ? "Default" : defaultFontSet.Name;
                    Settings.FontSetName = Globals.Settings.DefaultFontSetName;
                    CopyStyles(Settings.FontSetName, defaultFontSet.NameAndSuffix);
                    Styles.SetFontset(defaultFontSet);
                    SaveSettings();
                }
                else CopyStyles(null);
            }
            FinalizeAttachment();

        }

        public static void CopyStyles(string fontSetName, string fontSetNameAndSuffix = null)
        {
            string templatePath =
              StoreRegistry.ProgFilesFile("Data\\Styles.docx", "Expected Word Template file");
            LogHelper.Info($"Source name is {templatePath}, FontSetName is {fontSetName}");
            if (templatePath == null) return;
            if (fontSetName != null)
            {
                string f = OpenXmlHelper.ApplyFontSet(templatePath, fontSetName, fontSetNameAndSuffix);
                if (f != null)
                {                    
	                    // A style copy that fails on a protected document is swallowed, and the
	                    // template path below is not tried afterwards. On an unprotected document
	                    // the exception is rethrown.
	                    try { DocManager.ActiveDocument.CopyStylesFromTemplate(f); }
	                    catch (Exception e) { if (DocManager.ActiveDocument.ProtectionType == WdProtectionType.wdNoProtection) { throw e; } }
	                
                    
                    // Returns here so the plain template is not copied over the font set version.
                    return;
                }
            }
	          
            	// Used when there is no font set name or ApplyFontSet returned null.
            	try { DocManager.ActiveDocument.CopyStylesFromTemplate(templatePath); }
              catch (Exception e) { if (DocManager.ActiveDocument.ProtectionType == WdProtectionType.wdNoProtection) { throw e; } }

        }

        public float GetBlockLabelWidth()
        {
            // The Block Label width from the active font set takes priority; when there is no font
            // set, no matching style or no width, the global setting is used. SingleOrDefault
            // throws if two styles share the alias name.
            var appearance = Styles.ActiveFontSet?.Styles.OfType<FontSet.Style>().SingleOrDefault(x => x.Name == StyleNames.BlockLabel.AliasName)?.Paragraph.Width?.Value;
            return appearance ?? Globals.Settings.BlockLabelWidth.Value;
        }

        private void AttachToDoc2013(bool opening)
        {
            LicenseHelper.CheckLicense();
            if (!LicenseHelper.IsValid) return;

            SetCurrentDocLanguage();
            _isAttached = true;
            Styles = new FSProStyles();

            var fontsets = FontSetManager.GetFontSets();

            if (opening)
            {
                ReadSettings();
                Styles.SetupStyles();
                var currFontset = FontSetManager.GetByName(fontsets, Settings.FontSetName == Translations.Default.Text ? null : Settings.FontSetName, SearchType.Strict);
                if (currFontset != null)
                {
                    FontSetManager.UpdateToCurrentVersion(fontsets);
                    Styles.ApplyFontSet(currFontset);
                }
            }
            else
            {
                AddVariableToDoc();

                DateTime dt = DateTime.Now;
                if(Globals.UseProgrammedStyles)Styles.AttachStylesToDoc();
                else Styles.CopyTemplateStyles(x =>  DocManager.ActiveDocument.CopyStylesFromTemplate(x),false);
                
                var defaultFontSet = FontSetManager.GetDefault(fontsets);
                if (defaultFontSet != null)
                {
                    Globals.Settings.DefaultFontSetName = defaultFontSet.Name == null ? Translations.Default.Text : defaultFontSet.Name;
                    Settings.FontSetName = Globals.Settings.DefaultFontSetName;
                    FontSetManager.UpdateToCurrentVersion(fontsets);
                    // copy fontset styles to doc
                    Styles.ApplyFontSet(defaultFontSet);
                    SaveSettings();
                }
	              FSProStyles.EnsureNewPageProperties(DocManager.ActiveDocument);
            }
            FinalizeAttachment();
				}

        public void FinalizeAttachment()
        {
            
            ShortcutKeys.RegisterShortcuts();
            Outline = new FSProDocument();
            UpdateOutline(true);
            // Table gridlines are turned on in each window only while the document is unprotected.
            foreach (Window win in Doc.Windows)
            {
                if (Doc.ProtectionType == WdProtectionType.wdNoProtection)
                {
                    win.View.TableGridlines = true;
                }
            }
            UpdateUI();
	          // Uses DocManager.Active rather than this instance, so it acts on whichever document
	          // is currently active.
	          DocManager.Active?.TargetFilter?.FixDocument();
        }

        private void doc_Shutdown()
        {
            // Guards against running the shutdown steps twice, because the closing flag is set
            // before the handlers fire.
            if (!_closing)
            {
                try
                {
                    _closing = true;
                    if (DocClosed != null)
                    {
                        DocClosed(this, EventArgs.Empty);
                    }
                    CheckShortcutsClosable();
                }
                finally {
									 // Runs even when a DocClosed handler throws, so the Normal
									 // template is left marked as saved and no save prompt is
									 // raised for it.
									 PreventChangesToNormalTemplate();
				        }
			      }
        }

		  public static void PreventChangesToNormalTemplate()
		  {
				Globals.Application.NormalTemplate.Saved = true;
		  }
        
        public void CheckShortcutsClosable()
        {
            if (!DocManager.HasAttachedDocuments())
            {
                ShortcutKeys.UnregisterShortcuts();
            }
        }
        /// <summary>
        /// Documents of 25 pages or more are rescanned only when forced. If the page count cannot
        /// be computed, it is taken as 1, so a scan still runs.
        /// </summary>
        private bool DoScan(bool forceScan)
        {
            int pages;
            try
            {
                pages = Doc.ComputeStatistics(WdStatistic.wdStatisticPages);
            }
            catch { pages = 1; }
            // For example, 30 pages without force gives false, and the caller marks the outline as
            // dirty instead.
            return forceScan || pages < MaxPagesAutoScan;
        }

        private void SetCurrentDocLanguage()
        {
            //get current document Language
            var currDocLanguageId = FSTools.getSpellingLanguage();

            // Each step returns early: when there is no spelling language, when the name is empty,
            // or when it already matches the current language ignoring case.
            if (currDocLanguageId == null) return;
            var currDocLanguageIdString = currDocLanguageId.ToString();

            var fspLanguageList = TranslationHelper.AvailableLanguages();
            var currDocLanguage = FSTools.getLanguageName(currDocLanguageIdString);

            //if document language is not empty
            if (String.IsNullOrEmpty(currDocLanguage)) return;

            // if document language id is different from fspro current language
            if (TranslationHelper.Current.Name.ToLower() == currDocLanguage.ToLower()) return;
            // Find returns null when the language is not in the list of available languages, and
            // the code that follows uses the result without checking it.
            var currFSProLanguage =
              fspLanguageList.Find(x => x.Name.ToLower() == currDocLanguage.ToLower());
            //update fspro current language to the document language
            TranslationHelper.SetLanguage(currFSProLanguage);

            //update and save fspro settings current language with the document language code
            Globals.Settings.Language = currFSProLanguage.Code;
            StoreHelper.Save(Globals.Settings);
        }

        public List<Headings> GetUsedHeadings()
        {
            List<Headings> titleHeadersInUse = new List<Headings>();
            AppendUsedHeadings(titleHeadersInUse, Outline.RootItems);
            return titleHeadersInUse;
        }

	      /// <summary>
	      /// Maps element type names to heading levels. Publication is also in AllHeaders but not
	      /// in this map, so it is skipped explicitly below.
	      /// </summary>
	      private static Dictionary<string,Headings> _mapTitleHeaders = new Dictionary<string, Headings>
		    {
			      {typeof (Part).Name, Headings.PartTitle},
			      {typeof (Chapter).Name, Headings.ChapterTitle},
			      {typeof (Section).Name, Headings.SectionTitle},
			      {typeof (Map).Name, Headings.MapTitle},
			      {typeof (Block).Name, Headings.BlockLabel}
		    };

        private void AppendUsedHeadings(List<Headings> titleHeadersInUse, IEnumerable<DocElement> items)
        {
            // The cast to DocParentElement inside the foreach throws if any item is of another
            // type.
            foreach (DocParentElement mapTitle in items)
            {
                if (!FSProDocument.AllHeaders.Contains(mapTitle.Name)) continue;
                // Stops early once all five heading levels have been found. This break only ends
                // the current loop, so callers further up the recursion still continue.
                if (titleHeadersInUse.Count == _mapTitleHeaders.Count) break; // found them all.
                // found one of the title headers
                if (mapTitle.Name != typeof(FSProDocument.Publication).Name)
                {
                    Headings styleHeading = _mapTitleHeaders[mapTitle.Name];                    
                    if (!titleHeadersInUse.Contains(styleHeading))
                    {
                        titleHeadersInUse.Add(styleHeading); //first Time this style is used
                    }
                }
                if (mapTitle.HasChildren)
                {
                    AppendUsedHeadings(titleHeadersInUse, mapTitle.Children);
                }
            }
        }

	    public static Dictionary<Headings,string> StyleHeadingsMap = new Dictionary<Headings, string>
		    {
			      {Headings.PartTitle, StyleNames.PartTitle.Name},
			      {Headings.SectionTitle, StyleNames.SectionTitle.Name},
			      {Headings.ChapterTitle, StyleNames.ChapterTitle.Name},
			      {Headings.MapTitle , StyleNames.MapTitle.Name},
			      {Headings.BlockLabel, StyleNames.BlockLabel.Name}
		    };

        private void SetNumberedStyleNames()
        {
            // Converts each heading level in use to its style name. Because the HashSet removes
            // duplicates, the second, identical Select adds no entries.
            _numberedStyleNames = new HashSet<string>(
              TitleHeadersInUse.Select(heading => StyleHeadingsMap[heading]).Concat(
                TitleHeadersInUse.Select(heading => StyleHeadingsMap[heading]))
              );
        }

        public static string GetCleanStyleName(string styleName)
        {
            // Keeps only the text after the first comma, then after the first semicolon; when
            // either separator is missing IndexOf returns -1, so Substring(0) leaves the name
            // unchanged. For example "x,y;Chapter Title" becomes "y;Chapter Title" and then
            // "Chapter Title".
            styleName = styleName.Substring(styleName.IndexOf(",") + 1);
            styleName = styleName.Substring(styleName.IndexOf(";") + 1);

            return styleName;
        }

        public bool IsStyleNumbered(string styleName)
        {
            // Builds the set lazily. TitleHeadersInUse reads Settings, so Settings must not be
            // null at that point.
            if (_numberedStyleNames == null)
                SetNumberedStyleNames();

            return _numberedStyleNames.Contains(styleName);
        }
    }
}
