/*
 * A window lists the stored font sets ("style sets") and lets the user apply one to the attached
 * document, edit, rename, duplicate, delete, create or mark one as default. Before building the
 * list, the constructor moves style files found in both the MyDocuments store and the local
 * Settings folder into a backup folder, and hides the Local entries with those names.
 * Window_Loaded then marks which item matches the holder's current font set and binds the list.
 * Each DataItem wraps one FontSet and exposes the strings, brushes and sizes the list template
 * binds to. _shouldReapply records edits to the current set so that OnClosing can apply it again.
 */
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;

namespace TorlaRio.FSPro.UI.Admin
{
    public partial class StyleManager2020 : Window
	{
        /// <summary>
        /// Base width of the activate button; ButtonWidth adds one pixel for the current item (121
        /// against 120).
        /// </summary>
        private const int _ActivateButtonWidth = 120;
        public FontSetManager FontSetManager { get; private set; }

        /// <summary>
        /// Bound to lstMain in Window_Loaded; Sort keeps whatever item is at index 0 pinned there.
        /// </summary>
        private ObservableCollection<DataItem> DataModel { get; set; }

		/// <summary>
		/// Set when an edit changes the current set, cleared by an explicit apply, and read in
		/// OnClosing.
		/// </summary>
		private bool _shouldReapply;
        /// <summary>
        /// May be null; every use in this window checks it first.
        /// </summary>
        public IFontSetHolder FontSetHolder { get; set; }
        public Func<object, object> StyleNameCheckhandler { get; set; }

        public StyleManager2020()
        {
            FontSetManager = new FontSetManager();
			// FontSetManager is loaded on the line above, before the duplicate files are moved, so
			// its list can still hold Local entries for those files; the loop below skips them.
			string[] _ExistingStylesWithDuplicateNames = RemoveStyleDuplicates();
            var fontSets = new List<DataItem>();
            foreach (var fontSet in FontSetManager.FontSets)
            {
				if (_ExistingStylesWithDuplicateNames.Contains(fontSet.Name) && fontSet.Location == "Local")
				{
                    // Do not display 'backup' style
                    continue;
				}
                var dataItem = new DataItem(fontSet);
                fontSets.Add(dataItem);
            }
            DataModel = new ObservableCollection<DataItem>(fontSets);
            // Item 0 keeps its place and the rest are ordered by Title; the pinned item is then
            // flagged First, which gives it the top border thickness.
            Sort(DataModel, dataItem => dataItem.Title);
            if (DataModel.Count > 0)
            {
                DataModel[0].First = true;
            }
            InitializeComponent();
			lblStyleSets.Text = TorlaRio.Core.I18n.TranslationHelper.GetTranslation("StyleManager2020.lblStyleSets", "Style Sets");
            WindowsHelper.SetWordOwner(this);
        }

        /// <summary>
        /// Static, so it is shared by every DataItem and every window instance; it is read by
        /// ActivateForeground and ActivateEnabled.
        /// </summary>
        private static bool CanActivate { get; set; }

		private void lstMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void mnuEditStyleSet_Click(object sender, RoutedEventArgs e)
        {
            var dataItem = (e.Source as MenuItem).DataContext as DataItem;
            var fontSetForm = new StyleSetDetail { FontSet = dataItem.FontSet, StyleNameCheckhandler = StyleNameCheckhandler };
            UIMgr.InitAndShowDialog(fontSetForm, true);
            // OR-ed in so that an earlier change to the current set is not lost by a later edit
            // without changes.
            _shouldReapply = _shouldReapply || (dataItem.IsCurrent && fontSetForm.Changed);
        }

        private void mnuRenameStyleSet_Click(object sender, RoutedEventArgs e)
        {
			var dataItem = (e.Source as MenuItem).DataContext as DataItem;
			string newName = dataItem.FontSet.Name;
			// Local sets live in the MyDocuments store; any other location X maps to <Local
			// store>/Settings/X.
			string location = dataItem.FontSet.Location == "Local" ? StoreRegistry.LocationOf(StoreLocation.MyDocuments) : 
				System.IO.Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), "Settings", dataItem.FontSet.Location);
			// Names already used in that folder, handed to the rename dialog.
			string[] _ExistingNames = StoreHelper.SpecialNames<FontSet>(location).ToArray();
			
			var newNameDialog = new NewStyleNameSetForm(_ExistingNames);
			newNameDialog.NewName = newName;
            UIMgr.Inst.InitWindow(newNameDialog, true);
			if(newNameDialog.ShowDialog() == true)
            {
                newName = newNameDialog.NewName;
            }
            else return; // Cancelled (Esc or close): nothing to do.

            // Files are named "FontSet.<FileName>.dat", so FileName "Report" gives
            // FontSet.Report.dat.
            string selectedFontSetPath = Path.Combine(location, "FontSet." + dataItem.FontSet.FileName + ".dat");
			XmlDocument doc = new XmlDocument();
			doc.Load(selectedFontSetPath);
			var node = doc.GetElementsByTagName("FontSet");
            // The rename happens only when the file has a FontSet element; otherwise the file, the
            // item and the list are left untouched.
            if(node.Count > 0)
            {
                // Only file with attribute(s)
                foreach (XmlAttribute item in node[0].Attributes)
                {
                    if(item.Name == "Name")
                    {
                        item.Value = newName;
                        break;
                    }
                }
                // The new name is written under the old path first, and the file is then moved;
                // File.Move throws if the target file already exists.
                doc.Save(selectedFontSetPath);
                string newFileName = "FontSet." + newName + ".dat";
                string newFilePath = Path.Combine(location, newFileName);
                File.Move(selectedFontSetPath, newFilePath);
                // FileName and Name are set together so that later path building matches the moved
                // file.
                dataItem.FontSet.FileName = dataItem.FontSet.Name = newName;
				dataItem.UpdateTitle();
				Sort(DataModel, dataItem2 => dataItem2.Title);
                lstMain.ScrollIntoView(dataItem);
			}
		}

        /// <summary>
        /// Removes the first element, sorts the rest by key, clears the collection, re-adds them
        /// and puts the first element back at index 0. Example: titles [D, C, A, B] become [D, A,
        /// B, C]. First() needs a non-empty collection. Clearing and re-adding raises change
        /// notifications, so a bound list redraws each time.
        /// </summary>
        void Sort<TSource, TKey>(ObservableCollection<TSource> observableCollection, Func<TSource, TKey> keySelector)
        {

            TSource first = observableCollection.First();

            observableCollection.Remove(first);

            List<TSource> sortableList = observableCollection.OrderBy(keySelector).ToList();

            observableCollection.Clear();

            foreach (TSource sortable in sortableList)
                observableCollection.Add(sortable);

            observableCollection.Insert(0, first);
        }

        private void btnStyleAction_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click, placed at that button.
            var menu = sender as Button;
            menu.ContextMenu.PlacementTarget = sender as Button;
            menu.ContextMenu.IsOpen = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataItem previousItem = null;
            if (FontSetHolder != null && FontSetHolder.IsAttached)
            {
				foreach (var item in DataModel)
				{
					// A null name on the holder is treated as "Default"; an item is current only
					// when both location and name match.
					bool isCurrent = item.FontSet.Location == FontSetHolder.FontSet.Location && item.FontSet.Name == (FontSetHolder.FontSet.Name ?? "Default");
					if (previousItem != null)
                    {
                        // Marks the item just above the current one, so its BottomBrush turns
                        // green. Example: current at index 2 makes index 1 IsNextCurrent.
                        previousItem.IsNextCurrent = isCurrent;
                    }
                    item.IsCurrent = isCurrent;
                    previousItem = item;
                }
                // Applying is allowed only when a holder is present and attached.
                CanActivate = true;
            }
            else
            {
                CanActivate = false;
            }

            // Bound only after the flags above are set.
            lstMain.ItemsSource = DataModel;
		}

		/// <summary>
		/// Compares file names under the MyDocuments store with those under the local Settings
		/// folder, both searched recursively. Each shared name is moved from the MyDocuments folder
		/// into &lt;Local store&gt;/DuplicateStyles, and the matching set names are returned. Any
		/// exception is logged and gives an empty array; files moved before the failure stay moved.
		/// </summary>
		private string[] RemoveStyleDuplicates()
		{
			try
			{
				string iCPFolder = StoreRegistry.LocationOf(StoreLocation.MyDocuments);
				string defaultFolder = StoreRegistry.FolderOf(StoreLocation.Local, "Settings");

				string[] iCPFiles = Directory.GetFiles(iCPFolder, "FontSet.*.dat", SearchOption.AllDirectories);
				string[] defaultFiles = Directory.GetFiles(defaultFolder, "FontSet.*.dat", SearchOption.AllDirectories);

				var iCPNames = iCPFiles.Select(Path.GetFileName).ToArray();
				var defaultNames = defaultFiles.Select(Path.GetFileName).ToArray();
				var intersect = iCPNames.Intersect(defaultNames).ToArray();

				string oldStyleFolder = Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), "DuplicateStyles");
				if (intersect.Length > 0)
				{
					if (!Directory.Exists(oldStyleFolder))
					{
						Directory.CreateDirectory(oldStyleFolder);
					}
				}
				foreach (var item in intersect)
				{
					string duplicatePath = Path.Combine(iCPFolder, item);
					string backupPath = Path.Combine(oldStyleFolder, item);
					// File.Move throws when the destination exists, so an older backup of the same
					// name is deleted first.
					if (File.Exists(backupPath)) File.Delete(backupPath);
					File.Move(duplicatePath, backupPath);
					LogHelper.Info("Duplicate style moved to [" + backupPath + "]");
				}
				// Keeps the segment after the first dot: "FontSet.Report.dat" gives "Report", and
				// "FontSet.A.B.dat" gives only "A".
				intersect = intersect.Select(d => d.Split('.')[1]).ToArray();
				return intersect;
			}
			catch (Exception ex)
			{
				LogHelper.Error("Error during removing duplicate styles", ex, true);
				return new string[0];
			}
		}

		private void btnSetFontSet_Click(object sender, RoutedEventArgs e)
        {
            var dataItem = (e.Source as Button).DataContext as DataItem;
            if (FontSetHolder != null)
                FontSetHolder.ApplyFontSetByNamedItem(dataItem.FontSet.Name == "Default" ? null : dataItem.FontSet);
            // Just applied, so nothing needs reapplying on close.
            _shouldReapply = false;
			
			DataItem previousItem = null;
			// This refresh checks FontSet != null rather than IsAttached as Window_Loaded does;
			// the window closes right after it.
			if (FontSetHolder != null && FontSetHolder.FontSet != null)
			{
				foreach (var item in DataModel)
				{
					bool isCurrent = item.FontSet.Location == FontSetHolder.FontSet.Location && item.FontSet.Name == (FontSetHolder.FontSet.Name ?? "Default");
					if (previousItem != null)
						previousItem.IsNextCurrent = isCurrent;
					item.IsCurrent = isCurrent;
					previousItem = item;
				}
			}
			Close();
        }

        private void mnuSetDefaultStyleSet_Click(object sender, RoutedEventArgs e)
        {
            var dataItem = (e.Source as MenuItem).DataContext as DataItem;

            // Persists the new default first, then moves the default flag in the list; the
            // IsDefault setter refreshes DefaultImageVisibility.
            FontSetManager.UpdateDefaultFontSet(dataItem.FontSet);

            DataItem previousItem = DataModel.Where(fx => fx.IsDefault).FirstOrDefault();
            if (previousItem != null)
            {
                previousItem.IsDefault = false;
            }
            dataItem.IsDefault = true;
        }

        private void mnuDeleteStyleSet_Click(object sender, RoutedEventArgs e)
        {
            DataItem dataItem2 = (e.Source as MenuItem).DataContext as DataItem;
            int deletedAt = DataModel.IndexOf(dataItem2);
            // Deleted from the store and settings refreshed before the item leaves the list.
            FontSetManager.Delete(dataItem2.FontSet);
            SettingsManager.Refresh();
            DataModel.Remove(dataItem2);
        }

        private void mnuDuplicateStyleSet_Click(object sender, RoutedEventArgs e)
        {
            // NameAndSuffix is used so the create form can preselect this set as its source.
            string sourceName = ((DataItem)((MenuItem)e.Source).DataContext).FontSet.NameAndSuffix;
            CreateNewFontSet(sourceName);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

        private void btnCreateNewFontSet_Click(object sender, RoutedEventArgs e)
        {
            CreateNewFontSet(null);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Reapplies the current set by matching Title against the holder's name or the
            // translated default text; Single expects exactly one such item.
            if (_shouldReapply)
            if (FontSetHolder != null)
                FontSetHolder.ApplyFontSetByNamedItem(DataModel.Single(item => item.Title == (FontSetHolder.FontSetName ?? Translations.Default.Text)).FontSet);

            base.OnClosing(e);
        }

        private void CreateNewFontSet(string sourceName = null)
        {
            // Current-culture and case-insensitive, so "Report" and "report" count as the same
            // name.
            var existingNames = new HashSet<string>(DataModel.Select(x => x.FontSet.Name), StringComparer.CurrentCultureIgnoreCase);
			// Built in DataModel order with the same formula as Title, so the form's SelectedIndex
			// indexes DataModel directly.
			string[] sourceNames = DataModel.Select(x => x.FontSet.IsBuiltin && x.FontSet.Name == "Default" ? Translations.Default.Text + x.FontSet.NameSuffix : x.FontSet.NameAndSuffix).ToArray();

			var addFontSetForm = new NewStyleParametersForm(NewStyleParametersForm.Topic.FontSet)
			                     	{
			                     		ExistingNames = existingNames,
			                     		SourceNames = sourceNames,
			                     	};
			addFontSetForm.Owner = this;
			if (sourceName != null)
				addFontSetForm.SetSelectedName(sourceName);
			UIMgr.Inst.InitWindow(addFontSetForm, true);
			if (addFontSetForm.ShowDialog() == true)
			{
				// The new set is copied from the source chosen in the form.
				var newFontSet = FontSetManager.Create(addFontSetForm.NewName, DataModel[addFontSetForm.SelectedIndex].FontSet);
                    ((IItemBase)newFontSet).Location = "Local";   //New Style uses user store
				((IItemBase)newFontSet).NameSuffix = string.Empty;
				newFontSet.IsDefault = false;
                var newItem = new DataItem(newFontSet);
                DataModel.Add(newItem);

				newFontSet.ReplaceContinued();
				FontSetManager.Save(newFontSet);
				// Re-sorted after adding so the new item takes its place by title.
				Sort(DataModel, dataItem => dataItem.Title);
				lstMain.ScrollIntoView(newItem);
				if (FontSetHolder != null)
					FontSetHolder.RefreshStyleSets();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		public void Cancel()
		{
			DialogResult = false;
			Close();
		}

        #region Class DataItem

        /// <summary>
        /// Binding wrapper for one FontSet. Changes to First, IsCurrent and IsNextCurrent raise
        /// RaiseActiveChanged so that every derived visual property refreshes.
        /// </summary>
        private class DataItem : INotifyPropertyChanged
        {
            #region Constructors

            public DataItem(FontSet fontSet)
            {
                _fontSet = fontSet;
            }

            #endregion Constructors
			/// <summary>
			/// Colours are returned as strings for the bindings to convert.
			/// </summary>
			const string _Black = "Black";    // Active Green : Black
			const string _White = "White";    // Active Green  text
			const string _Gray = "Gray";      // Disabled color
			const string _Green = "#63c991";  // Apply Green
			private static Thickness _firstThickness = new Thickness(0, 2, 0, 0);
			private static Thickness _emptyThickness = new Thickness(0);
			private static Thickness _leftOnlyThickness = new Thickness(1, 0, 0, 0);
			#region Properties
			private FontSet _fontSet;
			public string EditStyleSetMenuHeader { get { return Translations.EditStyleSetLabel.Text; } }
            public string RenameStyleSetMenuHeader { get { return Translations.RenameStyleSetLabel.Text; } }
			public string DuplicateStyleSetMenuHeader { get { return Translations.DuplicateStyleSetLabel.Text; } }

			public string DeleteStyleSetMenuHeader { get { return Translations.DeleteStyleSetLabel.Text; } }
			public FontSet FontSet { get { return _fontSet; } }
            /// <summary>
            /// The built-in "Default" set shows the translated default text plus its suffix; every
            /// other set shows NameAndSuffix.
            /// </summary>
            public string Title { get { return _fontSet.IsBuiltin && _fontSet.Name == "Default" ? Translations.Default.Text + _fontSet.NameSuffix : _fontSet.NameAndSuffix; } }
            public void UpdateTitle()
            {
                OnPropertyChanged("Title");
            }

            private bool _first;
            public bool First
            {
                get { return _first; }
                // Notifies only on a real change.
                set { if (_first != value) { _first = value; RaiseActiveChanged(); } }
            }

            private bool _isCurrent;

            public bool IsCurrent
            {
                get { return _isCurrent; }
                set { if (_isCurrent != value) { _isCurrent = value; RaiseActiveChanged(); } }
            }

            private bool _isNextCurrent;

            public bool IsNextCurrent
            {
                get { return _isNextCurrent; }
                set { if (_isNextCurrent != value) { _isNextCurrent = value; RaiseActiveChanged(); } }
            }

            public bool IsEditable
            {
                get { return FontSet.IsEditable; }
            }

            /// <summary>
            /// Writes through to the FontSet and refreshes the default marker.
            /// </summary>
            public bool IsDefault
            {
                get { return FontSet.IsDefault; }
                set
                {
                    if (FontSet.IsDefault != value)
                    {
                        FontSet.IsDefault = value;
                        OnPropertyChanged("DefaultImageVisibility");
                    }
                }
            }

            public string ActivateBackground
            {
                get { return IsCurrent ? _Green : _White; }
            }

            public string ActivateForeground
            {
                // The current item has white text on green; others use black when applying is
                // allowed, otherwise gray.
                get { return IsCurrent ? _White : CanActivate ? _Black : _Gray; }
            }

            public string BottomBrush
            {
                // Green when this item or the next one is current, framing the current item.
                get { return IsNextCurrent || IsCurrent ? _Green : _Black; }
            }

            public string MainBrush
            {
                get { return IsCurrent ? _Green : _Black; }
            }

            public string ButtonBrush
            {
                get { return IsCurrent ? _Green : _White; }
            }

            public Thickness ButtonBorderThickness
            {
                get { return IsCurrent ? _emptyThickness : _leftOnlyThickness; }
            }

            public int ButtonWidth
            {
                get { return IsCurrent ? _ActivateButtonWidth + 1 : _ActivateButtonWidth; }
            }

            public int ButtonHeight
            {
                get { return 40; }
            }

            public Visibility DashedLineVisibility
            {
                get { return IsCurrent ? Visibility.Collapsed : Visibility.Visible; }
            }

            public string ActiveAction
            {
                // A "/" in the translated label is turned into a line break, splitting it over two
                // lines.
                get { return IsCurrent ? Translations.ActiveStyleSetReapplyLabel.Text.Replace("/", Environment.NewLine): Translations.ApplyToDocumentLabel.Text; }
            }

            /// <summary>
            /// Reflects the static flag; it refreshes only when RaiseActiveChanged runs.
            /// </summary>
            public bool ActivateEnabled
            {
                get { return CanActivate; }
            }

            public Thickness BorderThickness
            {
                get { return First ? _firstThickness : _emptyThickness; }
            }

            public Visibility DefaultImageVisibility
            {
                get { return FontSet.IsDefault ? Visibility.Visible : Visibility.Hidden; }
            }

            public string SetAsDefaultMenuHeader
            {
                get { return FontSet.IsDefault ? Translations.ThisIsTheDefaultLabel.Text : Translations.SetAsDefaultLabel.Text; }
            }

            public bool IsSetAsDefaultMenuEnabled
            {
                get { return !FontSet.IsDefault; }
            }

            public bool CanEdit
            {
                get { return !FontSet.IsBuiltin; }
            }

            public bool CanDelete
            {
                // Built-in sets and the current set cannot be deleted.
                get { return !FontSet.IsBuiltin && !IsCurrent; }
            }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Lists every property that depends on First, IsCurrent or IsNextCurrent; a new
            /// derived visual property must be added here or the list will not update.
            /// </summary>
            private void RaiseActiveChanged()
            {
                OnPropertyChanged("BottomBrush");
                OnPropertyChanged("ButtonBrush");
                OnPropertyChanged("MainBrush");
                OnPropertyChanged("BorderThickness");
                OnPropertyChanged("ButtonBorderThickness");
                OnPropertyChanged("DashedLineVisibility");
                OnPropertyChanged("ActivateEnabled");
                OnPropertyChanged("ButtonHeight");
                OnPropertyChanged("ButtonWidth");
                OnPropertyChanged("ActiveAction");
                OnPropertyChanged("ActivateBackground");
                OnPropertyChanged("ActivateForeground");
            }

            #endregion Methods

            #region Event and event triggers

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string propertyName)
            {
                // With no listeners attached, nothing is raised.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion Event and event triggers
        }

        #endregion Data Item
    }
}
