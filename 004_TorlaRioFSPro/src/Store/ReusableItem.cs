using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
  /// <summary>
  /// Path is left out of the XML and has to be filled in again after loading.
  /// </summary>
  public class ReusableItem : NamedItemBase
  {
    public bool IsChecked { get; set; }

    public ReusableItemType Type { get; set; }

    [XmlIgnore]
    public string Path { get; set; }
  }
}
