// Stand-in for the MultiSelectComboBox control that 011's XAML uses: a drop-down whose items
// are ticked on and off into SelectedItems.
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MultiSelectComboBox
{
    /// <summary>
    /// Choosing an item in the list adds it to SelectedItems, or takes it out when it is there
    /// already; the box shows the chosen items (a dictionary's values), comma-separated.
    /// SelectedItems is the bound collection itself: a list, or a dictionary whose list items
    /// are its KeyValuePairs.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IEnumerable), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MultiSelectComboBox)d).ShowSelection()));

        private bool _showing;

        public MultiSelectComboBox()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        public IEnumerable SelectedItems { get => (IEnumerable)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Selections made while the chosen items' text is shown are not the user's.
            if (_showing || SelectedItem == null)
                return;
            var item = SelectedItem;
            if (SelectedItems is IDictionary dict)
            {
                // The items of a dictionary's list are its KeyValuePairs.
                var key = item.GetType().GetProperty("Key").GetValue(item);
                if (dict.Contains(key)) dict.Remove(key); else dict.Add(key, item.GetType().GetProperty("Value").GetValue(item));
            }
            else if (SelectedItems is IList list)
            {
                if (list.Contains(item)) list.Remove(item); else list.Add(item);
            }
            SelectedItem = null;
            ShowSelection();
        }

        private void ShowSelection()
        {
            _showing = true;
            var chosen = SelectedItems is IDictionary dict ? dict.Values : SelectedItems;
            Text = chosen == null ? string.Empty : string.Join(", ", chosen.Cast<object>());
            _showing = false;
        }
    }
}
