/*
 * Lets dictionaries and sets treat strings differing only in letter case as equal, hashing each by
 * its upper-case form.
 */
using System;
using System.Collections.Generic;

namespace TorlaRio.Core
{
	public class UpperStringEqualityComparer: IEqualityComparer<string>
	{
		#region IEqualityComparer<string> Members

		public bool Equals(string x, string y)
		{
			return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
		}

		public int GetHashCode(string obj)
		{
			return obj.ToUpper().GetHashCode();
		}

		#endregion
	}
}
