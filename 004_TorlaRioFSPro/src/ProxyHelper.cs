/*
 * Returns WebClient's default proxy unless the stored FSPro5Settings contain network settings,
 * whose proxy then takes precedence.
 */
using System.Net;
using TorlaRio.FSPro.Store;
using TorlaRio.Core.Store;

namespace TorlaRio.FSPro
{
    public static class ProxyHelper
    {
		public static IWebProxy GetProxy()
		{
			WebClient proxyClient = new WebClient();
			IWebProxy proxy = proxyClient.Proxy;
			// ReadOrDefault can yield null, which the check below handles by keeping the default
			// proxy.
			var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
			if (settings != null && settings.NetworkSettings != null)
			{
				proxy = settings.NetworkSettings.GetWebProxy();
			}
			return proxy;
		}
	}
}
