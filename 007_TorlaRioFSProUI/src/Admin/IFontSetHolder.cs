using TorlaRio.Core.Store;
namespace TorlaRio.FSPro.UI.Admin;

/// <summary>
/// Defines an interface only for the font sets panel
/// </summary>
public interface IFontSetHolder
{
    /// <summary>
    /// Applies a given known fontset to the target named item
    /// </summary>
    bool ApplyFontSetByNamedItem(NamedItemBase targetItem);
    /// <summary>
    /// Applies a given fontset by its name, to the item it is holding internally
    /// </summary>
    bool ApplyFontSet(string fontSetName);
    /// <summary>
    /// Gets the current active fontset
    /// </summary>
    string FontSetName { get; }
    /// <summary>
    /// Refreshes the styleset list
    /// </summary>
    void RefreshStyleSets();
    /// <summary>
    /// Provides access to the fontset object
    /// </summary>
    NamedItemBase FontSet { get; }
    /// <summary>
    /// Returns true if the control has been attached to an object
    /// </summary>
    bool IsAttached { get; }
}
