using System.Reflection.Emit;
using System.Resources;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace TorlaRio.Core.Store
{
	/// <summary>
	/// Special folder locations.
	/// </summary>
	public enum StoreLocation
	{
		/// <summary>
		/// LogHelper reads its log folder from the Local location.
		/// </summary>
		ProgFiles,
		ProgFilesData,
		ProgFilesDataLang,
		Roaming,
		RoamingData,
		Local,
		LocalData,

		/// <summary>
		/// The user's documents folder and Word's user templates folder.
		/// </summary>
		MyDocuments,
		NormalTemplate,
	}
}
