/*
 * A WPF dialog that lists strings as checkable choices and reports which ones the user checked.
 * Setting ChoiceStrings wraps each string in a Choice, subscribes to its change event and makes
 * the window its own DataContext. ChoiceStrings must therefore be set before SelectedStrings,
 * SelectAll or any checking are used, because _choices stays null until then. When a check
 * changes, choice_PropertyChanged may copy that state to other highlighted rows, and SetControls
 * then recomputes IsOperationEnabled. The shared updating flag stops both from running during bulk
 * changes.
 */
using TorlaRio.Core.I18n;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for MultiStyleEditSelectionForm.xaml
    /// </summary>
    public partial class MultiStyleEditSelectionForm : Window, INotifyPropertyChanged
    {
        private string _topic;
        public string Topic
        {
            get { return _topic; }
            set
            {
                // Only "Edit" and "Delete" change the topic; any other value, including null,
                // keeps the previous text and raises no notification.
                if (value == "Edit")
                {
                    _topic = TranslationHelper.GetTranslation("Controls.MultiStyleEditSelectionForm.lblTopicEdit", "Select styles to edit");
                    OnPropertyChanged(new PropertyChangedEventArgs("Topic"));
                }
                if (value == "Delete")
                {
                    _topic = TranslationHelper.GetTranslation("Controls.MultiStyleEditSelectionForm.lblTopicDelete", "Select styles to Delete");
                    OnPropertyChanged(new PropertyChangedEventArgs("Topic"));
                }
            }
        }
        private string[] _choiceStrings;
        public string[] ChoiceStrings
        {
            get { return _choiceStrings; }
            set
            {
                _choiceStrings = value;
                // A null array makes Select throw, so the setter needs a non-null value.
                Choices = _choiceStrings.Select(str => new Choice { DisplayText = str }).ToArray();
                // Each new Choice is subscribed here so that checking it runs
                // choice_PropertyChanged.
                foreach (Choice choice in _choices) choice.PropertyChanged += choice_PropertyChanged;
                // The DataContext is assigned only after Choices exist, so bindings resolve
                // against a filled list.
                DataContext = this;
            }
        }

        private bool _singleSelection;
        public bool SingleSelection
        {
            get { return _singleSelection; }
            set
            {
                _singleSelection = value;
                // Extended lets the user highlight several rows with Shift or Ctrl, which
                // choice_PropertyChanged then treats as a group.
                SelectionMode = _singleSelection ? SelectionMode.Single : SelectionMode.Extended;
            }
        }

        private SelectionMode _selectionMode;
        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                _selectionMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectionMode"));
            }
        }

        private bool updating;
        private void choice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Setting Selected inside the loop below raises this handler again for each row, and
            // this guard stops that recursion.
            if (updating) return;
            var selectedChoice = sender as Choice;

            // For example, with three rows highlighted and one of them checked, all three become
            // checked. With one row highlighted, or a checked row outside the highlight, only that
            // row changes.
            if (listBox2.SelectedItems.Count > 1 && listBox2.SelectedItems.Contains(selectedChoice))
            {
                updating = true;
                foreach (Choice choice in listBox2.SelectedItems)
                    choice.Selected = selectedChoice.Selected;
                updating = false;
            }
            SetControls();
        }

        private void SetControls()
        {
            // During bulk updates this is skipped, and SelectAll sets IsOperationEnabled itself.
            if (updating) return;
            bool atleastOneSelected = false; 
            foreach (Choice choice in _choices)
            {
               if (choice.Selected) {
                    atleastOneSelected = true;
                    break;
               }
            }
            // The operation stays enabled while at least one choice is checked, and is disabled
            // when none are or the list is empty.
            if (atleastOneSelected)
                IsOperationEnabled = true;
            else
                IsOperationEnabled = false;
        }



        public HashSet<string> SelectedStrings
        {
            get
            {
                // Duplicate display strings collapse into a single entry in the set.
                return new HashSet<string>(Choices.Where(choice => choice.Selected).Select(choice => choice.DisplayText));
            }
        }

        private Choice[] _choices;
        public Choice[] Choices
        {
            get { return _choices; }
            set
            {
                _choices = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Choices"));
            }
        }

        public class Choice : INotifyPropertyChanged
        {
            private bool _selected;
            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Selected"));
                }
            }
            public string DisplayText { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null) PropertyChanged(this, e);
            }
        }



        bool _selectAll;
        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                if (_selectAll == value) return;
                // Suppressing the per-row handler avoids one SetControls pass per choice. The
                // enabled flag is set directly instead, since all rows now share the value.
                updating = true;
                foreach (var choice in Choices)
                    choice.Selected = value;
                updating = false;
                IsOperationEnabled = value;
                _selectAll = value;
            }
        }

        public MultiStyleEditSelectionForm()
        {
            InitializeComponent();
            Title = TranslationHelper.GetTranslation("Windows.MultiStyleEditSelectionForm", "Select Styles");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes a window that was opened with ShowDialog, and that
            // call returns this value.
            this.DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        bool isOperationEnabled;
        public bool IsOperationEnabled
        {
            get { return isOperationEnabled; }
            set
            {
                isOperationEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsOperationEnabled"));
            }
        }
    }
}
