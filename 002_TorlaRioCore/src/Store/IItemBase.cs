/*
 * Contract for items with a location, an import flag and name suffix.
 */
namespace TorlaRio.Core.Store
{
	public interface IItemBase
	{
		string Location { get; set; }
		bool IsImported { get; set; }
		string NameSuffix { get; set; }
	}
}
