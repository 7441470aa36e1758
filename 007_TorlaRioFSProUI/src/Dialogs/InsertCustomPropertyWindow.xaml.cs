/*
 * Shows a modal WPF dialog that lists custom properties, lets the user pick one to insert, create
 * a new text property, or delete one. Choosing an item enables Insert, and either Insert or a
 * double-click on a selected item closes the dialog with a true result, after which the caller
 * reads SelectedProperty. CustomProperties must be set before the window opens, and
 * AddDocumentProperty must be set before New is used. Deletion runs the DeleteProperty callback
 * first, then rebuilds the list.
 */
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for InsertCustomPropertyWindow.xaml
    /// </summary>
    public partial class InsertCustomPropertyWindow : Window, INotifyPropertyChanged
    {
        public delegate string DeletePropertyHandler(CustomPropertiesWindow.CustomPropertyProxy proxy);

        ObservableCollection<CustomPropertiesWindow.CustomPropertyProxy> _customProperties;
        public event PropertyChangedEventHandler PropertyChanged;

        public Action<CustomPropertiesWindow.CustomPropertyProxy> AddDocumentProperty { get; set; }
        public DeletePropertyHandler DeleteProperty { get; set; }
        public string NewName { get; private set; }
        public string NewValue { get; private set; }
        public CustomPropertiesWindow.CustomPropertyProxy SelectedProperty { get { return lstCustomProperties.SelectedItem as CustomPropertiesWindow.CustomPropertyProxy; } }

        public ObservableCollection<CustomPropertiesWindow.CustomPropertyProxy> CustomProperties
        {
            get { return _customProperties; }
            set
            {
                _customProperties = value;
                // Assigning a new collection rebinds the list, so replacing the whole collection
                // is enough to refresh what is shown.
                lstCustomProperties.ItemsSource = CustomProperties;
            }
        }

        public InsertCustomPropertyWindow()
        {
            InitializeComponent();
            lstCustomProperties.SelectionChanged += lstCustomProperties_SelectionChanged;
            // Runs once at construction, when nothing is selected yet, so Insert starts disabled.
            SetStatus();
            WindowsHelper.SetWordOwner(this);
        }
        void lstCustomProperties_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetStatus();
        }

        void SetStatus()
        {
            btnInsert.IsEnabled = lstCustomProperties.SelectedItem != null;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var prop = (sender as FrameworkElement).DataContext as CustomPropertiesWindow.CustomPropertyProxy;
            // A property with CanDelete false only shows a message, and the list is left
            // unchanged.
            if (prop.CanDelete == false)
            {
                UIMessages.CannotDeleteCustomProperty.Show();
            }
            else
            {
                DeleteProperty?.Invoke(prop);
                // Builds a new collection with every item except prop and assigns it through the
                // setter, which rebinds the ListBox.
                CustomProperties = new ObservableCollection<CustomPropertiesWindow.CustomPropertyProxy>(CustomProperties.Where(x => x != prop));
                OnPropertyChanged("CustomProperties");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current names to the new-property dialog as Existing. _customProperties
            // must already be set here, or this line throws.
            NewCustomPropertyWindow dialog = new NewCustomPropertyWindow { Existing = _customProperties.Select(x => x.Name).ToList() };
            dialog.Owner = this;
            if (UIMgr.InitAndShowDialogWithResult(dialog, false))
            {
                var proxy = new CustomPropertiesWindow.CustomPropertyProxy();
                // The entered name is used as both Name and DisplayName, and every new property
                // gets the Text type.
                proxy.Name = proxy.DisplayName = dialog.NewName;
                proxy.PropertyType = CustomPropertiesWindow.PropertyType.Text;
                // Adding to the observable collection shows the item in the list at once, and the
                // callback then adds it to the document.
                _customProperties.Add(proxy);
                AddDocumentProperty(proxy);
            }
        }

        private void lstCustomProperties_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on empty space leaves the selection null, so the dialog stays open.
            if (lstCustomProperties.SelectedItem != null)
            {
                DialogResult = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each text is looked up by key, with the English string as the fallback.
            Title = TranslationHelper.GetTranslation("Windows.InsertCustomPropertyWindow", "Add and Insert Custom Field");
            lblDescription.Text = TranslationHelper.GetTranslation("Controls.InsertCustomPropertyWindow.lblDescription", "Select and Insert Field");
        }
    }
}
