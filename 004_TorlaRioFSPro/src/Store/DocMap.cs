namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// An element that opens a map-like unit of the outline: a section (and the headings above it)
    /// or a map.
    /// </summary>
    public abstract class DocMap : DocParentElement
    {
    }
}
