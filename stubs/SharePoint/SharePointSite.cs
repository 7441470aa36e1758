// Stands in for a SharePoint Online site collection, the server side that the CSOM stand-in in this
// folder talks to: its users (sign-in name and password), lists with their fields and folders, the
// files with their bytes and item field values, and the keyword term store. A test (or a try-out)
// makes a site with SharePointSite.Create(url) and fills it; a ClientContext for that URL then reads
// and writes it. Nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Stubs.SharePoint
{
    public class SharePointSite
    {
        private static readonly List<SharePointSite> Sites = new List<SharePointSite>();

        /// <summary>Absolute URL, e.g. https://contoso.example/sites/units.</summary>
        public readonly string Url;
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<SiteList> Lists = new List<SiteList>();
        /// <summary>The site columns of the root web; the enterprise keywords column TaxKeyword is one.</summary>
        public readonly List<SiteField> Fields = new List<SiteField> { new SiteField("TaxKeyword", "Enterprise Keywords") };
        public readonly SiteTermStore TermStore = new SiteTermStore();

        private SharePointSite(string url) { Url = url.TrimEnd('/'); }

        /// <summary>Makes a new empty site at url, in place of any earlier one there.</summary>
        public static SharePointSite Create(string url)
        {
            var site = new SharePointSite(url);
            lock (Sites)
            {
                Sites.RemoveAll(s => Same(s.Url, site.Url));
                Sites.Add(site);
            }
            return site;
        }

        internal static SharePointSite Find(string url)
        {
            lock (Sites) return Sites.FirstOrDefault(s => Same(s.Url, url.TrimEnd('/')));
        }

        public string ServerRelativeUrl => new Uri(Url).AbsolutePath.TrimEnd('/');

        /// <summary>A document library (or other list) whose root folder is &lt;site&gt;/&lt;title&gt;.</summary>
        public SiteList AddList(string title, bool hidden = false, bool isCatalog = false)
        {
            var list = new SiteList { Title = title, Hidden = hidden, IsCatalog = isCatalog };
            list.RootFolder = new SiteFolder(list, title, ServerRelativeUrl + "/" + title);
            list.Fields.Add(new SiteField("Title", "Title"));
            list.Fields.Add(new SiteField("FileRef", "URL Path") { Scope = list.RootFolder.ServerRelativeUrl });
            Lists.Add(list);
            return list;
        }

        internal IEnumerable<SiteFolder> AllFolders() => Lists.SelectMany(l => l.RootFolder.Tree());

        internal IEnumerable<SiteFile> AllFiles() => AllFolders().SelectMany(f => f.Files);

        internal SiteFolder FindFolder(string serverRelativeUrl) => AllFolders().FirstOrDefault(f => Same(f.ServerRelativeUrl, serverRelativeUrl));

        internal SiteFile FindFile(string serverRelativeUrl) => AllFiles().FirstOrDefault(f => Same(f.ServerRelativeUrl, serverRelativeUrl));

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class SiteList
    {
        public Guid Id = Guid.NewGuid();
        public string Title;
        public bool Hidden;
        public bool IsCatalog;
        public SiteFolder RootFolder;
        public readonly List<SiteField> Fields = new List<SiteField>();
    }

    public class SiteField
    {
        public string InternalName;
        public string Title;
        /// <summary>Same as the internal name, as SharePoint has it for the built-in fields.</summary>
        public string EntityPropertyName;
        public string Scope;

        public SiteField(string internalName, string title)
        {
            InternalName = EntityPropertyName = internalName;
            Title = title;
        }
    }

    public class SiteFolder
    {
        public Guid UniqueId = Guid.NewGuid();
        public readonly string Name;
        public readonly string ServerRelativeUrl;
        public readonly SiteList List;
        public readonly List<SiteFolder> Folders = new List<SiteFolder>();
        public readonly List<SiteFile> Files = new List<SiteFile>();

        internal SiteFolder(SiteList list, string name, string serverRelativeUrl)
        {
            List = list;
            Name = name;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public SiteFolder AddFolder(string name)
        {
            var folder = new SiteFolder(List, name, ServerRelativeUrl + "/" + name);
            Folders.Add(folder);
            return folder;
        }

        /// <summary>A file as an upload leaves it, tagged with the given keyword labels.</summary>
        public SiteFile AddFile(string name, byte[] content, string author, params string[] tags)
        {
            var file = new SiteFile(this, name) { Content = content, Author = author };
            file.Fields["TaxKeyword"] = new TaxonomyFieldValueCollection(null, string.Join(";#", tags.Select(t => "-1;#" + t + "|" + Guid.NewGuid())), null);
            Files.Add(file);
            return file;
        }

        internal IEnumerable<SiteFolder> Tree() => new[] { this }.Concat(Folders.SelectMany(f => f.Tree()));
    }

    public class SiteFile
    {
        public readonly SiteFolder Folder;
        public readonly string Name;
        public byte[] Content;
        public string Author;
        public DateTime Created = DateTime.Now;
        public DateTime Modified = DateTime.Now;
        /// <summary>The list item's field values by internal name; TaxKeyword holds a TaxonomyFieldValueCollection.</summary>
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();

        internal SiteFile(SiteFolder folder, string name)
        {
            Folder = folder;
            Name = name;
        }

        public string ServerRelativeUrl => Folder.ServerRelativeUrl + "/" + Name;
        public SiteList List => Folder.List;

        /// <summary>The labels of the keywords the file is tagged with.</summary>
        public IEnumerable<string> Tags => (Fields.TryGetValue("TaxKeyword", out var v) ? v as TaxonomyFieldValueCollection : null)?.Select(t => t.Label) ?? Enumerable.Empty<string>();
    }

    public class SiteTermStore
    {
        public readonly SiteTermSet KeywordsTermSet = new SiteTermSet("Keywords");
        /// <summary>The site collection's own term group; made on first demand.</summary>
        public SiteTermGroup SiteCollectionGroup;
    }

    public class SiteTermGroup
    {
        public readonly List<SiteTermSet> TermSets = new List<SiteTermSet>();
    }

    public class SiteTermSet
    {
        public readonly string Name;
        public readonly List<SiteTerm> Terms = new List<SiteTerm>();

        public SiteTermSet(string name) { Name = name; }

        public SiteTerm AddTerm(string name, int lcid = 1033, Guid? id = null)
        {
            var term = new SiteTerm { Id = id ?? Guid.NewGuid(), Name = name, Lcid = lcid };
            Terms.Add(term);
            return term;
        }
    }

    public class SiteTerm
    {
        public Guid Id;
        public string Name;
        public int Lcid;
        public bool IsAvailableForTagging = true;
    }
}
