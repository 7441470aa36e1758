// Stands in for PnP's AuthenticationManager (OfficeDevPnP.Core): the web login opens no browser
// here; its context signs in to the in-memory site as the first account that the site holds, as if
// that account had logged in through the browser window.
using System.Drawing;
using Microsoft.SharePoint.Client;

namespace OfficeDevPnP.Core
{
    public class AuthenticationManager
    {
        public ClientContext GetWebLoginClientContext(string siteUrl, Icon icon = null) => new ClientContext(siteUrl) { WebLogin = true };
    }
}
