/*
 * A test user control that sets itself as its own DataContext and passes filter commands from its
 * handlers to an ITargetFilter. The begin, commit and cancel edit handlers call the matching
 * method on every item in TargetFilter.FilterItems. The apply and clear handlers call the filter
 * directly.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using TorlaRio.FSPro.Domain;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// Interaction logic for MultiComboBoxControlTest.xaml
    /// </summary>
    public partial class MultiComboBoxControlTest : UserControl, INotifyPropertyChanged
    {       
        /// <summary>
        /// Null until TargetFilter is assigned. Every mcmb handler dereferences TargetFilter, so it
        /// must be set before any of them runs.
        /// </summary>
        private ITargetFilter _targetFilter = null;

        public event PropertyChangedEventHandler PropertyChanged = null;

        public ITargetFilter TargetFilter
        {
            get
            {
                return _targetFilter;
            }

            // The value must be non-null, because its FilterApplied event is subscribed to right
            // after it is stored.
            set
            {
                _targetFilter = value;
                _targetFilter.FilterApplied += _targetFilter_FilterApplied;
            }
        }
       
        public MultiComboBoxControlTest()
        {
            InitializeComponent();
            // Bindings in the control's markup resolve against this instance, for example against
            // TargetFilter.
            this.DataContext = this;
        }

        private void _targetFilter_FilterApplied(object sender, System.EventArgs e)
        {
        }

        private void mcmb_ApplyFilter(object sender, System.EventArgs e)
        {
            // The filter is applied with the argument true.
            TargetFilter.ApplyFilter(true);
        }

        /// <summary>
        /// Begin, commit and cancel each loop over every filter item, so one action from the
        /// control reaches all items together.
        /// </summary>
        private void mcmb_BeginEdit(object sender, System.EventArgs e)
        {
            foreach (var filterItem in TargetFilter.FilterItems)
            {
                filterItem.BeginEdit();
            }
        }

        private void mcmb_CommitEdit(object sender, System.EventArgs e)
        {
            foreach (var filterItem in TargetFilter.FilterItems)
            {
                filterItem.CommitEdit();
            }
        }

        private void mcmb_CancelEdit(object sender, System.EventArgs e)
        {
            foreach (var filterItem in TargetFilter.FilterItems)
            {
                filterItem.CancelEdit();
            }
        }

        private void mcmb_ClearFilter(object sender, System.EventArgs e)
        {
            TargetFilter.ClearFilter();
        }

    }
}
