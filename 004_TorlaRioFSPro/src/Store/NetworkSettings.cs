/*
 * Builds the proxy for web requests from stored settings. Default mode returns the system default
 * proxy through a WebClient, and NoProxy or an empty URL gives null. Otherwise the URL is parsed
 * into an http proxy address, with credentials added when AuthRequired is set.
 */
using TorlaRio.Core.Helpers;
using System;
using System.Net;
using System.Security.Cryptography;

namespace TorlaRio.FSPro.Store
{
  public class NetworkSettings
  {
    public string ProxyURL { get; set; }

    public ProxyMode ProxyMode { get; set; } = ProxyMode.Default;

    public bool AuthRequired { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string Domain { get; set; }

    public bool ForceTLS12 { get; set; }

    public IWebProxy GetWebProxy()
    {
      if (this.ProxyMode == ProxyMode.Default)
        return new WebClient().Proxy;
      if (string.IsNullOrEmpty(this.ProxyURL) || this.ProxyMode == ProxyMode.NoProxy)
        return null;
      WebProxy webProxy = new WebProxy();
      UriBuilder uriBuilder = new UriBuilder();
      uriBuilder.Scheme = "http";
      string[] strArray = this.ProxyURL.ToLower().Replace("http://" , string.Empty).Split(':') ;
      string host = strArray[0];
      if (strArray.Length > 1)
        uriBuilder.Port = int.Parse(strArray[1]);
      uriBuilder.Host = host;
      webProxy.Address = uriBuilder.Uri;
      if (this.AuthRequired)
      {
        // The stored Password is protected for the current user and is decrypted here. An empty
        // value gives an empty password.
        string password = string.Empty;
        if (!string.IsNullOrEmpty(this.Password))
          password = EncryptHelper.Unprotect(this.Password , null , DataProtectionScope.CurrentUser);
        webProxy.Credentials = !string.IsNullOrEmpty(this.Domain) ? new NetworkCredential(this.UserName , password , this.Domain) : new NetworkCredential(this.UserName , password);
      }
      return webProxy;
    }
  }
}
