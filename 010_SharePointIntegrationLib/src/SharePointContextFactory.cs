/*
 * Keeps one cached ClientContext and returns it until different credentials are passed or none
 * exists. On a change the old context is disposed, then rebuilt either through the PnP interactive
 * web login or as a plain context carrying the supplied network credentials.
 */
using System.Drawing;

using Microsoft.SharePoint.Client;

using OfficeDevPnP.Core;

namespace SharePoint.Integration.Lib
{
  public static class SharePointContextFactory
  {
    private static ClientContext _clientContext;
    private static AuthenticationManager _am;
    private static SharePointCredentials _credentials;

    public static ClientContext GetContext(SharePointCredentials credentials)
    {
      if (credentials != _credentials || _clientContext == null)
      {
        if (_clientContext != null)
        {
          // Callers still holding the previous context must not use it after this.
          _clientContext.Dispose();
          _clientContext = null;
        }
        if (credentials.WebAuth)
        {
          _credentials = credentials;
          _am = new AuthenticationManager();
          // Opens an interactive web login against the site.
          _clientContext = _am.GetWebLoginClientContext(credentials.Site, SystemIcons.Information);
       
        }
        else
        {
          var context = new ClientContext(credentials.Site)
          {
            Credentials = credentials.Credentials
          };
          _clientContext = context;
        }
      }
      return _clientContext;
    }

      
  }
}
