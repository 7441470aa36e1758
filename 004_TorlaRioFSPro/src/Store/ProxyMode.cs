namespace TorlaRio.FSPro.Store
{
	/// <summary>
	/// Mutually exclusive proxy server config
	/// </summary>
	public enum ProxyMode
	{
		/// <summary>
		/// Default leaves proxy handling to the system setting.
		/// </summary>
		Default,
		NoProxy,
		Custom
	}
}
