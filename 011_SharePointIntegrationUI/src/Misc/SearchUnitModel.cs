using SharePoint.Integration.Lib;
using SharePoint.Integration.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Misc
{
    /// <summary>
    /// View model of the SharePoint search window. SearchString and CreationDate notify, so that
    /// the reset button clears the bound controls.
    /// </summary>
    public class SearchUnitModel : ISharePointFolderModel, INotifyPropertyChanged
    {
        private string _searchString;
        private DateTime? _creationDate;

        public event PropertyChangedEventHandler PropertyChanged;

        public SearchUnitModel()
        {
            // One entry per unit type, keyed by the enum name that a preselected type is matched by.
            Units = Enum.GetValues(typeof(ReusableItemType)).Cast<ReusableItemType>().Distinct()
                .ToDictionary(t => t.ToString(), t => (object)new ReusableItemTypeViewItem { Id = t });
        }

        public Dictionary<string, object> Units { get; }

        public Dictionary<string, object> SelectedUnits { get; set; } = new Dictionary<string, object>();

        public ObservableCollection<SharePointTag> AvailableTags { get; } = new ObservableCollection<SharePointTag>();

        public ObservableCollection<SharePointTag> SelectedTags { get; } = new ObservableCollection<SharePointTag>();

        public ObservableCollection<ResultRow> Results { get; } = new ObservableCollection<ResultRow>();

        public int SelectedResultsCount
        {
            get { return Results.Count(r => r.Selected); }
        }

        /// <summary>
        /// Set while units are being inserted.
        /// </summary>
        public bool Busy { get; set; }

        public string SearchString
        {
            get { return _searchString; }
            set { _searchString = value; OnPropertyChanged(nameof(SearchString)); }
        }

        public DateTime? CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; OnPropertyChanged(nameof(CreationDate)); }
        }

        public SimpleTreeNode<SharePointFolder> FoldersTree { get; set; }

        /// <summary>
        /// The root alone; the tree view's item template shows the children below it.
        /// </summary>
        public List<SimpleTreeNode<SharePointFolder>> FlatTree
        {
            get { return new List<SimpleTreeNode<SharePointFolder>> { FoldersTree }; }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
