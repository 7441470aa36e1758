/*
 * Elements carrying extra info text, or an InfoType that XmlSerializer may skip.
 */
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Store
{
	public interface IExtraInfoItem
	{
		string ExtraInfo { get; set; }
	}

	public interface IInfoTypeEl
	{
		InfoType InfoType { get; set; }
		bool ShouldSerializeInfoType();
	}
}
