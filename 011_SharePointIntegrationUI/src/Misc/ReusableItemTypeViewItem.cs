using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Misc
{
    /// <summary>
    /// A unit type as the search window lists it.
    /// </summary>
    public class ReusableItemTypeViewItem
    {
        public ReusableItemType Id { get; set; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
