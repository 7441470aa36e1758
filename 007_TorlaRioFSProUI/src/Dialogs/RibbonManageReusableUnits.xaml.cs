/*
 * A view model that holds reusable units, shows only those of one chosen item type through a
 * filtered collection view, and keeps an ordered list of selected units. The filtered view is
 * created lazily from the master list and rebuilt whenever the type changes. Changing the type
 * clears the selection and every unit's check mark, but first asks a caller-supplied callback when
 * the selection is not empty. Each state change raises PropertyChanged for the dependent enable
 * flags so bound controls re-evaluate them, and Update and the collection-changed handler raise
 * the same set.
 */
using TorlaRio.Core;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// ViewModel for RibbonReusableUnits.xaml
    /// </summary>
    public class RibbonReusableUnitsModel : INotifyPropertyChanged
    {
        private ReusableUnitView _selectedAvailableUnit;
        private ReusableUnitView _selectedUnit;
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The constructor replaces this initial instance with one built from the passed list, and
        /// the change subscription is attached only to that replacement.
        /// </summary>
        public TrulyObservableCollection<ReusableUnitView> ReusableUnitsList { get; } = new TrulyObservableCollection<ReusableUnitView>();
        public System.Collections.ObjectModel.ObservableCollection<ReusableUnitView> SelectedUnits { get; set; } = new System.Collections.ObjectModel.ObservableCollection<ReusableUnitView>();

        /// <summary>
        /// Cached filtered view; setting it to null makes the next read of ReusableUnitsView
        /// rebuild it and reassign its filter.
        /// </summary>
        private ICollectionView _view;
        private ReusableItemType? _selectedReusableItemType;
        /// <summary>
        /// Called only when SelectedUnits is not empty; returning true lets a type change go ahead,
        /// false cancels it.
        /// </summary>
        private Func<bool> _acceptTypeChange;

        public ICollectionView ReusableUnitsView
        {
            get
            {
                if (_view == null)
                {
                    // GetDefaultView returns the shared default view of this collection, so the
                    // filter set here applies to every binding that uses that default view.
                    _view = CollectionViewSource.GetDefaultView(ReusableUnitsList);
                    _view.Filter = (o) =>
                    {
                        ReusableUnitView view = (ReusableUnitView)o;
                        // Example: with the selected type set to Chapter, only units whose Type is
                        // Chapter pass and all others are hidden.
                        if (view.Type == _selectedReusableItemType)
                        {
                            return true;
                        }
                        return false;
                    };
                }
                return _view;
            }
        }
        public ReusableUnitView SelectedAvailableUnit
        {
            get { return _selectedAvailableUnit; }
            set
            {
                _selectedAvailableUnit = value;
                // Selecting an available unit can change which buttons are enabled, so every
                // dependent flag is raised together with the property itself.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedAvailableUnit"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsAddEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUpEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDownEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveUnitEnabled"));
                }
            }
        }
        public ReusableUnitView SelectedUnit
        {
            get { return _selectedUnit; }
            set
            {
                _selectedUnit = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedUnit"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveUnitEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUpEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDownEnabled"));
                }
            }
        }
        public bool IsRemoveUnitEnabled
        {
            get
            {
                // Looks at the whole list, not just the filtered view, so a checked unit of any
                // type enables this.
                return ReusableUnitsList.Any(u => u.Checked);
            }
        }
        public bool IsAddEnabled
        {
            get
            {
                // Same rule as IsRemoveUnitEnabled: true as soon as any unit in the full list is
                // checked.
                return ReusableUnitsList.Any(u => u.Checked);
            }
        }
        public bool IsRemoveEnabled
        {
            get
            {
                // Depends only on whether a unit in the selected list is chosen, not on its
                // position.
                return _selectedUnit != null;
            }
        }
        public bool IsPartsRadioEnabled
        {
            get
            {
                // Each type's radio button is enabled only when the list holds at least one unit
                // of that type; the four getters below follow the same rule.
                return ReusableUnitsList.Any(u => u.Type == ReusableItemType.Part);
            }
        }
        public bool IsChaptersRadioEnabled
        {
            get
            {
                return ReusableUnitsList.Any(u => u.Type == ReusableItemType.Chapter);

            }
        }
        public bool IsSectionsRadioEnabled
        {
            get
            {
                return ReusableUnitsList.Any(u => u.Type == ReusableItemType.Section);
            }
        }
        public bool IsMapsRadioEnabled
        {
            get
            {
                return ReusableUnitsList.Any(u => u.Type == ReusableItemType.Map);
            }
        }
        public bool IsBlocksRadioEnabled
        {
            get
            {
                return ReusableUnitsList.Any(u => u.Type == ReusableItemType.Block);
            }
        }
        public ReusableItemType? SelectedReusableItemType
        {
            get
            {
                return _selectedReusableItemType;
            }
            set
            {
                // Setting the same value again does nothing: no prompt, no clearing and no
                // notifications.
                if (_selectedReusableItemType != value)
                {
                    bool accept = true;
                    if (SelectedUnits.Count > 0)
                    {
                        // If the callback returns false, the type, selection and check marks all
                        // stay as they were.
                        accept = _acceptTypeChange();
                    }
                    if (accept)
                    {
                        // Units picked under the old type would not pass the new filter, so the
                        // selection and all check marks are reset before the type changes.
                        SelectedUnits.Clear();
                        foreach (ReusableUnitView view in ReusableUnitsList)
                        {
                            view.Checked = false;
                        }
                        _selectedReusableItemType = value;
                        // Nulling and re-reading the view forces the filter to be reassigned, so
                        // it now compares against the new type.
                        _view = null;
                        _view = ReusableUnitsView;
                        if (PropertyChanged != null)
                        {

                            PropertyChanged(this, new PropertyChangedEventArgs("SelectedReusableItemType"));
                            PropertyChanged(this, new PropertyChangedEventArgs("ReusableUnitsView"));
                            PropertyChanged(this, new PropertyChangedEventArgs("IsAddEnabled"));
                            PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveEnabled"));
                            PropertyChanged(this, new PropertyChangedEventArgs("IsUpEnabled"));
                            PropertyChanged(this, new PropertyChangedEventArgs("IsDownEnabled"));
                        }
                    }
                }
            }
        }

        public bool IsUpEnabled
        {
            get
            {
                // Example: with SelectedUnits [A, B, C], selecting A gives index 0 and disables
                // Up, while B or C enables it; a unit not in the list gives -1 and leaves Up
                // enabled.
                if (SelectedUnit == null) return false;
                int index = SelectedUnits.IndexOf(SelectedUnit);
                return index != 0;
            }
        }

        public bool IsDownEnabled
        {
            get
            {
                if (SelectedUnit == null) return false;
                int index = SelectedUnits.IndexOf(SelectedUnit);
                // Example: with [A, B, C], selecting C gives index 2, which equals Count - 1, so
                // Down is disabled; with an empty list, -1 equals Count - 1 and Down is also
                // disabled.
                return index != SelectedUnits.Count - 1;
            }
        }

        public RibbonReusableUnitsModel(List<ReusableUnitView> list, Func<bool> acceptTypeChange)
        {
            // The handler is attached after the collection is filled, so the initial items raise
            // no notifications.
            ReusableUnitsList = new TrulyObservableCollection<ReusableUnitView>(list);
            ReusableUnitsList.CollectionChanged += ReusableUnitsList_CollectionChanged;
            _acceptTypeChange = acceptTypeChange;
        }

        /// <summary>
        /// Lets callers raise the dependent notifications after changing units from outside, for
        /// example after toggling Checked; it does not raise the type or radio-button flags.
        /// </summary>
        public void Update()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ReusableUnitsView"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsAddEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsUpEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsDownEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveUnitEnabled"));
            }
        }

        private void ReusableUnitsList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the list's membership may change which units are visible and which
            // buttons apply, so the view and the enable flags are raised again.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ReusableUnitsView"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsAddEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsUpEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsDownEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("IsRemoveUnitEnabled"));
            }
        }
    }
}
