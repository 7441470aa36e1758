using SharePoint.Integration.Lib;
using TorlaRio.Core.Store;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Store;

namespace SharePoint.Integration.UI
{
  /// <summary>
  /// Holds the SharePoint sign-in of the session. The credentials are built from the stored account
  /// (FSPro5Settings.SharePointAccountSettings); when it has no site, or no saved password outside
  /// web sign-in, the UI manager's login window asks for one. Reset forgets them, so the next call
  /// reads the stored account again.
  /// </summary>
  public static class AuthManager
  {
    #region Fields

    private static IUIManager _uiManager;
    private static SharePointCredentials _credentials;

    #endregion

    #region Methods

    public static void Initialize(IUIManager uiManager)
    {
      _uiManager = uiManager;
    }

    /// <summary>
    /// Returns null when the login window is cancelled.
    /// </summary>
    public static SharePointCredentials GetCredentials()
    {
      if (_credentials == null)
      {
        var account = StoreHelper.ReadOrDefault<FSPro5Settings>()?.SharePointAccountSettings;
        if (account == null
            || string.IsNullOrEmpty(account.Site)
            || (!account.UseWebAuth && (string.IsNullOrEmpty(account.UserName) || string.IsNullOrEmpty(account.Password))))
        {
          account = _uiManager?.LaunchSharePointAuthWindow(true);
        }

        if (account != null)
        {
          _credentials = new SharePointCredentials(account.Site, account.UserName, account.GetUnprotectedPassword(), account.UseWebAuth);
        }
      }

      return _credentials;
    }

    public static void Reset()
    {
      _credentials = null;
    }

    #endregion
  }
}
