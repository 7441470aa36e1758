using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LocalHttp;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using Xunit;
using static TorlaRio.Word.Tests.WordJobsSetup;

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// The content, unit, publishing, language and shortcut jobs of the ribbon,
    /// each from where its handler's work begins behind the licence check, and after the
    /// window it opens, with what that window hands over, on a stand-in document.
    /// </summary>
    [Collection("Word")]
    public class ContentJobsTests : IDisposable
    {
        private readonly AddInFixture _addIn;
        private readonly string _folder;

        public ContentJobsTests(AddInFixture addIn)
        {
            _addIn = addIn;
            HideOutline(addIn);
            _folder = Directory.CreateDirectory(Path.Combine(addIn.Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            foreach (var doc in Globals.Application.Documents.Cast<Document>().Where(d => d != _addIn.Document).ToList())
                doc.Close(false);
            Directory.Delete(_folder, true);
        }

        /// <summary>A new attached document holding a map as BtnMap_Click makes it, the cursor in its block's text.</summary>
        private Document WithMap()
        {
            var doc = NewAttached(_addIn).Doc;
            Map.CreateNew(null, null, InfoType.Undefined);
            At(doc, StyleNames.BlockText);
            return doc;
        }

        private static Paragraph At(Document doc, StyleName style)
        {
            var p = doc.Paragraphs.Cast<Paragraph>().First(x => x.GetStyleName() == style);
            p.Range.CollapseToStart().Select();
            return p;
        }

        /// <summary>Types the map's title over the placeholder.</summary>
        private static void Title(Document doc, string text)
        {
            var title = At(doc, StyleNames.MapTitle).Range;
            title.MoveEnd(WdUnits.wdCharacter, -1);
            title.Text = text;
        }

        private sealed class TemplateChoice : UIData.Wizard
        {
            public WizardDoc SelectedItem { get; set; }
        }

        /// <summary>The template chosen in the templates window goes in after the block at the cursor, which returns there.</summary>
        [Fact]
        public void InsertTemplatePutsItsContentAfterTheBlockAtTheCursor()
        {
            Docx(Path.Combine(WizardManager.CustomWizardDocsPath, "Steps.docx"), null, P("BlockText", "Template body"));
            var doc = WithMap();
            Answer(new TemplateChoice { SelectedItem = new WizardDoc { Name = "Steps", FileName = "Steps.docx", Translations = new List<WizardDoc.Translation> { new WizardDoc.Translation { LanguageCode = "US", Name = "Steps" } } } });

            // BtnWizard_Click after the window
            var insertionRange = Globals.Application.Selection.CollapseToEnd().Range;
            TorlaRio.FSPro.Word.Elements.Template.Insert(Globals.UI.GetLastUserInput<UIData.Wizard>().SelectedItem);
            insertionRange.Select();

            var paragraphs = doc.Paragraphs.Cast<Paragraph>().ToList();
            var blockEnd = paragraphs.FindIndex(x => x.GetStyleName() == StyleNames.BlockText) + 1;
            Assert.True(paragraphs[blockEnd + 1].GetStyleName() == StyleNames.BlockLine);
            Assert.Equal("Template body\r", paragraphs[blockEnd + 2].Range.Text);
            Assert.Equal(insertionRange.Start, Globals.Application.Selection.Start);
        }

        [Fact]
        public void InsertPictureScalesItToTheBlock()
        {
            var doc = WithMap();
            var png = Path.Combine(_folder, "a.png");
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));

            // btnInsertPicture_Click once its file dialog has given the file
            Picture.Insert(FSTools.GetCurrentSelectionsRange(), png);

            var picture = doc.InlineShapes.Cast<InlineShape>().Single();
            Assert.Equal(49f, picture.ScaleWidth);
            Assert.Equal(49f, picture.ScaleHeight);
        }

        /// <summary>Answers every request with a small image and keeps what was asked.</summary>
        private sealed class VideoSite : LocalHttpServer, IWebRequestCreate
        {
            public readonly List<string> Requests = new List<string>();

            protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
            {
                lock (Requests) Requests.Add(req.HttpMethod + " " + req.Url.PathAndQuery);
                Write(resp, 200, "image/jpeg", new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            }

            /// <summary>Requests to the video sites go to this listener, under the site's name.</summary>
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri(BaseUrl + uri.Host + uri.PathAndQuery));
        }

        [Fact]
        public void InsertWebVideoChecksTheUrlAndFitsTheVideoToTheBlock()
        {
            using (var site = new VideoSite())
            {
                // For the rest of the run, as no other test asks the video sites
                foreach (var prefix in new[] { "https://www.youtube.com/", "http://img.youtube.com/", "https://vimeo.com/", "https://vumbnail.com/" })
                    WebRequest.RegisterPrefix(prefix, site);

                // A YouTube address, then a Vimeo one, which takes Video.Insert's other branch
                foreach (var url in new[] { "https://www.youtube.com/watch?v=abc123", "https://vimeo.com/channels/staff/76979871" })
                {
                    var doc = WithMap();
                    // InsertWebVideoWindow accepts the URL once it answers; btnInsertVideo_Click then inserts it
                    Assert.True(UrlHelper.CheckUrl(url));
                    Video.Insert(FSTools.GetCurrentSelectionsRange(), url);

                    var video = doc.InlineShapes.Cast<InlineShape>().Single();
                    var cell = video.Range.Cells[1];
                    Assert.Equal(cell.Width, video.ScaleWidth, 3);
                }
                Assert.Equal(new[] { "HEAD /www.youtube.com/watch?v=abc123", "GET /img.youtube.com/vi/abc123/0.jpg",
                    "HEAD /vimeo.com/channels/staff/76979871", "GET /vumbnail.com/76979871.jpg" }, site.Requests);
            }
        }

        [Fact]
        public void SaveABlockToTheLibraryAndInsertItFromThere()
        {
            var doc = WithMap();
            // The name the FileInput window gives leads to the library path
            var path = (string)Call(typeof(RibbonHandler), "GetReusableFilePath", ReusableItemType.Block, "Steps", null);

            Call(Handler, "SaveSelectedReusableUnit", path);

            Assert.Equal(ReusableItemType.Block, Call(Handler, "GetReusableUnitType", path));
            var unit = SettingsManager.GetReusable(ReusableItemType.Block).Single(x => x.Name == "Steps");
            // MnuReusableItems_Retrieve_FromTheFSProRibbon_Click once the units window has chosen it
            Call(Handler, "ConvertUnitIfNecessary", new List<ReusableItem> { unit });
            Block.CreateNew(false, FSTools.GetCurrentSelectionsRange(), reusableItem: unit);
            Assert.Equal(2, doc.Paragraphs.Cast<Paragraph>().Count(p => p.GetStyleName() == StyleNames.BlockLabel));
        }

        [Fact]
        public void SaveAMapToAFileAndInsertItFromThere()
        {
            var doc = WithMap();
            Title(doc, "Overview");
            var file = Path.Combine(_folder, "Overview.xml");

            // MnuReusableItems_Save_InFolder_Click once its save dialog has given the file
            Call(Handler, "SaveSelectedReusableUnit", file);

            // InsertReusableUnit once its file dialog has given the file
            Assert.Equal(ReusableItemType.Map, Call(Handler, "GetReusableUnitType", file));
            var other = NewAttached(_addIn).Doc;
            Map.CreateNew(null, new CustomReusableItem { CustomPath = file, Name = "Overview" });
            Assert.Equal("Overview", At(other, StyleNames.MapTitle).Range.Text.TrimEnd('\r'));
        }

        [Fact]
        public void CustomPropertyFieldsAreFoundAndUpdated()
        {
            var doc = NewAttached(_addIn).Doc;
            ((DocumentProperties)doc.CustomDocumentProperties).Add("Client", false, MsoDocProperties.msoPropertyTypeString, "Acme");
            doc.Content.InsertAfter("Client: ");
            var end = doc.Content;
            end.CollapseToEnd();
            doc.Fields.Add(end, WdFieldType.wdFieldDocProperty, "Client");
            // A paragraph of quote marks only is no field and is passed over.
            doc.Content.InsertAfter("\r\"\"");
            var controller = new CustomPropertyController();
            var used = controller.GetUsedFields(doc);

            // The value that CustomPropertiesWindow writes, then the fields updated as after a unit is inserted
            ((DocumentProperties)doc.CustomDocumentProperties)["Client"].Value = "Globex";
            controller.UpdateCustomFields(doc.Content, used);

            Assert.StartsWith("Client: Globex", doc.Content.Text);
        }

        [Fact]
        public void PublishWritesHtmlAndXmlWithTheirResources()
        {
            var doc = WithMap();
            Title(doc, "Overview");
            // btnPublish_Click once the Publisher window, which lists the stylesheets, has given its settings
            StylesheetManager.GetList();
            var settings = new UIData.PublisherSettings { Name = "Manual", Folder = _folder, Output = new UIData.PublisherSettings.OutputOptions() };

            Assert.True(DocPublisher.Publish(settings));
            Assert.Contains("<h1>Overview</h1>", File.ReadAllText(Path.Combine(_folder, "Manual.html")));
            Assert.True(File.Exists(Path.Combine(_folder, "Manual_files", "css", "screen.css")));
            Assert.True(File.Exists(Path.Combine(_folder, "Manual_files", "js", "bootstrap.min.js")));

            settings.SaveAsXml = true;
            Assert.True(DocPublisher.Publish(settings));
            var xml = File.ReadAllText(Path.Combine(_folder, "Manual.xml"));
            Assert.Contains("<label>Overview</label>", xml);
            Assert.Contains("<?xml-stylesheet href=", xml);
            Assert.True(File.Exists(Path.Combine(_folder, "Manual_files", "default.xsl")));
        }

        [Fact]
        public void LanguageSwitchStoresTheLanguageAndTranslatesTheRibbon()
        {
            var before = TranslationHelper.Current;
            try
            {
                _addIn.Ribbon.OnLanguageChangeClicked(new RibbonControl("nl"));

                Assert.Equal("nl", TranslationHelper.Current.Code);
                Assert.Equal("nl", StoreHelper.Read<FSPro5Settings>().Language);
                Assert.Equal("Kaart", _addIn.Ribbon.GetTranslatedLabel(new RibbonControl("BtnMap__btn")));
            }
            finally
            {
                TranslationHelper.SetLanguage(before);
                Globals.Settings.Language = before.Code;
                StoreHelper.Save(Globals.Settings);
            }
        }

        /// <summary>About: the technical-issue report's copy of the current document takes a saved document's full file name.</summary>
        [Fact]
        public void AboutNamesTheSavedDocumentForTheReport()
        {
            var doc = NewAttached(_addIn).Doc;
            doc.SaveAs2(Path.Combine(_folder, "Report.docx"));

            _addIn.Ribbon.BtnAbout_Click(new RibbonControl("BtnAbout"));

            var window = Globals.UI.GetLastUserInput<object>();
            var provider = (Func<string>)window.GetType().GetField("_docPathProvider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            Assert.Equal(Path.Combine(_folder, "Report.docx"), provider());
        }

        [Fact]
        public void AShortcutReachesTheHandlerItsTableNames()
        {
            WithMap();

            // Alt + P, N, as the Shortcuts.dotm macro that attaching registered hands it over, while another
            // guarded action is under way: SetStyle's own guarded work waits, what it does around it shows
            Globals.BeforeChangeDoc();
            try
            {
                ShortcutKeys.DoShortcut("Alt + P, N");
            }
            finally
            {
                Globals.AfterChangeDoc();
            }

            Assert.Equal(StyleNames.NoteText.Name, _addIn.Ribbon.GetStylesUpdateSelection(null));
        }
    }
}
