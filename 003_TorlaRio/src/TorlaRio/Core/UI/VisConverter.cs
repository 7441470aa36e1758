using System.Windows;

namespace TorlaRio.Core.UI
{
    public static class VisConverter
    {
        /// <summary>
        /// Visible for true; false collapses the element, so it takes no room.
        /// </summary>
        public static Visibility VisibilityValue(this bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
