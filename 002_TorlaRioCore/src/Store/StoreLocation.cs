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
		/// Names the other parts use; StoreRegistry.LocationOf maps each to a folder above or to a
		/// known Windows folder.
		/// </summary>
		ProgramFilesFS,
		Program,
		PluginFolder,
		System,
		Builtin,
		CatalogData,
		DataAppUserRoaming,
		CurrentUserApplicationData,
		AppData,
		Application,
		User,
		UserData,
		UserDocs,
		Logs,
		CurrentUser,
		Suite,
		Temporary,
		WorkgroupOrUser,
		MyDocuments,
		NormalTemplate,
	}
}
