/*
 * Store items whose width and height may each be null.
 */
namespace TorlaRio.FSPro.Store
{
	public interface ISizedItem
	{
		long? Width { get; set; }
		long? Height { get; set; }
	}
}
