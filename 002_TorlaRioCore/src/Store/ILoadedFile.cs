/*
 * Contract exposing a loaded file's name and path as settable properties.
 */
namespace TorlaRio.Core.Store
{
	public interface ILoadedFile
	{
		string FileName { get; set; }
		string FilePath { get;set; }
	}
}
