// Stands in for SharePoint's client runtime (Microsoft.SharePoint.Client, CSOM): the context that
// batches loads and changes and sends them with ExecuteQuery, client objects and collections, and
// the SharePoint Online credentials. ExecuteQuery signs in against the in-memory SharePointSite at
// the context's URL (see SharePointSite.cs) and then runs the batch on it in order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using Stubs.SharePoint;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        internal readonly string Url;
        internal readonly List<Action> Batch = new List<Action>();
        /// <summary>The site the last sign-in reached, and who signed in.</summary>
        internal SharePointSite Server;
        internal string UserName;
        /// <summary>Set by the web login stand-in: the browser session signs in, not Credentials.</summary>
        internal bool WebLogin;

        public ClientRuntimeContext(string webFullUrl) { Url = webFullUrl; }

        public ICredentials Credentials { get; set; }

        public bool HasPendingRequest => Batch.Count > 0;

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>Queues the load; the object's properties can be read after ExecuteQuery. With
        /// retrievals, a missing object is no error (File.Exists reads false) and the client
        /// objects that the retrievals name are loaded too.</summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            Batch.Add(() =>
            {
                clientObject.Fetch(retrievals.Length > 0);
                foreach (var r in retrievals)
                {
                    var body = r.Body is UnaryExpression u ? u.Operand : r.Body;
                    if (typeof(ClientObject).IsAssignableFrom(body.Type) && clientObject.Data != null)
                        ((ClientObject)r.Compile()(clientObject)).Fetch(false);
                }
            });
        }

        public IEnumerable<T> LoadQuery<T>(ClientObjectCollection<T> clientObjects) where T : ClientObject
        {
            Load(clientObjects);
            return clientObjects;
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            var cast = ClientObject.New<T>(this, obj.Path);
            cast.Data = obj.Data;
            cast.Loaded = obj.Loaded;
            return cast;
        }

        /// <summary>Signs in, then runs the queued loads and changes in order; the first that fails
        /// stops the batch with a ServerException, the ones before it stay done.</summary>
        public virtual void ExecuteQuery()
        {
            SignIn();
            var batch = Batch.ToList();
            Batch.Clear();
            foreach (var step in batch)
                step();
        }

        /// <summary>One request to the site: the ExecutingWebRequest handlers see it, then the
        /// site checks who is calling.</summary>
        internal SharePointSite SignIn()
        {
            var site = SharePointSite.Find(Url);
            if (site == null)
                throw new WebException("The remote name could not be resolved: '" + new Uri(Url).Host + "'", WebExceptionStatus.NameResolutionFailure);
            var request = (HttpWebRequest)WebRequest.Create(Url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery");
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(request)));
            if (WebLogin)
            {
                UserName = site.Users.Keys.FirstOrDefault() ?? throw new IdcrlException("The web login found no account for this site.");
            }
            else
            {
                var credentials = Credentials as SharePointOnlineCredentials;
                if (credentials == null)
                    throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
                if (!site.Users.TryGetValue(credentials.UserName, out var password) || password != credentials.Password)
                    throw new IdcrlException("The sign-in name or password does not match one in the Microsoft account system.");
                UserName = credentials.UserName;
            }
            Server = site;
            return site;
        }

        public void Dispose() { Batch.Clear(); }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Web _web;
        private Site _site;

        public ClientContext(string webFullUrl) : base(webFullUrl) { }

        public Web Web => _web ?? (_web = new Web(this, () => Server));
        public Site Site => _site ?? (_site = new Site(this, () => Server));
    }

    /// <summary>A handle on an object of the site, found by its path when a batch runs.</summary>
    public class ClientObject
    {
        internal Func<object> Path;
        internal object Data;
        internal bool Loaded;

        internal ClientObject(ClientRuntimeContext context, Func<object> path)
        {
            Context = context;
            Path = path;
        }

        public ClientRuntimeContext Context { get; }

        internal static T New<T>(ClientRuntimeContext context, Func<object> path) where T : ClientObject =>
            (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { context, path }, null);

        internal virtual void Fetch(bool mayBeMissing)
        {
            Data = Path();
            Loaded = true;
            if (Data == null && !mayBeMissing)
                throw new ServerException(GetType().Name + " not found.");
        }

        /// <summary>The loaded object, for reading a property.</summary>
        internal T Get<T>() where T : class
        {
            if (!Loaded || Data == null)
                throw new PropertyOrFieldNotInitializedException();
            return (T)Data;
        }

        /// <summary>The object as the site has it now, for a change that runs in a batch.</summary>
        internal T Resolve<T>() where T : class => Path() as T ?? throw new ServerException(GetType().Name + " not found.");

        internal void Queue(Action change) => Context.Batch.Add(change);
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        private List<T> _items;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<object> path) : base(context, path) { }

        internal override void Fetch(bool mayBeMissing)
        {
            base.Fetch(mayBeMissing);
            _items = ((IEnumerable)Data).Cast<object>().Select(d =>
            {
                var item = New<T>(Context, () => d);
                item.Data = d;
                item.Loaded = true;
                return item;
            }).ToList();
        }

        private List<T> Items => _items ?? throw new PropertyOrFieldNotInitializedException();

        public int Count => Items.Count;

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class WebRequestExecutor
    {
        internal WebRequestExecutor(HttpWebRequest request) { WebRequest = request; }
        public HttpWebRequest WebRequest { get; }
    }

    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor executor) { WebRequestExecutor = executor; }
        public WebRequestExecutor WebRequestExecutor { get; }
    }

    /// <summary>Stand-in for SharePoint Online sign-in: holds the name and password that the site
    /// checks on each request.</summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        internal readonly string Password;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            UserName = username;
            var bstr = Marshal.SecureStringToBSTR(password);
            try { Password = Marshal.PtrToStringBSTR(bstr); }
            finally { Marshal.ZeroFreeBSTR(bstr); }
        }

        public string UserName { get; }

        public NetworkCredential GetCredential(Uri uri, string authType) => new NetworkCredential(UserName, Password);
    }

    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
    }

    public class PropertyOrFieldNotInitializedException : InvalidOperationException
    {
        public PropertyOrFieldNotInitializedException() : base("The property or field has not been initialized. It has not been requested or the request has not been executed.") { }
    }

    /// <summary>A sign-in that SharePoint Online refuses.</summary>
    public class IdcrlException : Exception
    {
        public IdcrlException(string message) : base(message) { }
    }
}
