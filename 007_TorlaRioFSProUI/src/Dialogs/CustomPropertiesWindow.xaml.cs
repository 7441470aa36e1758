/*
 * A WPF dialog that shows a list of custom property rows, keeps their check boxes mutually
 * exclusive, validates numeric text and can pass back the name of a new property. Assigning
 * CustomProperties moves the PropertyChanged subscriptions to the new rows and binds the list.
 * Checking a row runs item_PropertyChanged, which unchecks the other rows. Text edits go through
 * TextBox_TextChanged into each row's StringValue, which sets its error icon, and then SetStatus
 * enables OK only while no row shows an error. The add button opens a child dialog with the
 * existing names and closes this one with a true result if the child dialog succeeds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.UI.Themes;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomPropertiesWindow.xaml
    /// </summary>
    public partial class CustomPropertiesWindow : Window
    {
        public CustomPropertiesWindow()
        {
            InitializeComponent();
            // BackColor2 is a public static field on ThemeManager that starts as white, so the
            // window uses whatever brush that field holds when the window is built.
            this.Background = ThemeManager.BackColor2;
            this.SetWordOwner();
        }

        /// <summary>
        /// Only btnAdd_Click assigns this, just before it closes the dialog with a true result, so
        /// callers should read it only after a true result.
        /// </summary>
        public string NewName
        {
            get;
            private set;
        }

        public string NewValue
        {
            get;
            private set;
        }

        private CustomPropertyProxy[] _customProperties;
        public CustomPropertyProxy[] CustomProperties
        {
            get { return _customProperties; }
            set
            {
                // Handlers are detached from the old rows first, so replaced rows no longer
                // trigger the unchecking logic in this window.
                if (_customProperties != null)
                {
                    foreach (var item in _customProperties)
                        item.PropertyChanged -= item_PropertyChanged; 
                }

                _customProperties = value; 
                
                // The value must not be null, because the foreach would throw. An empty array is
                // accepted and simply leaves the list empty.
                foreach (var item in _customProperties)
                {
                    item.PropertyChanged += item_PropertyChanged;
                }

                lstCustomProperties.ItemsSource = CustomProperties;
            }
        }

        /// <summary>
        /// This flag blocks re-entry: unchecking the other rows raises IsChecked events on them,
        /// and those events would call this handler again.
        /// </summary>
        bool _updating = false;
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_updating) return;
            // Rows also raise ErrorIconVisibility changes from StringValue. Those events reach
            // this handler too and are ignored here.
            if (e.PropertyName != "IsChecked") return;
            _updating = true;
            var p = sender as CustomPropertyProxy;
            // Unchecking a row changes nothing else. Checking one clears all the others: with
            // three rows and the first checked, checking the third unchecks the first, so the
            // check boxes act like radio buttons.
            if (p.IsChecked)
            {
                foreach (var item in _customProperties)
                {
                    if (item != p)
                        item.IsChecked = false;
                }
            }
            _updating = false;
        }

        /// <summary>
        /// This stops at the first row whose error icon is Visible and disables OK. It enables OK
        /// only after scanning every row without finding an error.
        /// </summary>
        private void SetStatus()
        {
            foreach (var p in CustomProperties)
            {
                if (p.ErrorIconVisibility == System.Windows.Visibility.Visible)
                {
                    btnOK.IsEnabled = false;
                    return;
                }
            }

            btnOK.IsEnabled = true;
        }

        /// <summary>
        /// The type decides which editor a row shows: YesNo shows a check box, Text and Number show
        /// a text box, and Date shows a date picker. Number also turns on parse validation in
        /// StringValue.
        /// </summary>
        public enum PropertyType
        {
            Text,
            YesNo,
            Date,
            Number
        }

        /// <summary>
        /// Each object is the view model for one row. It raises change notifications only for
        /// ErrorIconVisibility and IsChecked, so PropertyType, AddMode and IsBuiltIn should be set
        /// before the row is bound.
        /// </summary>
        public class CustomPropertyProxy : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;


            public CustomPropertyProxy()
            {
                // The icon starts Collapsed, but the StringValue setter uses Hidden for "no
                // error". As a result, the first valid assignment changes Collapsed to Hidden and
                // raises a notification.
                ErrorIconVisibility = Visibility.Collapsed;
            }

            public PropertyType PropertyType { get; set; }
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public bool IsBuiltIn { get; set; }
            public bool CanDelete { get; set; }
            public bool AddMode { get; set; }

            /// <summary>
            /// AddVisibility and SetVisibility are exact opposites, so one of them is always
            /// Visible, depending on AddMode.
            /// </summary>
            public Visibility AddVisibility
            {
                get
                {
                    return AddMode ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility SetVisibility
            {
                get
                {
                    return !AddMode ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Built-in rows use Hidden rather than Collapsed, so the empty delete slot still takes
            /// up space and the rows stay aligned.
            /// </summary>
            public Visibility DeleteVisibility
            {
                get
                {
                    return IsBuiltIn ? Visibility.Hidden : Visibility.Visible;
                }
            }

            private string _stringValue;
            public string StringValue
            {
                get { return _stringValue; }
                set
                {
                    _stringValue = value;

                    float numValue;
                    // The error icon appears only for Number rows whose text float.TryParse
                    // rejects. For example, "12" hides it, while "abc" or empty text shows it.
                    // Text, YesNo and Date rows always hide it.
                    var vis = (PropertyType == PropertyType.Number && !float.TryParse(_stringValue, out numValue))
                                  ? System.Windows.Visibility.Visible
                                  : System.Windows.Visibility.Hidden;

                    // A notification is raised only when the visibility actually changes, so
                    // repeated valid keystrokes raise nothing.
                    if (vis != ErrorIconVisibility)
                    {
                        ErrorIconVisibility = vis;
                        OnPropertyChanged("ErrorIconVisibility");
                    }
                }
            }
            public bool BoolValue { get; set; }
            public DateTime DateValue { get; set; }
            public Object Tag { get; set; }

            public Visibility CheckBoxVisibility
            {
                get
                {
                    return this.PropertyType == PropertyType.YesNo ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility TextBoxVisibility
            {
                get
                {
                    return (this.PropertyType == PropertyType.Text || this.PropertyType == PropertyType.Number) ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility DatePickerVisibility
            {
                get
                {
                    return this.PropertyType == PropertyType.Date ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility ErrorIconVisibility
            {
                get;
                set;
            }

            private bool _isChecked;
            public bool IsChecked
            {
                get
                {
                    return _isChecked;
                }
                set
                {
                    // Returning early when the value is unchanged means clearing rows that are
                    // already unchecked raises no events.
                    if (_isChecked == value) return; 
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            protected void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes this modal window and makes ShowDialog return
            // true to the caller.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text box's DataContext is cast to the row it belongs to. The new text is stored
            // first so that SetStatus sees the updated error state.
            var tb = (TextBox)sender;
            ((CustomPropertyProxy)tb.DataContext).StringValue = tb.Text;
            SetStatus();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The child dialog receives the names of every current row.
            var dlg = new NewCustomPropertyWindow { Existing = (from x in _customProperties select x.Name).ToList() };
            dlg.Owner = this;
            if (UIMgr.InitAndShowDialogWithResult(dlg, false))
            {
                // The new name is kept, and this dialog closes with a true result so the caller
                // can read NewName.
                NewName = dlg.Name;
                this.DialogResult = true;
            }
        }
    }
}
