/*
 * Chooses a template by where an item is drawn. The closed combo box's selection area gets
 * CollapsedTemplate, and entries in the drop-down list get ExpandedTemplate.
 */
using System.Windows.Controls;
using System.Windows;

namespace TorlaRio.FSPro.UI.TemplateSelectors
{
    public class ComboBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ExpandedTemplate
        {
            get;
            set;
        }

        public DataTemplate CollapsedTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The container must be a ContentPresenter, or this cast throws.
            ContentPresenter presenter = (ContentPresenter)container;

            if (presenter.TemplatedParent is ComboBox)
            {
                return CollapsedTemplate;
            }

            return ExpandedTemplate;
        }
    }
}
