/*
 * Runs a table-template window that shares TblManagerViewModel and its preview-grid logic, and
 * that adds and edits tables through separate dialogs. The view model's Callback again drives the
 * rebuild of the preview whenever EditableItem changes. New tables come from CreateNewTableWindow
 * and edits from CreateNewTablePropertiesWindow. Both dialogs are handed this window's view model,
 * and after an OK result the whole list is written through SettingsManager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IOHelper=TorlaRio.Core.Helpers.IOHelper;
using ListHelper=TorlaRio.Core.Helpers.ListHelper;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.UI.Properties;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Domain;



namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for TblManager2.xaml
    /// </summary>
    public partial class TblManager2 : Window, Table
    {
        private TblManagerViewModel _data;
        /// <summary>
        /// Registers the same "TableColWidth" entry once per type, before any instance is created.
        /// </summary>
        static TblManager2()
        {
            SwapConverter.Register("TableColWidth", 1m, "*");
           
        }
        public TblManager2()
        {
            this.InitializeComponent();
            if (TorlaRio.Core.UI.UIMgr.IsSilent)
                return;
            _data = new TblManagerViewModel();
            _data.Callback += new TblManagerViewModel.CallbackEventHandler(_data_Callback);
            this.DataContext = _data;

            // Looks up the title text under the "TableManager.lblTitle" key, passing the text from
            // the XAML as the second argument.
            lblTitle.Text = TranslationHelper.GetTranslation("TableManager.lblTitle", lblTitle.Text);

            WindowsHelper.SetWordOwner(this);
            

        }

        void _data_Callback()
        {
            UpdatePreview();

        }
       
        /// <summary>
        /// Rebuilds the preview the same way as in TblManager. Column widths are percentages of the
        /// grid width less 2 pixels, the last column becomes a star column, and a caption row is
        /// added and then removed when the table has no header.
        /// </summary>
        private void UpdatePreview()
        {
            dgPreview.Columns.Clear();
            dgPreview.Items.Clear();
            if (_data.EditableItem == null)
                return;

            int n = 1;
            decimal stretchWidth = _data.EditableItem.StretchPercent();
            //create new actual columns
            foreach (FSProTable.Column column in _data.EditableItem.Columns)
            {
                var elementStyle = new System.Windows.Style(typeof(TextBlock));
                elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, WpfUnitConverters.HAlign(column.Alignment)));
                elementStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                elementStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(1, 0, 1, 0)));

                var c = new DataGridTextColumn
                {
                    Binding = new Binding(Item.ColumnName(n)),
                    ElementStyle = elementStyle
                };
                var width = Convert.ToDouble(column.IsStretch ? stretchWidth : column.Width);
                c.Width = new DataGridLength((dgPreview.ActualWidth - 2) * width / 100);
                dgPreview.Columns.Add(c);

                n++;
            }
            dgPreview.Columns.Last().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            dgPreview.Items.Add(new Item(_data.EditableItem.Columns));
            var numberOfRows = _data.EditableItem.NumberOfRows;
            var limiter = (numberOfRows < _data.EditableItem.NumberOfRows); 
            for (int n2 = 0; n2 < numberOfRows; n2++)
            {
                dgPreview.Items.Add(new Item(limiter && n2 == (numberOfRows-1))); //if we are multiplying rows then have the last row different
            }

            if (_data.EditableItem.NoHeaderRow)
            {
                dgPreview.Items.RemoveAt(0);
            }
            dgPreview.GridLinesVisibility = _data.EditableItem.ShowBorders ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.None;
        }

        #region Table Members
        public FSProTable SelectedItem
        {
            get { return _data.SelectedTableItem; }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Marks the state dirty. Only deletable, that is user-defined, tables become saveable, and
        /// the preview is then redrawn.
        /// </summary>
        private void field_Dirtied(object sender, DataTransferEventArgs e)
        {
            _data.IsDirty = true;
            if (_data.IsDeletable)
                _data.IsSaveable = true;
            UpdatePreview();
        }

        private void intbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            NumValidator.IntBoxPasting(sender, e, false);
        }
        private void UpdateEdited(object sender, DataGridCellEditEndingEventArgs e)
        {
            field_Dirtied(null, null);
        }



        #endregion

        #region Command handlers

        private void Save()
        {
            SettingsManager.SaveTables(_data.Items.ToList());
            _data.IsDirty = false;
            _data.IsSaveable = false;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected table and selects whatever IndexOrDefault returns for the same
            // position before writing the list.
            var idx = _data.Items.IndexOf(_data.SelectedTableItem);
            _data.Items.RemoveAt(idx);
            _data.SelectedTableItem = ListHelper.IndexOrDefault(_data.Items, idx);
            Save();
        }

        bool Rename(FSProTable item)
        {
            // Need a dialog for the name.
            var naming = new Name(Dialogs.NamePurpose.Table, String.Empty, String.Empty);
            if (UIMgr.Inst.ShowDialog(naming))
            {
                item.Name = naming.NameText;
                item.Description = naming.DescriptionText;
                return true;
            }
            else
                return false;
        }

        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            FSProTable item = IOHelper.Clone(_data.EditableItem);
            item.ClearLocation();
            item.Type = FSProTable.TableType.UserDefined;
            if (!Rename(item))
                return;

            _data.Items.Add(item);
            _data.SelectedTableItem = item;
            Save();
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = SelectedItem != null;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void chkRemoveHeaderRow_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The add dialog works directly on this window's view model. The list is persisted only
        /// when that dialog reports true.
        /// </summary>
        private void btnAddTable_Click(object sender, RoutedEventArgs e)
        {
            CreateNewTableWindow newTableWin = new CreateNewTableWindow ();
            newTableWin.DataModel = _data;
            UIMgr.InitAndShowDialog(newTableWin, false);
            if (newTableWin.DialogResult == true)
            {
                SaveTables();
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var tbl = (FSProTable)btn.Tag;
            // Each row's button carries its table in Tag, and only user-defined tables open the
            // properties dialog.
            if (!tbl.IsUserDefined)
                return;

            lstTables.SelectedItem = tbl;
            CreateNewTablePropertiesWindow newTableWin = new CreateNewTablePropertiesWindow ();
            newTableWin.DataModel = _data;
            // Here EditableItem is set to the listed table itself rather than a clone, so the
            // dialog's edits land on the entry in Items.
            newTableWin.DataModel.EditableItem = tbl;
            UIMgr.InitAndShowDialog(newTableWin, false);
            if (newTableWin.DialogResult == true)
            {
                SaveTables();
            }
        }
        /// <summary>
        /// Same steps as Save: writes the whole list and clears both edit flags.
        /// </summary>
        private void SaveTables()
        {
            SettingsManager.SaveTables(_data.Items.ToList());
            _data.IsDirty = false;
            _data.IsSaveable = false;
        }
    }
}
