/*
 * Declares a two-value enum separating a single style detail from several.
 */
namespace TorlaRio.FSPro.UI.Enums;

public enum NameType
{
    StyleDetail,
    MultiStyleDetail
}
