/*
 * Drives SharePointHelper against an in-memory site for login, browsing lists and folders,
 * uploading with a name check and an overwrite prompt, tagging and titling, search, download with
 * tag reading, and deletion. Each test first calls NewSite, which makes a fresh site reachable at
 * SiteUrl with one account; the helper is then used with the credentials from Anna(). Results are
 * checked both through the helper's return values and directly on the site's lists, files and term
 * store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.SharePoint.Client;
using SharePoint.Integration.Lib;
using Stubs.SharePoint;
using TorlaRio.FSPro.Enums;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;
using Xunit;
using SaveResult = SharePoint.Integration.Lib.SharePointHelper.SharePointSaveResult;

namespace TorlaRio.Tests.SharePoint
{
    /// <summary>
    /// The jobs of 010 through SharePointHelper, each against a fresh in-memory site (stubs/SharePoint)
    /// at SiteUrl whose one account is anna.
    /// </summary>
    [Collection("Core")]
    public class SharePointTests
    {
        const string SiteUrl = "https://contoso.example/sites/units";
        const string User = "anna@contoso.example";

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own
        /// helper bound to SiteUrl.
        /// </summary>
        readonly SharePointHelper _helper = new SharePointHelper(SiteUrl);

        public SharePointTests(CoreInstall install)
        {
            FSProInstall.Ensure(install);
        }

        static SharePointSite NewSite()
        {
            var site = SharePointSite.Create(SiteUrl);
            // This sets the site's only account and its password, which Anna() must match for
            // sign-in to succeed.
            site.Users[User] = "secret";
            return site;
        }

        /// <summary>
        /// The last argument is the web sign-in flag; with it set, TestsALogin signs in with no
        /// user name or password.
        /// </summary>
        static SharePointCredentials Anna() => new SharePointCredentials(SiteUrl, User, "secret", false);

        [Fact]
        public void TestsALogin()
        {
            // The returned site is not needed here; creating it is what makes SiteUrl answer.
            NewSite();
            Assert.True(_helper.TestLogin(Anna(), out var error));
            Assert.Null(error);
            Assert.True(_helper.TestLogin(new SharePointCredentials(SiteUrl, null, null, true), out error));

            // Failures come back through the out parameter rather than as exceptions: a wrong
            // password gives an IdcrlException, and a URL with no site gives a WebException.
            Assert.False(_helper.TestLogin(new SharePointCredentials(SiteUrl, User, "wrong", false), out error));
            Assert.IsType<IdcrlException>(error);
            const string other = "https://contoso.example/sites/none";
            Assert.False(new SharePointHelper(other).TestLogin(new SharePointCredentials(other, User, "secret", false), out error));
            Assert.IsType<WebException>(error);
        }

        [Fact]
        public void BrowsesListsAndFolders()
        {
            var site = NewSite();
            var units = site.AddList("Units");
            units.RootFolder.AddFolder("Safety").AddFolder("Valves");
            units.RootFolder.AddFolder("Other");
            // The hidden list and the catalog list are added only to show that GetFolders leaves
            // them out, so just Units is returned at the site root.
            site.AddList("Style Library", hidden: true);
            site.AddList("_catalogs", isCatalog: true);

            // A null id and type ask for the top level of the site.
            var list = Assert.Single(_helper.GetFolders(Anna(), null, null));
            // ChildrenCount counts only direct subfolders: Safety and Other give 2, and Valves
            // under Safety is not counted.
            Assert.Equal((units.Id, "Units", 2, ObjectType.List, "/sites/units/Units"), (list.Id, list.Name, list.ChildrenCount, list.Type, list.ServerRelativeUrl));

            var folders = _helper.GetFolders(Anna(), list.Id, ObjectType.List);
            // Folders come back in the order they were added, so folders[0] is Safety, whose one
            // child is Valves.
            Assert.Equal(new[] { "Safety 1 Folder", "Other 0 Folder" }, folders.Select(f => f.Name + " " + f.ChildrenCount + " " + f.Type));

            var valves = Assert.Single(_helper.GetFolders(Anna(), folders[0].Id, ObjectType.Folder));
            Assert.Equal(("Valves", 0, "/sites/units/Units/Safety/Valves"), (valves.Name, valves.ChildrenCount, valves.ServerRelativeUrl));
        }

        [Fact]
        public void UploadsTagsAndTitlesAUnit()
        {
            var site = NewSite();
            var units = site.AddList("Units");
            var safety = units.RootFolder.AddFolder("Safety");
            // The term exists before tagging so the test can check that AddTags reuses it instead
            // of creating a second one.
            var known = site.TermStore.KeywordsTermSet.AddTerm("Safety");
            var local = Path.GetTempFileName();
            System.IO.File.WriteAllText(local, "unit one");
            var toSafety = new ObjectInfo { ObjectId = safety.UniqueId, ObjectType = ObjectType.Folder };
            try
            {
                // A '#' in the file name makes UploadFile throw before anything is written to the
                // folder.
                Assert.ThrowsAny<Exception>(() => _helper.UploadFile(Anna(), local, "valve#check.docx", toSafety, null, out _, out _));
                Assert.Empty(safety.Files);

                // A null confirmation is enough for a name not yet in the folder; the out uri is
                // server-relative.
                _helper.UploadFile(Anna(), local, "valve-check.docx", toSafety, null, out var uri, out var result);
                Assert.Equal((SaveResult.Success, "/sites/units/Units/Safety/valve-check.docx"), (result, uri));
                var file = Assert.Single(safety.Files);
                // The stored file's author is the account that signed in.
                Assert.Equal(("unit one", User), (Encoding.UTF8.GetString(file.Content), file.Author));

                // The same name again asks first; declining keeps the file as it was
                System.IO.File.WriteAllText(local, "unit two");
                _helper.UploadFile(Anna(), local, "valve-check.docx", toSafety, () => false, out _, out result);
                Assert.Equal((SaveResult.Cancelled, "unit one"), (result, Encoding.UTF8.GetString(file.Content)));
                // A list as the target puts the file in the list's root folder.
                _helper.UploadFile(Anna(), local, "map.docx", new ObjectInfo { ObjectId = units.Id, ObjectType = ObjectType.List }, null, out var mapUri, out _);
                Assert.Equal("/sites/units/Units/map.docx", mapUri);

                // The lowercase safety is matched to the existing term, so the stored tag takes
                // the term's casing.
                _helper.AddTags(Anna(), uri, new[] { "FSPRO_BLOCK", "safety" });
                _helper.SetUnitTitle(Anna(), uri, "Valve check");
                Assert.Equal(new[] { "FSPRO_BLOCK", "Safety" }, file.Tags);
                Assert.Equal("Valve check", file.Fields["Title"]);
                // The known term is reused, the type tag made once, and left out of the tags offered
                Assert.Equal(new[] { known.Id }, site.TermStore.KeywordsTermSet.Terms.Where(t => t.Name == "Safety").Select(t => t.Id));
                Assert.Equal(new[] { "Safety" }, _helper.GetTags(Anna()));
            }
            finally
            {
                System.IO.File.Delete(local);
            }
        }

        [Fact]
        public void SearchesUnitsByTypeTagsTextDateAndFolder()
        {
            var units = NewSite().AddList("Units").RootFolder;
            var safety = units.AddFolder("Safety");
            // With 2048 bytes, valve-check reports a Size of 2.0, which is the byte count divided
            // by 1024.
            safety.AddFile("valve-check.docx", new byte[2048], "bert", "FSPRO_BLOCK", "Safety");
            safety.AddFile("pump-map.docx", new byte[10], "bert", "FSPRO_MAP", "Safety");
            safety.AddFile("valve-sketch.vsdx", new byte[11], "bert", "FSPRO_BLOCK", "Safety");
            var old = units.AddFile("valve-old.docx", new byte[12], "bert", "FSPRO_BLOCK");
            old.Created = old.Modified = new DateTime(2020, 1, 1);
            var modules = new List<ReusableItemType> { ReusableItemType.Block };
            var none = new List<string>();

            // Only Block is asked for, with no text, tags, date or folder, on page 1 of up to 50.
            // The map is left out by type, and valve-sketch.vsdx is left out although tagged as a
            // block, so total is 2.
            var all = _helper.Search(Anna(), null, null, modules, none, null, 1, 50, out var total);
            Assert.Equal(new[] { "valve-check", "valve-old" }, all.Select(r => r.Title));
            Assert.Equal(2, total);

            // Narrowed to the Safety folder, the text valve and the tag Safety: pump-map fails the
            // text, valve-old lies outside the folder, and valve-sketch.vsdx is again absent,
            // leaving one row.
            var row = Assert.Single(_helper.Search(Anna(), safety.ServerRelativeUrl, "valve", new List<ReusableItemType> { ReusableItemType.Block, ReusableItemType.Map },
                new List<string> { "Safety" }, DateTime.Today, 1, 50, out total));
            // Path is relative to the site's parent folder, not server-relative.
            // DownloadsAUnitAndReadsItsTags resolves it against SiteUrl.
            Assert.Equal(("units/Units/Safety/valve-check.docx", "valve-check.docx", "bert", 2.0, 1), (row.Path, row.Filename, row.Author, row.Size, total));
            Assert.Equal(ReusableItemType.Block, Enum.Parse(typeof(ReusableItemType), row.Type));

            Assert.Equal("valve-old", Assert.Single(_helper.Search(Anna(), null, "old", modules, none, new DateTime(2020, 1, 1), 1, 50, out total)).Title);
            // No file carries the tag Pumps, so nothing matches even though the text does.
            Assert.Empty(_helper.Search(Anna(), null, "valve", modules, new List<string> { "Pumps" }, null, 1, 50, out total));
        }

        [Fact]
        public void DownloadsAUnitAndReadsItsTags()
        {
            var content = Encoding.UTF8.GetBytes("unit body");
            NewSite().AddList("Units").RootFolder.AddFile("valve-check.docx", content, User, "Safety", "FSPRO_MAP");
            var local = Path.GetTempFileName();
            try
            {
                // As the search window does with a result row's path
                var path = new Uri(new Uri(SiteUrl), "units/Units/valve-check.docx");
                _helper.DownloadFile(Anna(), path.ToString(), local);
                Assert.Equal(content, System.IO.File.ReadAllBytes(local));

                // AbsolutePath yields the server-relative path that GetFileTags takes.
                var tags = _helper.GetFileTags(Anna(), path.AbsolutePath);
                Assert.Equal(new[] { "Safety", "FSPRO_MAP" }, tags);
                // The type tag is found even though it is not the first tag.
                Assert.Equal(ReusableItemType.Map, KeywordsManager.DetectReusableItemType(tags));
                // Unlike TestLogin, a missing file here surfaces as a thrown WebException.
                Assert.Throws<WebException>(() => _helper.DownloadFile(Anna(), SiteUrl + "/Units/gone.docx", local));
            }
            finally
            {
                System.IO.File.Delete(local);
            }
        }

        [Fact]
        public void DeletesAUnit()
        {
            var units = NewSite().AddList("Units").RootFolder;
            units.AddFile("a.docx", new byte[1], User);
            units.AddFile("b.docx", new byte[1], User);

            _helper.SharepointDeleteFile(Anna(), "/sites/units/Units/a.docx");
            Assert.Equal("b.docx", Assert.Single(units.Files).Name);
            // Deleting an already deleted path throws a ServerException rather than doing nothing.
            Assert.Throws<ServerException>(() => _helper.SharepointDeleteFile(Anna(), "/sites/units/Units/a.docx"));
        }
    }
}
