using Microsoft.SharePoint.Client;
using System;

namespace SharePoint.Integration.Lib
{
    /// <summary>
    ///  Class for handling SharePoint credentials
    /// </summary>
    public class SharePointCredentials : IEquatable<SharePointCredentials>
    {
        // Fields

        private SharePointOnlineCredentials _credentials;
        private string _site;
        private bool _webAuth;
        private bool _forceTLS12 = false;

        // Constructors

        /// <summary>
        ///  Create a SharePointCredentials object
        /// </summary>
        /// <param name="site">String target site URL string</param>
        /// <param name="userName">Login user email string</param>
        /// <param name="password">Login user password string</param>
        /// <param name="useWebAuth">Credentials mode boolean</param>
        public SharePointCredentials(string site, string userName, string password, bool useWebAuth)
        {
            _site = site;
            _webAuth = useWebAuth;

            // In web sign-in mode no credentials object is built, so Credentials stays null and
            // userName and password are ignored.
            if (!useWebAuth)
            {
                System.Security.SecureString securePassword = new System.Security.SecureString();

                // Password must not be null in this mode, or ToCharArray throws.
                foreach (char chr in password.ToCharArray()) securePassword.AppendChar(chr);
                _credentials = new SharePointOnlineCredentials(userName, securePassword);
            }
        }

        // Properties

        /// <summary>
        /// Force TLS1.2 boolean flag
        /// </summary>
        public bool ForceTLS12
        {
            get { return _forceTLS12; }
            set { _forceTLS12 = value; }
        }

        /// <summary>
        /// User credentials wrapper property
        /// </summary>
        public SharePointOnlineCredentials Credentials
        {
            get { return _credentials; }
        }

        public bool WebAuth
        {
            get { return _webAuth; }
        }

        public string Site
        {
            get { return _site; }
        }

        /// <summary>
        /// IEquatable<SharePointCredentials>.Equals implementation.
        /// This will be called, for example, 
        /// when Contains determines whether a SharePointCredentials 
        /// object exists in the list.
        /// </summary>
        /// <param name="other">Credentials param for equality comparison</param>
        /// <returns></returns>
        public bool Equals(SharePointCredentials other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Compare site target URL
            if (_site != other._site)
            {
                return false;
            }

            // If custom and webauth mode differs
            if (_webAuth != other._webAuth)
            {
                return false;
            }

            // If both are custom mode, compare user login
            if (!_webAuth)
            {
                // Only user names are compared, case-sensitively; password and ForceTLS12 play no
                // part, so logins differing only by password are equal.
                if (other.Credentials != null && _credentials.UserName != other.Credentials.UserName)
                {
                    return false;
                }
            }
            
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SharePointCredentials);
        }

        public static bool operator ==(SharePointCredentials obj1, SharePointCredentials obj2)
        {
            // Object.Equals handles null on either side before calling the overridden Equals, so
            // two nulls compare equal.
            return Object.Equals(obj1, obj2);
        }

        public static bool operator !=(SharePointCredentials obj1, SharePointCredentials obj2)
        {
            return !Object.Equals(obj1, obj2);
        }

        // If Equals() returns true for a pair of objects, 
        // GetHashCode must return the same value for these objects.
        public override int GetHashCode()
        {
            // Hashes only site and mode, which Equals always checks; user name is left out, so
            // logins differing only by user share a hash but stay unequal.
            return (_site ?? string.Empty).GetHashCode() ^ _webAuth.GetHashCode();
        }
    }
}
