/*
 * Runs client-object-model queries through a proxy taken from stored settings. Each
 * ExecuteWithProxy attaches the handler for one ExecuteQuery and detaches it afterwards. The
 * handler sets the proxy on the outgoing web request.
 */
using System.Net;

using TorlaRio.FSPro.Store;
using TorlaRio.Core.Store;
using Microsoft.SharePoint.Client;

namespace SharePoint.Integration.Lib
{
  public static class SharePointContextExtensions
  {
    public static void ExecuteWithProxy(this ClientContext context)
    {
      context.ExecutingWebRequest += Context_ExecutingWebRequest;
      context.ExecuteQuery();
      context.ExecutingWebRequest -= Context_ExecutingWebRequest;
    }

    public static void ExecuteWithProxy(this ClientRuntimeContext context)
    {
      context.ExecutingWebRequest += Context_ExecutingWebRequest;
      context.ExecuteQuery();
      context.ExecutingWebRequest -= Context_ExecutingWebRequest;
    }
    
    /// <summary>
    /// Settings are read again on every request; missing settings, network settings or proxy leave
    /// the request unchanged.
    /// </summary>
    private static void Context_ExecutingWebRequest(object sender, WebRequestEventArgs e)
    {
      var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
      if (settings is null || settings.NetworkSettings is null)
      {
        return;
      }
      IWebProxy proxy = settings.NetworkSettings.GetWebProxy();
      if (proxy != null)
      {
        e.WebRequestExecutor.WebRequest.Proxy = proxy;
      }
    }
  }
}
