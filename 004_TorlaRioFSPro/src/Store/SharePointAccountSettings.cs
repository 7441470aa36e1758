/*
 * Holds SharePoint account settings. The password is kept in protected form scoped to the current
 * user: SetAndProtectPassword writes it and GetUnprotectedPassword reads it back, and empty input
 * maps to an empty string in both directions.
 */
using TorlaRio.Core.Helpers;
using System.Security.Cryptography;

namespace TorlaRio.FSPro.Store
{
  public class SharePointAccountSettings
  {
    public string Site { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public void SetAndProtectPassword(string password)
    {
      if (string.IsNullOrEmpty(password))
        this.Password = string.Empty;
      else
        this.Password = EncryptHelper.Protect(password , null , DataProtectionScope.CurrentUser);
    }

    public string GetUnprotectedPassword()
    {
      return string.IsNullOrEmpty(this.Password) ? string.Empty : EncryptHelper.Unprotect(this.Password , null , DataProtectionScope.CurrentUser);
    }

    public bool SavePassword { get; set; }

    public bool UseWebAuth { get; set; }

    public bool ForceTLS12 { get; set; }
  }
}
