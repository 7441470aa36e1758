using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
	public enum TargetLocation { Local, Document }
	/// <summary>
	/// Publish is a serialization destination but not a place a target is stored.
	/// </summary>
	public enum TargetSerializationDestination { Local, Document, Publish }
}
