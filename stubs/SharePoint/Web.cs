// Stands in for SharePoint's client object model (Microsoft.SharePoint.Client): the site and its
// web, lists, folders, files and their list items, and fields, as far as the add-in calls them.
// Reads need a Load and ExecuteQuery first; changes are queued and done by the next ExecuteQuery;
// SaveBinaryDirect and OpenBinaryDirect go to the in-memory site at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        private Web _rootWeb;

        internal Site(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        /// <summary>A site here has one web, its root web.</summary>
        public Web RootWeb => _rootWeb ?? (_rootWeb = new Web(Context, Path));
    }

    public class Web : ClientObject
    {
        private ListCollection _lists;
        private FieldCollection _fields;

        internal Web(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        private SharePointSite Site => Path() as SharePointSite;

        public ListCollection Lists => _lists ?? (_lists = new ListCollection(Context, () => Site?.Lists));
        public FieldCollection Fields => _fields ?? (_fields = new FieldCollection(Context, () => Site?.Fields));

        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => new File(Context, () => Site?.FindFile(serverRelativeUrl));

        public Folder GetFolderById(Guid uniqueId) => new Folder(Context, () => Site?.AllFolders().FirstOrDefault(f => f.UniqueId == uniqueId));
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        internal ListCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public List GetById(Guid id) => new List(Context, () => (Path() as List<SiteList>)?.FirstOrDefault(l => l.Id == id));
    }

    public class List : ClientObject
    {
        private Folder _rootFolder;
        private FieldCollection _fields;

        internal List(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public Guid Id => Get<SiteList>().Id;
        public string Title => Get<SiteList>().Title;
        public bool Hidden => Get<SiteList>().Hidden;
        public bool IsCatalog => Get<SiteList>().IsCatalog;
        public Folder RootFolder => _rootFolder ?? (_rootFolder = new Folder(Context, () => (Path() as SiteList)?.RootFolder));
        public FieldCollection Fields => _fields ?? (_fields = new FieldCollection(Context, () => (Path() as SiteList)?.Fields));
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }
    }

    public class Folder : ClientObject
    {
        private FolderCollection _folders;

        internal Folder(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public Guid UniqueId => Get<SiteFolder>().UniqueId;
        public string Name => Get<SiteFolder>().Name;
        public string ServerRelativeUrl => Get<SiteFolder>().ServerRelativeUrl;
        public FolderCollection Folders => _folders ?? (_folders = new FolderCollection(Context, () => (Path() as SiteFolder)?.Folders));
    }

    public class File : ClientObject
    {
        private ListItem _item;
        private PropertyValues _properties;

        internal File(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public bool Exists => Loaded ? Data != null : throw new PropertyOrFieldNotInitializedException();
        public ListItem ListItemAllFields => _item ?? (_item = new ListItem(Context, Path));
        public PropertyValues Properties => _properties ?? (_properties = new PropertyValues(Context, () => (Path() as SiteFile)?.Fields));

        public void Update() => Queue(() => Resolve<SiteFile>().Modified = DateTime.Now);

        public void DeleteObject() => Queue(() =>
        {
            var file = Resolve<SiteFile>();
            file.Folder.Files.Remove(file);
        });

        /// <summary>Puts the bytes at serverRelativeUrl in one request, outside the batch.</summary>
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var site = context.SignIn();
            var slash = serverRelativeUrl.LastIndexOf('/');
            var folder = site.FindFolder(serverRelativeUrl.Substring(0, slash));
            if (folder == null)
                throw new WebException("The remote server returned an error: (409) Conflict.", WebExceptionStatus.ProtocolError);
            var file = folder.Files.FirstOrDefault(f => SharePointSite.Same(f.Name, serverRelativeUrl.Substring(slash + 1)));
            if (file != null && !overwriteIfExists)
                throw new WebException("The remote server returned an error: (412) Precondition Failed.", WebExceptionStatus.ProtocolError);
            if (file == null)
            {
                file = new SiteFile(folder, serverRelativeUrl.Substring(slash + 1)) { Author = context.UserName };
                folder.Files.Add(file);
            }
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            file.Content = bytes.ToArray();
            file.Modified = DateTime.Now;
        }

        /// <summary>Gets the bytes at serverRelativeUrl in one request, outside the batch.</summary>
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            var file = context.SignIn().FindFile(serverRelativeUrl);
            if (file == null)
                throw new WebException("The remote server returned an error: (404) Not Found.", WebExceptionStatus.ProtocolError);
            return new FileInformation(new MemoryStream(file.Content, false));
        }
    }

    public class FileInformation
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }

    public class PropertyValues : ClientObject
    {
        /// <summary>
        /// Exposes nothing here; CSOM's PropertyValues has FieldValues and an indexer for the
        /// file's properties.
        /// </summary>
        internal PropertyValues(ClientRuntimeContext context, Func<object> path) : base(context, path) { }
    }

    /// <summary>The list item of a file; values set by index or by a field are kept until Update.</summary>
    public class ListItem : ClientObject
    {
        private List _parentList;
        internal readonly Dictionary<string, object> Changes = new Dictionary<string, object>();

        internal ListItem(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        public Dictionary<string, object> FieldValues => Get<SiteFile>().Fields;
        public List ParentList => _parentList ?? (_parentList = new List(Context, () => (Path() as SiteFile)?.List));

        public object this[string fieldName]
        {
            // There is no getter here; CSOM's indexer also reads the item's FieldValues.
            set => Changes[fieldName] = value;
        }

        public void Update() => Queue(() =>
        {
            var file = Resolve<SiteFile>();
            foreach (var change in Changes)
            {
                if (!file.List.Fields.Any(f => f.InternalName == change.Key))
                    throw new ServerException("Column '" + change.Key + "' does not exist.");
                file.Fields[change.Key] = change.Value;
            }
            Changes.Clear();
        });
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        private List<SiteField> Fields => Path() as List<SiteField>;

        public Field GetByInternalNameOrTitle(string strName) =>
            new Field(Context, () => Fields?.FirstOrDefault(f => f.InternalName == strName || f.Title == strName));

        /// <summary>The field of the loaded collection with this internal name, or null.</summary>
        public Field GetFieldByInternalName(string internalName) => this.FirstOrDefault(f => f.InternalName == internalName);

        /// <summary>Adds a site column to the list's fields.</summary>
        public Field Add(Field field)
        {
            Queue(() =>
            {
                var column = field.Resolve<SiteField>();
                if (!Fields.Any(f => f.InternalName == column.InternalName))
                    Fields.Add(column);
            });
            return field;
        }
    }

    public class Field : ClientObject
    {
        internal Field(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        /// <summary>
        /// Internal here, so the add-in can't read it; on CSOM's Field, InternalName is public.
        /// </summary>
        internal string InternalName => Get<SiteField>().InternalName;
        public string EntityPropertyName => Get<SiteField>().EntityPropertyName;
        public string Scope => Get<SiteField>().Scope;
    }
}
