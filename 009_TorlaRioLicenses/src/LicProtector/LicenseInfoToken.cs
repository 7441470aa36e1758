using System;
using TorlaRio.Core.License;

namespace TorlaRio.Licenses.LicProtector
{
	/// <summary>
	/// Reads the licence component's module tokens into the product's licence types.
	/// </summary>
	public static class LicenseInfoToken
	{
		/// <summary>
		/// The LTY token, by LicenseType name or number. A missing or unknown type is a plain
		/// yes/no licence, bound to neither a computer nor a user.
		/// </summary>
		public static LicenseType LicenseTypeInfo(string token)
		{
			return Enum.TryParse(token, true, out LicenseType type) && Enum.IsDefined(typeof(LicenseType), type) ? type : LicenseType.YesNo;
		}
	}
}
