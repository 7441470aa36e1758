using System;
using System.Collections.Generic;

namespace TorlaRio.FSPro.Domain
{
	/// <summary>
	/// The target ids assigned to each element, keyed by the element's list id.
	/// </summary>
	public class TargetsListsDictionary : Dictionary<string, List<Guid>>
	{
	}
}
