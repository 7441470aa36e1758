/*
 * Picks the data template for each style group in the style set detail view from its Group value.
 * Custom groups are shown expanded only when a system setting allows it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorlaRio.FSPro.UI.Admin
{
    public class StyleSetDetailItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CommonTemplate { get; set; }
		public DataTemplate ListTemplate { get; set; }
		public DataTemplate TocTemplate { get; set; }
        public DataTemplate CollapsedGroupTemplate { get; set; }
        public DataTemplate CustomGroupTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var styleGroup = item as StyleSetDetail.StyleGroup;
		    // Items that are not style groups fall back to the base selector.
		    if (styleGroup == null)
		        return base.SelectTemplate(item, container);

            if (styleGroup.Group == FSPro.Store.FontSet.TypeGroup.Note
                || styleGroup.Group == FSPro.Store.FontSet.TypeGroup.Miscellaneous
                || styleGroup.Group == FSPro.Store.FontSet.TypeGroup.NotSet)
            {
                return this.CollapsedGroupTemplate;
            }

		    if (styleGroup.Group == FSPro.Store.FontSet.TypeGroup.List)
			{
				return this.ListTemplate;
			}

			if (styleGroup.Group == FSPro.Store.FontSet.TypeGroup.TOC)
			{
				return this.TocTemplate;
			}

			if (styleGroup.Group == FSPro.Store.FontSet.TypeGroup.Custom)
			{
				var allowCustomStyle = Core.SystemSettings.Instance.GetSetting("AllowCustomStyles");
				// The comparison ignores case, so "True" or "TRUE" enables custom styles. Any
				// other value, including null, leaves the group collapsed.
				if (string.Compare(allowCustomStyle, "true", true) == 0)
                    return this.CustomGroupTemplate;
                return this.CollapsedGroupTemplate;
				
			}
            // Every other group value gets the shared common template.
            return CommonTemplate;
        }
    }
}
