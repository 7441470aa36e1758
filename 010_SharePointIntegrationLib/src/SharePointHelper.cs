/*
 * Wraps client-side object model calls against one SharePoint site: testing a login, uploading and
 * downloading files, browsing lists and folders one level at a time, running keyword searches, and
 * reading or writing tags and titles on files. Every public method except the constructor opens
 * its own client context from SharePointContextFactory with the given credentials. It queues loads
 * and sends them in batches, so object properties are read only after an execute has returned. Tag
 * reading, writing and type detection are handed to KeywordsManager. Errors are logged through
 * LogHelper and rethrown, except in TestLogin, which returns them through an out parameter.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Search.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace SharePoint.Integration.Lib
{
    public class SharePointHelper
    {
        /// <summary>
        /// UploadFile rejects any file name containing one of these characters before it contacts
        /// the server.
        /// </summary>
        public static char[] WrongCharacters = new char[] { '#', '%', '*', ':', '<', '>', '?', '/', '\\', '|' };
        /// <summary>
        /// Base URL used only by Search, both to build the PATH restriction and to turn absolute
        /// result paths into site-relative ones, so it has to parse as an absolute URI there.
        /// </summary>
        private string _site;

        /// <summary>
        /// Only null or empty is rejected here; whether the value is a well-formed URI is not
        /// checked until Search builds a Uri from it.
        /// </summary>
        public SharePointHelper(string site)
        {
            if (String.IsNullOrEmpty(site))
            {
                throw new ArgumentNullException("site");
            }

            this._site = site;
        }

        /// <summary>
        /// Succeeds when a round trip that loads the root web completes; any exception is caught,
        /// logged, handed back in error, and turned into false rather than thrown.
        /// </summary>
        public bool TestLogin(SharePointCredentials credentials, out Exception error)
        {
            error = null;
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;
                    context.Load(context.Web);
                    context.ExecuteWithProxy();
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex;
                LogHelper.Error("TestLogin", ex, true);
            }

            return false;
        }

        /// <summary>
        /// The uri out value is set only on Success; Cancelled leaves it null, and any exception is
        /// logged and rethrown, so the outs are never observed after a failure.
        /// </summary>
        public void UploadFile(SharePointCredentials credentials, string path, string fileName, ObjectInfo objectInfo, Func<bool> existsFunc, out string uri, out SharePointSaveResult result)
        {
            uri = null;
            result = SharePointSaveResult.Failed;
            try
            {
                // A name such as "a:b.docx" throws here before any server call; the outer catch
                // logs the translated message and rethrows it.
                foreach (var item in WrongCharacters)
                {
                    //Check if the fileName has a forbbiden character
                    if (fileName.Contains(item))
                    {
                        string message = TranslationHelper.GetTranslation("DialogMessages.SaveUnitWindow.NameWithInvalidCharacters", "Export failed, due to invalid characters.  Only letters and numbers are allowed. Be sure not to use spaces. Please use comma as delimiter.");
                        throw new Exception(message);
                    }
                }

                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;
                    var list = (List)null;
                    var folder = (Folder)null;

                    string folderUrl = null;

                    //Root folder
                    if (objectInfo.ObjectType == ObjectType.List)
                    {
                        // An object id of type List is resolved to the list's root folder, and any
                        // other type is treated as a folder id; both paths end with the folder's
                        // server-relative URL.
                        list = context.Web.Lists.GetById(objectInfo.ObjectId);
                        context.Load(list);
                        context.Load(list.RootFolder);
                        context.ExecuteWithProxy();
                        folderUrl = list.RootFolder.ServerRelativeUrl;
                    }
                    else
                    {
                        folder = context.Web.GetFolderById(objectInfo.ObjectId);
                        context.Load(folder);
                        context.ExecuteWithProxy();
                        folderUrl = folder.ServerRelativeUrl;
                    }

                    if (context.HasPendingRequest)
                        context.ExecuteWithProxy();

                    // The local file is opened before the existence check, so a missing path fails
                    // even when the upload is later cancelled.
                    using (var stream = new FileStream(path, FileMode.Open))
                    {
                        // For example, folderUrl "/sites/a/Docs" and fileName "x.docx" give
                        // "/sites/a/Docs/x.docx", which is both the existence-check target and the
                        // returned uri.
                        var newPath = string.Format("{0}/{1}", folderUrl, fileName);

                        bool doSave = true;
                        if (existsFunc != null)
                        {
                            // The existence check runs only when a callback is supplied; with a
                            // null existsFunc the upload goes ahead without it.
                            var oldFile = context.Web.GetFileByServerRelativeUrl(newPath);
                            context.Load(oldFile, fe => fe.Exists);
                            context.ExecuteQuery();

                            if (oldFile.Exists)
                            {
                                // The callback decides the conflict: true overwrites the existing
                                // file, false ends with Cancelled and nothing sent.
                                doSave = existsFunc.Invoke();
                            }
                        }

                        if (doSave)
                        {
                            // The overwrite flag is true, so an existing file at newPath is
                            // replaced whenever doSave holds.
                            Microsoft.SharePoint.Client.File.SaveBinaryDirect(context, newPath, stream, true);

                            uri = newPath;
                            result = SharePointSaveResult.Success;
                        }
                        else
                        {
                            result = SharePointSaveResult.Cancelled;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Upload file error", ex, true);

                throw;
            }
        }

        /// <summary>
        /// The first execute fetches the file's list item; KeywordsManager then sets the tag values
        /// on it, and the second execute sends the item update.
        /// </summary>
        public void AddTags(SharePointCredentials credentials, string uri, string[] tags)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;
                    var file = context.Web.GetFileByServerRelativeUrl(uri);
                    context.Load(file);
                    context.Load(file.ListItemAllFields);
                    var item = file.ListItemAllFields;
                    context.ExecuteWithProxy();

                    KeywordsManager.SetTaxKeywordValue(item, tags);

                    item.Update();
                    context.ExecuteWithProxy();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("AddTags error", ex, true);
                throw;
            }
        }

        /// <summary>
        /// With no folderId it returns the site's visible lists; with a List id it returns that
        /// list's root subfolders; otherwise it returns the subfolders of the given folder.
        /// ChildrenCount comes from loading each child's own Folders collection.
        /// </summary>
        public List<SharePointFolder> GetFolders(SharePointCredentials credentials, Guid? folderId, ObjectType? objectType)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;

                    context.Load(context.Web);
                    context.Load(context.Web.Lists);

                    // Lists are fetched first so IsCatalog and Hidden can be read; then the
                    // details of visible lists are queued and sent in one execute. The second loop
                    // applies the same filter so it reads only lists whose details were loaded.
                    if (!folderId.HasValue)
                    {
                        context.ExecuteWithProxy();
                        //Lists = first level
                        foreach (List list in context.Web.Lists)
                        {
                            //Skip catalogs and hidden lists
                            if (list.IsCatalog || list.Hidden)
                                continue;
                            context.Load(list);
                            context.Load(list.Fields);
                            context.Load(list.RootFolder.Folders);
                        }
                        context.ExecuteWithProxy();

                        var result = new List<SharePointFolder>();

                        foreach (List list in context.Web.Lists)
                        {
                            //Skip catalogs and hidden lists
                            if (list.IsCatalog || list.Hidden)
                                continue;
                            var folder = new SharePointFolder
                            {
                                Id = list.Id,
                                Name = list.Title,
                                ChildrenCount = list.RootFolder.Folders.Count,
                                Type = ObjectType.List
                            };
                            // The Scope of the list's FileRef field becomes ServerRelativeUrl;
                            // when a list has no such field, that property stays unset.
                            var field = list.Fields.Where(f => f.EntityPropertyName == "FileRef").FirstOrDefault();
                            if (field != null)
                            {
                                folder.ServerRelativeUrl = field.Scope;
                            }

                            result.Add(folder);
                        }

                        return result;
                    }
                    else
                    {
                        var result = new List<SharePointFolder>();

                        // A null objectType also falls through to the folder branch, so folderId
                        // is then taken as a folder id.
                        if (objectType == ObjectType.List)
                        {
                            var list = context.Web.Lists.GetById(folderId.Value);
                            context.Load(list);
                            context.Load(list.RootFolder);
                            context.Load(list.RootFolder.Folders);
                            context.ExecuteWithProxy();

                            // Subfolder collections are queued for every child and sent in one
                            // execute, so counting grandchildren costs one extra round trip
                            // instead of one per folder.
                            foreach (var folder in list.RootFolder.Folders)
                            {
                                context.Load(folder.Folders);
                            }
                            context.ExecuteWithProxy();

                            foreach (var folder in list.RootFolder.Folders)
                            {
                                var model = new SharePointFolder
                                {
                                    Id = folder.UniqueId,
                                    Name = folder.Name,
                                    ChildrenCount = folder.Folders.Count,
                                    Type = ObjectType.Folder,
                                    ServerRelativeUrl = folder.ServerRelativeUrl
                                };

                                result.Add(model);
                            }
                        }
                        else
                        {
                            var folder = context.Web.GetFolderById(folderId.Value);
                            context.Load(folder);
                            context.Load(folder.Folders);
                            context.ExecuteWithProxy();

                            foreach (var item in folder.Folders)
                            {
                                context.Load(item.Folders);
                            }
                            context.ExecuteWithProxy();

                            foreach (var item in folder.Folders)
                            {
                                var model = new SharePointFolder
                                {
                                    Id = item.UniqueId,
                                    Name = item.Name,
                                    ChildrenCount = item.Folders.Count,
                                    Type = ObjectType.Folder,
                                    ServerRelativeUrl = item.ServerRelativeUrl
                                };

                                result.Add(model);
                            }
                        }

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetFolders error", ex, true);

                throw;
            }
        }

        /// <summary>
        /// Builds a KQL query string, runs it through SearchExecutor, and maps the first result
        /// table into ResultRow objects. totalRows counts duplicates because duplicate trimming is
        /// switched off.
        /// </summary>
        public List<ResultRow> Search(SharePointCredentials credentials, string path, string searchString, List<ReusableItemType> objectTypes, List<string> tags, DateTime? creationDate, int pageNumber, int rowsPerPage, out int totalRows)
        {
            totalRows = 0;

            var result = new List<ResultRow>();

            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;

                    var kq = new KeywordQuery(context);

                    //The types allowed are taken from KeywordsManager.ReusableTypeTags
                    var typeFilter = new StringBuilder();

                    //ceate https://docs.microsoft.com/en-us/sharepoint/dev/general-development/keyword-query-language-kql-syntax-reference
                    //managed term filter for types
                    var filterParts = new List<string>();
                    // Each requested type must be a key of ReusableTypeTags, or the lookup throws;
                    // an empty objectTypes list leaves the group as "()".
                    foreach (var type in objectTypes)
                    {
                        filterParts.Add(string.Format("tags:{0}", KeywordsManager.ReusableTypeTags[type]));
                    }
                    var finalPart = string.Join(" OR ", filterParts);
                    // Two types mapped to tags A and B give "(tags:A OR tags:B)", which later
                    // clauses extend with AND.
                    finalPart = string.Format("({0})", finalPart);
                    typeFilter.Append(finalPart);

                    //wanted tags
                    if (tags.Count > 0)
                    {
                        // Tags are quoted so values with spaces stay single terms; ["x","y"]
                        // appends AND (tags:"x" OR tags:"y").
                        filterParts = new List<string>();
                        filterParts.AddRange(tags.Select(t => string.Format("tags:\"{0}\"", t)));
                        finalPart = string.Join(" OR ", filterParts);
                        typeFilter.AppendFormat(" AND ({0})", finalPart);
                    }

                    if (!string.IsNullOrEmpty(searchString))
                    {
                        // Colons are stripped so free text cannot act as a property restriction;
                        // "title:foo bar" becomes "titlefoo bar", ANDed onto the filter unquoted.
                        searchString = searchString.Replace(":", string.Empty);
                        searchString = string.Format(" AND {0}", searchString);
                        typeFilter.Append(searchString);
                    }

                    //creation date
                    if (creationDate.HasValue)
                    {
                        // The creation date is written as year-month-day, so only the calendar day
                        // is matched and the time of day is dropped.
                        typeFilter.AppendFormat(" AND (Created:{0:yyyy}-{0:MM}-{0:dd})", creationDate.Value);
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        // The path is resolved against _site, and the trailing * turns the PATH
                        // restriction into a prefix match over everything below it.
                        var sharepointPath = new Uri(new Uri(_site), path);
                        typeFilter.AppendFormat(" AND PATH:\"{0}*\"", sharepointPath);
                    }

                    //Only show docx document, disabled vsdx documents by now
                    typeFilter.AppendFormat(" AND FileExtension=docx");

                    kq.QueryText = typeFilter.ToString();

                    // Duplicates are kept, which is why totalRows is taken from
                    // TotalRowsIncludingDuplicates.
                    kq.TrimDuplicates = false;

                    var executor = new SearchExecutor(context);
                    // ExecuteQuery only queues the search; results holds no value until the
                    // following execute returns.
                    var results = executor.ExecuteQuery(kq);

                    context.ExecuteWithProxy();

                    if (results != null && results.Value != null)
                    {
                        var table = results.Value;
                        if (table != null && table.Count > 0)
                        {
                            // Only the first table is read; any further tables in the response are
                            // ignored.
                            var resultTable = table[0];
                            totalRows = resultTable.TotalRowsIncludingDuplicates;

                            foreach (var row in resultTable.ResultRows)
                            {
                                // Rows without Path are skipped because the relative path, the
                                // file name and the file lookup all come from it.
                                if (!row.Keys.Contains("Path"))
                                    continue;

                                var rowResult = new ResultRow();
                                rowResult.Title = row["Title"].ToString();
                                //This because the path is abolute
                                var baseUrl = new Uri(_site);
                                var relative = baseUrl.MakeRelativeUri(new Uri(row["Path"].ToString()));
                                rowResult.Path = WebUtility.UrlDecode(relative.ToString());
                                rowResult.Author = row["Author"].ToString();

                                // Size arrives in bytes and is stored in kilobytes rounded to
                                // three decimals, so 2048 becomes 2 and 1500 becomes 1.465.
                                long? size = (long?)row["Size"];
                                if (size.HasValue)
                                {
                                    rowResult.Size = Math.Round(size.Value / 1024d, 3);
                                }
                                rowResult.Rank = (double?)row["Rank"];
                                rowResult.LastModifiedTime = (DateTime?)row["LastModifiedTime"];
                                rowResult.Filename = Path.GetFileName(row["Path"].ToString());

                                // Each row costs a separate round trip, which loads the file and
                                // its list item so the row type can be detected from its tags.
                                var uri = new Uri(new Uri(_site), rowResult.Path);
                                var file = context.Web.GetFileByServerRelativeUrl(uri.AbsolutePath);

                                context.Load(file);
                                context.Load(file.ListItemAllFields);
                                context.ExecuteWithProxy();

                                var fileTags = KeywordsManager.GetFileTags(file);
                                var objectType = KeywordsManager.DetectReusableItemType(fileTags);
                                // Type stays unset when the file's tags match no reusable item
                                // type.
                                if (objectType.HasValue)
                                {
                                    rowResult.Type = objectType.ToString();
                                }

                                result.Add(rowResult);
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Search", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Tag retrieval is done entirely by KeywordsManager; this method supplies the context and
        /// the logging.
        /// </summary>
        public List<string> GetTags(SharePointCredentials credentials)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;
                    return KeywordsManager.GetTags(context);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetTags", ex, true);
                throw;
            }
        }

        /// <summary>
        /// The path must be an absolute URI; only its AbsolutePath is sent, so the host comes from
        /// the context. File.Create creates the destination or overwrites an existing file.
        /// </summary>
        public void DownloadFile(SharePointCredentials credentials, string path, string destination)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;

                    var sharepointPath = new Uri(path);

                    var fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, sharepointPath.AbsolutePath);

                    using (var responseStream = fileInfo.Stream)
                    {
                        context.ExecuteWithProxy();

                        using (var fileStream = System.IO.File.Create(destination))
                        {
                            responseStream.CopyTo(fileStream);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("DownloadFile", ex, true);
                throw;
            }
        }

        /// <summary>
        /// Only the list item is loaded, not the file's own properties; KeywordsManager reads the
        /// tags from it, and the result is copied into a new list.
        /// </summary>
        public List<string> GetFileTags(SharePointCredentials credentials, string uri)
        {
            try
            {
                var result = new List<string>();

                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;

                    var file = context.Web.GetFileByServerRelativeUrl(uri);

                    context.Load(file.ListItemAllFields);
                    context.ExecuteWithProxy();

                    result.AddRange(KeywordsManager.GetFileTags(file));
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetFileTags", ex, true);
                throw;
            }
        }

        /// <summary>
        /// The title is written to the Title column of the file's list item, and both the item and
        /// the file are updated in the same final execute.
        /// </summary>
        public void SetUnitTitle(SharePointCredentials credentials, string uri, string title)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;

                    var file = context.Web.GetFileByServerRelativeUrl(uri);

                    context.Load(file.ListItemAllFields);
                    context.Load(file.Properties);
                    context.ExecuteWithProxy();

                    file.ListItemAllFields["Title"] = title;
                    file.ListItemAllFields.Update();
                    file.Update();
                    context.ExecuteWithProxy();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SetUnitTitle", ex, true);
                throw;
            }
        }

        /// <summary>
        /// The delete is only queued by DeleteObject and is sent by the execute; any error it
        /// raises is logged and rethrown.
        /// </summary>
        public void SharepointDeleteFile(SharePointCredentials credentials, string uri)
        {
            try
            {
                using (var context = SharePointContextFactory.GetContext(credentials))
                {
                    context.Credentials = credentials.Credentials;
                    var file = context.Web.GetFileByServerRelativeUrl(uri);
                    file.DeleteObject();
                    context.ExecuteWithProxy();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("SharepointDeleteFile", ex, true);
                throw;
            }
        }

        /// <summary>
        /// UploadFile starts at Failed and moves to Success when the file is saved or Cancelled
        /// when the exists callback declines.
        /// </summary>
        public enum SharePointSaveResult
        {
            Failed,
            Success,
            Cancelled
        }
    }

    /// <summary>
    /// List selects a list's root folder in UploadFile and GetFolders; GetFolders tags top-level
    /// entries List and all subfolders Folder.
    /// </summary>
    public enum ObjectType
    {
        List,
        Folder,
    }
}
