/*
 * Runs a table-template manager window in which the user picks a stored table, edits a working
 * copy and sees a live preview grid built from that copy's columns and row settings. The window
 * owns a TblManagerViewModel that loads the table list and keeps the editable clone. Whenever the
 * clone is replaced, the view model raises Callback, which the window answers by rebuilding the
 * preview. Save, Save As and Delete write the whole list through SettingsManager. OK writes the
 * separate block-label and document settings held in TblSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.Core.Store;

namespace TorlaRio.FSPro.UI.Admin
{
    public partial class TblManager : Window, Table
    {
        private TblManagerViewModel _data;

        /// <summary>
        /// Runs once per type, before the first instance, so the "TableColWidth" registration
        /// exists before any XAML of this window is loaded.
        /// </summary>
        static TblManager()
        {
            SwapConverter.Register("TableColWidth",1.0m,"*");
        }

        public TblManager()
        {
            InitializeComponent();
            // In silent mode the constructor returns before a view model exists, so _data stays
            // null and no preview or binding is set up.
            if (UIMgr.IsSilent) return;
            _data = new TblManagerViewModel();
            // The view model selects its first table inside its own constructor, before this
            // handler is attached, so that first selection raises no preview; Window_Loaded builds
            // the first preview instead.
            _data.Callback += new TblManagerViewModel.CallbackEventHandler(_data_Callback);
            DataContext = _data;

            colAlign.ItemsSource = _data.AlignmentSource;
            this.SetWordOwner();
        }

        void _data_Callback()
        {
            UpdatePreview();
        }

        /// <summary>
        /// Rebuilds the whole preview grid from EditableItem: one text column per table column, a
        /// header row of captions, then NumberOfRows body rows. It is called on load, on every
        /// field edit and whenever the view model swaps the editable copy.
        /// </summary>
        private void UpdatePreview()
        {
            dgPreview.Columns.Clear();
            dgPreview.Items.Clear();
            if (_data.EditableItem == null) return;
            // Column numbers start at 1 so that Item.ColumnName gives "Col1", "Col2" and so on,
            // matching Item's ten properties by position.
            int ix = 1;
            var stretchPercent = _data.EditableItem.StretchPercent();
            foreach (var col in _data.EditableItem.Columns)
            {
                var style = new System.Windows.Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, col.Alignment.HAlign()));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(1,0,1,0)));

                var c = new DataGridTextColumn()
                {
                    Binding = new Binding(Item.ColumnName(ix)),
                    ElementStyle = style
                };
                // Stretch columns share the percentage that StretchPercent returns, and fixed
                // columns use their own Width as a percentage.
                var w = Convert.ToDouble(col.IsStretch ? stretchPercent : col.Width);
                // Converts the percentage to pixels of the grid's inner width. For example,
                // ActualWidth 402 and Width 25 give (402 − 2) × 25 / 100 = 100 pixels. Before
                // layout, ActualWidth is 0, which is why Window_Loaded rebuilds the grid.
                c.Width = new DataGridLength((dgPreview.ActualWidth - 2) * w / 100.0);

                dgPreview.Columns.Add(c);
                ix++;
            }
            // The last column is turned into a star column so that it takes whatever width the
            // computed columns leave over.
            dgPreview.Columns.Last().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            // The first row holds the translated column captions and acts as the preview's header
            // row.
            dgPreview.Items.Add(new Item(_data.EditableItem.Columns));

            var rows = _data.EditableItem.NumberOfRows;
            var showEllipsis = rows < _data.EditableItem.NumberOfRows;
            for (var i = 0; i < rows; i++)
            {
                dgPreview.Items.Add(new Item(showEllipsis && i == rows - 1));
            }

            // The caption row is added first and then removed when the table has no header row, so
            // the body-row loop stays the same in both cases.
            if (_data.EditableItem.NoHeaderRow)
            {
                dgPreview.Items.RemoveAt(0);
            }
            dgPreview.GridLinesVisibility = _data.EditableItem.ShowBorders
                                                ? DataGridGridLinesVisibility.All
                                                : DataGridGridLinesVisibility.None;

        }

        public FSProTable SelectedItem
        {
            get
            {
                return _data.SelectedTableItem;
            }
        }

        /// <summary>
        /// Any bound field change marks the working copy dirty. Only user-defined tables, which are
        /// the deletable ones, become saveable in place.
        /// </summary>
        private void field_Dirtied(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            _data.IsDirty = true;
            if (_data.IsDeletable) _data.IsSaveable = true;
            UpdatePreview();
        }

        private void intbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            NumValidator.IntBoxPasting(sender, e, false);
        }

        private void UpdateEdited(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Reuses the field handler, which ignores both of its arguments.
            field_Dirtied(null, null);
        }

        /// <summary>
        /// For a user-defined table, the edited clone replaces the listed entry at the same index.
        /// For any other table, the clone is first given a generated name and description and then
        /// a user-chosen name, and it is added as a new entry. If the user cancels the naming
        /// dialog, nothing is added or written.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (_data.SelectedTableItem.IsUserDefined)
            {
                _data.Items[_data.Items.IndexOf(_data.SelectedTableItem)] = _data.EditableItem;
            }
            else
            {
                _data.EditableItem.Name = Translations.CopyOf.Text + " "
                                          + EnumTranslator.GetEnumText(_data.SelectedTableItem.Type);
                _data.EditableItem.Description = Translations.TableDescriptionNew.Text;
                if (!Rename(_data.EditableItem)) return;

                _data.Items.Add(_data.EditableItem);
            }
            Save();
        }

        /// <summary>
        /// Persists the entire list, not just the current table, and then clears both edit flags so
        /// that the buttons reflect a clean state.
        /// </summary>
        private void Save()
        {
            SettingsManager.SaveTables(_data.Items.ToList());
            _data.IsDirty = false;
            _data.IsSaveable = false;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var i = _data.Items.IndexOf(_data.SelectedTableItem);
            _data.Items.RemoveAt(i);
            // Asks IndexOrDefault for the entry now sitting at the removed position. Going through
            // the setter also resets the flags and clones the new selection.
            _data.SelectedTableItem = _data.Items.IndexOrDefault(i);
            Save();
        }

        private bool Rename(FSProTable item)
        {
            // Opens the naming dialog with empty name and description. The item is changed only
            // when the dialog returns true.
            var name = new Name(NamePurpose.Table, "", "", null);
            if (UIMgr.Inst.ShowDialog(name))
            {
                item.Name = name.NameText;
                item.Description = name.DescriptionText;
                return true;
            }
            return false;
        }

        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Save As always works on a further clone, cleared of its location and typed
            // UserDefined, so the current working copy is left as it was.
            var w = _data.EditableItem.Clone();
            w.ClearLocation();
            w.Type = FSProTable.TableType.UserDefined;
            if (!Rename(w))
            {
                return;
            }
            _data.Items.Add(w);
            // Selecting the new entry re-clones it into EditableItem and clears the dirty flags
            // before the list is written.
            _data.SelectedTableItem = w;
            Save();
        }

        private void btnSetDefaultBlockLabelWidth_Click(object sender, RoutedEventArgs e)
        {
            // Sets the document's width and the dialog's own BlockLabelWidth to the same new
            // value. Value 86.4 is the unit value 1.2 multiplied by 72.
            _data.Settings.DocumentSettings.BlockLabelWidth = _data.Settings.BlockLabelWidth = new MeasureSize { Unit = MeasureUnit.Inches, UnitValue = 1.2f, Value = 86.4f };
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            //Handle empty/null meausure cases
            if(!_data.Settings.DocumentSettings.OverrideBlockLabelWidth)
            {
                // When overriding is switched off, the document keeps no block-label width of its
                // own.
                _data.Settings.DocumentSettings.BlockLabelWidth = null;
            }
            // Both settings objects are written only here. Closing by any other route discards the
            // edits held in TblSettings.
            StoreHelper.Save(_data.Settings.FSProSettings);
            StoreInfo.SaveDocSettings(_data.Settings.DocumentSettings);
            Close();
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            // The caller can treat a true result as meaning that SelectedItem holds the table to
            // insert.
            DialogResult = SelectedItem != null;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void chkRemoveHeaderRow_Click(object sender, RoutedEventArgs e)
        {
            // The header-row checkbox toggles only the header column's visibility here. The
            // preview itself is rebuilt by the field-dirtied path.
            colHeader.Visibility = _data.EditableItem.NoHeaderRow ? Visibility.Collapsed : Visibility.Visible;
        }        

    }

    /// <summary>
    /// Holds the table list, the selected table, a separate editable clone of it and the state
    /// flags that the window's buttons bind to.
    /// </summary>
    public class TblManagerViewModel : NPCBase
    {
        public delegate void CallbackEventHandler();

        public TblManagerViewModel()
        {
            // Loads the stored tables and selects the first one through the setter, so the
            // editable clone and the flags are set up at once.
            Items = new ObservableCollection<FSProTable>(SettingsManager.GetTables());
            SelectedTableItem = Items.IndexOrDefault(0);
            Settings = new TblSettings();
            IsTableTab = true;
        }

        public event CallbackEventHandler Callback;

        public ObservableCollection<FSProTable> Items { get; set; }

        public List<string> AlignmentSource
        {
            get { return EnumTranslator.GetEnumTexts<HAlignment>(); }
        }

        private FSProTable _selectedTableItem;
        public FSProTable SelectedTableItem
        {
            get { return _selectedTableItem; }
            set
            {
                // Re-selecting the same object does nothing, so pending edits survive.
                if (value != _selectedTableItem)
                {
                    IsDirty = false;
                    IsSaveable = false;
                    _selectedTableItem = value;
                    this.OnPropertyChanged("SelectedTableItem");
                    // The header checkbox is enabled only for templates whose Group is not PredefinedHeaders.
                    RemoveHeaderCheckBoxEnabled = SelectedTableItem != null && SelectedTableItem.Group != FSProTable.TypeGroup.PredefinedHeaders;
                    IsDeletable = SelectedTableItem != null && SelectedTableItem.IsUserDefined;
                    // Cloning comes last, after the flags are set, so the preview callback it
                    // triggers sees the new selection's state.
                    CloneEditableItems();
                }
            }
        }

        private FSProTable _editableItem;
        public FSProTable EditableItem
        {
            get { return _editableItem; }
            set
            {
                if (value != _editableItem)
                {
                    _editableItem = value;
                    this.OnPropertyChanged("EditableItem");
                    // The swap notifies the window through Callback, and the window redraws the
                    // preview.
                    UpdatePreview();
                }
            }
        }

        private void UpdatePreview()
        {
            if (Callback != null)
            {
                Callback();
            }
        }

        public TblSettings Settings { get; set; }

        private bool _isTableTab;
        public bool IsTableTab
        {
            get { return _isTableTab; }
            set
            {
                if (value != _isTableTab)
                {
                    _isTableTab = value;
                    this.OnPropertyChanged("IsTableTab");
                }
            }
        }

        private bool _isDirty;
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (value != _isDirty)
                {
                    _isDirty = value;
                    this.OnPropertyChanged("IsDirty");
                }
            }
        }

        private bool _isSaveable;
        public bool IsSaveable
        {
            get { return _isSaveable; }
            set
            {
                if (value != _isSaveable)
                {
                    _isSaveable = value;
                    this.OnPropertyChanged("IsSaveable");
                }
            }
        }

        private bool _isDeletable;
        public bool IsDeletable
        {
            get { return _isDeletable; }
            set
            {
                if (value != _isDeletable)
                {
                    _isDeletable = value;
                    this.OnPropertyChanged("IsDeletable");
                }
            }
        }

        private bool _removeHeaderCheckBoxEnabled;
        public bool RemoveHeaderCheckBoxEnabled
        {
            get { return _removeHeaderCheckBoxEnabled; }
            set
            {
                if (value != _removeHeaderCheckBoxEnabled)
                {
                    _removeHeaderCheckBoxEnabled = value;
                    this.OnPropertyChanged("RemoveHeaderCheckBoxEnabled");
                }
            }
        }

        /// <summary>
        /// Editing always happens on a clone, so the listed table stays unchanged until one of the
        /// save paths writes the clone back or adds it. A null selection leaves the previous
        /// EditableItem in place.
        /// </summary>
        private void CloneEditableItems()
        {
            if (SelectedTableItem != null)
            {
                var w = SelectedTableItem.Clone();
                // The clone is always given type UserDefined, whatever type the source had.
                w.Type = FSProTable.TableType.UserDefined;
                EditableItem = w;
            }
        }
    }
    
    public class TblSettings : NPCBase
    {
        private FSPro5Settings _fsProSettings;
        private FSProDocumentSettings _documentSettings;
        private MeasureSize _blockLabelWidth;
        /// <summary>
        /// The document settings are cloned, so edits in the dialog do not reach the stored
        /// settings until OK saves them.
        /// </summary>
        public TblSettings()
        {
            FSProSettings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            DocumentSettings = StoreInfo.GetDocSettings().Clone();
            BlockLabelWidth = DocumentSettings.BlockLabelWidth;
        }

        
        public FSPro5Settings FSProSettings
        {
            get
            {
                return _fsProSettings;
            }
            set
            {
                if (value != _fsProSettings)
                {
                    _fsProSettings = value;
                    this.OnPropertyChanged("FSProSettings");
                }
            }
        }

        public FSProDocumentSettings DocumentSettings
        {
            get
            {
                return _documentSettings;
            }
            set
            {
                if (value != _documentSettings)
                {
                    _documentSettings = value;
                    this.OnPropertyChanged("DocumentSettings");
                }
            }
        }

        public MeasureSize BlockLabelWidth
        {
            get
            {
                return _blockLabelWidth;
            }
            set
            {
                if (value != _blockLabelWidth)
                {
                    _blockLabelWidth = value;
                    this.OnPropertyChanged("BlockLabelWidth");
                }
            }
        }
    }

    /// <summary>
    /// A single preview row. Cell n is read through the binding path "Coln", so at most ten table
    /// columns have a matching property.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Builds the caption row. Columns beyond the list's count leave their cells null.
        /// </summary>
        public Item(IList<FSProTable.Column> cols)
        {
            Col1 = cols.Count > 0 ? cols[0].TranslatedCaption : null;
            Col2 = cols.Count > 1 ? cols[1].TranslatedCaption : null;
            Col3 = cols.Count > 2 ? cols[2].TranslatedCaption : null;
            Col4 = cols.Count > 3 ? cols[3].TranslatedCaption : null;
            Col5 = cols.Count > 4 ? cols[4].TranslatedCaption : null;
            Col6 = cols.Count > 5 ? cols[5].TranslatedCaption : null;
            Col7 = cols.Count > 6 ? cols[6].TranslatedCaption : null;
            Col8 = cols.Count > 7 ? cols[7].TranslatedCaption : null;
            Col9 = cols.Count > 8 ? cols[8].TranslatedCaption : null;
            Col10 = cols.Count > 9 ? cols[9].TranslatedCaption : null;
        }

        /// <summary>
        /// Builds a body row: empty when the flag is false, and "..." in all ten cells when it is
        /// true.
        /// </summary>
        public Item(bool ellipses)
        {
            if (ellipses)
            {
                Col1 = Col2 = Col3 = Col4 = Col5 = Col6 = Col7 = Col8 = Col9 = Col10 = "...";
            }
        }


        public string Col1 { get; set; }

        public string Col2 { get; set; }

        public string Col3 { get; set; }

        public string Col4 { get; set; }

        public string Col5 { get; set; }

        public string Col6 { get; set; }

        public string Col7 { get; set; }

        public string Col8 { get; set; }

        public string Col9 { get; set; }

        public string Col10 { get; set; }

        public static string ColumnName(int ix)
        {
            return "Col" + ix;
        }

    }
}
