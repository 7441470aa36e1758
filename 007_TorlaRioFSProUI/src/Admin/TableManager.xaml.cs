/*
 * Edits the saved table presets and the document's table settings in a dialog window. The presets
 * are loaded into Items, and choosing one builds a user-defined copy in EditableItem, which the
 * editor fields bind to. The first edit sets IsDirty, which then blocks any change of selection
 * until the edit is saved or saved as. Every save writes the whole Items list back through
 * SettingsManager. Once the window has loaded, the preview grid is rebuilt from the selected table
 * on each selection change, and the OK button stores the settings tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.UI.Themes;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorlaRio.FSPro.UI.Controls;

namespace TorlaRio.FSPro.UI.Admin {

	/// <summary>
	/// Interaction logic for TableManager.xaml
	/// </summary>
	public partial class TableManager : INPCExternal, UIData.Table {
		#region construction

		static TableManager() {
			// A static constructor runs once before the first instance, so this key is registered
			// before any InitializeComponent call parses the XAML.
			SwapConverter.Register("TableColWidth", 1M, "*");
		}

		public TableManager() {
			InitializeComponent();
			// In silent mode only the XAML is built, so Items, Settings and DocumentSettings stay
			// null.
			if (UIMgr.IsSilent) return;
			Items = new ObservableCollection<FSProTable>(SettingsManager.GetTables());
			// Goes through the SelectedItem setter so that EditableItem and IsDeletable are set
			// up; the preview is skipped here because HasLoaded is still false.
			this.Set(x => x.SelectedItem, Items.IndexOrDefault(0));
			ThemeManager.ApplyBgd(this);

			btnInsert.Visibility = UIData.CanInsertTable.VisibilityValue();

			NumValidator.RestrictInt(txtRowsInTables, txtNumberOfColumns, txtNumberOfRows, txtRowHeight);
			Settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
			// Works on a clone, so edits on the settings tab reach the stored document settings
			// only when OK saves them.
			DocumentSettings = StoreInfo.GetDocSettings().Clone();
			colAlign.ItemsSource = EnumTranslator.GetEnumTexts<HAlignment>();
			DataContext = this;
		}

		#endregion construction

		#region public fields

		public FSPro5Settings Settings { get; set; }
		public FSProDocumentSettings DocumentSettings { get; set; }
		public MeasureSize BlockLabelWidth { get; set; }

		public ObservableCollection<FSProTable> Items { get; set; }
		public bool IsDeletable { get; set; }
		public bool IsDirty { get; set; }
		public bool IsSaveable { get; set; }
		public FSProTable EditableItem { get; set; }
		private FSProTable mySelection;
		private bool HasLoaded;

		public FSProTable SelectedItem {
			get { return mySelection; }
			// While IsDirty is set, the new value is dropped and a change is still raised, so the
			// bound list snaps back to the current table; callers must clear IsDirty first to move
			// the selection.
			set {
				if (IsDirty) {
					this.OnPropertyChanged(nameof(SelectedItem));
					return;
				}
				this.Set(x => x.IsDirty, false);
				this.Set(x => x.IsSaveable, false);
				mySelection = value;
				this.OnPropertyChanged(nameof(SelectedItem));
				UpdatePreview();
				// Only user-defined tables can be deleted, and IsDeletable also decides whether an
				// edit makes IsSaveable true.
				this.Set(x => x.IsDeletable, SelectedItem != null && SelectedItem.IsUserDefined);
				this.Set(x => x.EditableItem, Clone());
			}
		}

		#endregion public fields

		#region INPC Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		void INPCExternal.OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion INPC Implementation;

		#region private methods

		/// <summary>
		/// The copy is always marked UserDefined, so editing a built-in table yields a user table
		/// rather than changing the original.
		/// </summary>
		private FSProTable Clone() {
			if (mySelection == null) return null;
			var t = mySelection.Clone();
			t.Type = FSProTable.TableType.UserDefined;
			return t;
		}

		private bool Rename(FSProTable item) {
			var dlg = new Name(NamePurpose.Table);
			if (UIMgr.Inst.ShowDialog(dlg)) {
				item.Name = dlg.NameText;
				item.Description = dlg.DescriptionText;
				return true;
			}
			return false;
		}

		#endregion private methods

		#region event handlers

		private void btnSaveAs_Click(object sender, RoutedEventArgs e) {
			var item = EditableItem.Clone();
			// The location is cleared so the new table is stored as a separate entry, not as the
			// edited one; cancelling the rename changes nothing.
			item.ClearLocation();
			item.Type = FSProTable.TableType.UserDefined;

			if (!Rename(item)) return;
			Items.Add(item);
			// IsDirty has to be cleared before the assignment below, or the SelectedItem setter
			// would ignore it.
			this.Set(x => x.IsDirty, false);
			SelectedItem = item;
			Save();
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e) {
			var ix = Items.IndexOf(SelectedItem);
			Items.Remove(SelectedItem);
			this.Set(x => x.IsDirty, false);
			// Selects whatever now sits at the removed index, as returned by IndexOrDefault.
			SelectedItem = Items.IndexOrDefault(ix);
			Save();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e) {
			// A user table is replaced in its own slot; a built-in one gets a default "Copy of"
			// name, is renamed, and is added as a new entry while the built-in stays selected.
			if (mySelection.IsUserDefined) {
				Items[Items.IndexOf(mySelection)] = EditableItem;
				this.Set(x => x.IsDirty, false);
				SelectedItem = EditableItem;
			} else {
				EditableItem.Name = Translations.CopyOf.Text + " " + EnumTranslator.GetEnumText(mySelection.Type);
				EditableItem.Description = Translations.TableDescriptionNew.Text;
				if (!Rename(EditableItem)) return;
				Items.Add(EditableItem);
			}
			Save();
		}

		private void Save() {
			SettingsManager.SaveTables(Items.ToList());
			this.Set(x => x.IsDirty, false);
			this.Set(x => x.IsSaveable, false);
		}

		private void btnInsert_Click(object sender, RoutedEventArgs e) {
			// Insert returns true only when a table is selected.
			DialogResult = SelectedItem != null;
			Close();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void field_Dirtied(object sender, DataTransferEventArgs e) {
			// Only the first edit changes the flags; built-in tables never become saveable this
			// way.
			if (IsDirty) return;
			this.Set(x => x.IsDirty, true);
			if (IsDeletable) this.Set(x => x.IsSaveable, true);
		}

		private void cell_Dirtied(object sender, System.EventArgs e) {
			// field_Dirtied does not read its arguments, so nulls are passed.
			field_Dirtied(null, null);
		}

		private void UpdatePreview() {
			// The column widths depend on the grid's ActualWidth, so building waits for
			// Window_Loaded.
			if (!HasLoaded) return;
			dgPreview.Columns.Clear();
			dgPreview.Items.Clear();
			if (SelectedItem == null)
				return;
			var colIdx = 1;
			var width = SelectedItem.StretchPercent();
			foreach (var col in SelectedItem.Columns) {
				var style = new Style(typeof (TextBlock));
				style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, col.Alignment.HAlign()));
				style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
				style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(1, 0, 1, 0)));
				var c = new DataGridTextColumn {
					Binding = new Binding(Item.ColumnName(colIdx)),
					ElementStyle = style
				};
				double w = Convert.ToDouble(col.IsStretch ? width : col.Width);
				// Widths are percentages of the grid width less 2; with ActualWidth 402 a 25
				// percent column is 100 pixels, and stretch columns use StretchPercent.
				c.Width = new DataGridLength((dgPreview.ActualWidth - 2) * w / 100);
				dgPreview.Columns.Add(c);
				colIdx++;
			}
			// The last column takes a star width, so it fills whatever the fixed widths leave
			// over.
			dgPreview.Columns.Last().Width = new DataGridLength(1, DataGridLengthUnitType.Star);

			dgPreview.Items.Add(new Item(SelectedItem.Columns));
			// Shows a caption row and at most three rows; with NumberOfRows 10, count is 3 and the
			// third row shows "...", while 2 rows give two blank rows and no ellipsis.
			var count = Math.Min(3, SelectedItem.NumberOfRows);
			var needsEllipses = count < SelectedItem.NumberOfRows;
			for (int i = 0; i < count; i++) {
				dgPreview.Items.Add(new Item(needsEllipses && i == count - 1));
			}
			// Sizes the grid to fit the shown rows, so it does not scroll.
			dgPreview.Height = dgPreview.ColumnHeaderHeight + dgPreview.Items.Count * dgPreview.RowHeight;
		}

		public class Item {
			public Item(IList<FSProTable.Column> cols) {
				// Column captions fill Col1 to Col10 in order, and any missing column stays null.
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

			public Item(bool ellipses) {
				// A row without ellipses stays blank in every column.
				if (ellipses)
					Col1 = Col2 = Col3 = Col4 = Col5 = Col6 = Col7 = Col8 = Col9 = Col10 = "...";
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
			/// <summary>
			/// Must match the property names above, because the preview columns bind by this name.
			/// </summary>
			public static string ColumnName(int ix) {
				return "Col" + ix;
			}
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Insert shows only on the tables tab and OK only on the settings tab, which overrides
			// the visibility set in the constructor.
			btnInsert.Visibility = tabTables.IsSelected.VisibilityValue();
			btnOk.Visibility = tabSettings.IsSelected.VisibilityValue();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
			// Without the override, the stored width is cleared instead of kept.
			if (!DocumentSettings.OverrideBlockLabelWidth) {
				DocumentSettings.BlockLabelWidth = null;
			}
			StoreHelper.Save(Settings);
			StoreInfo.SaveDocSettings(DocumentSettings);
			Close();
		}

		private void btnSetDefaultBlockLabelWidth_Click(object sender, RoutedEventArgs e) {
			txtBlockLabelWidth.cboUnit.SelectedIndex = 0;
			txtBlockLabelWidth.txtValue.Text = "1.2";
			BlockLabelWidth.Value = 86.4f;
		}

		private void intbox_Pasting(object sender, DataObjectPastingEventArgs e) {
			NumValidator.IntBoxPasting(sender, e, false);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			HasLoaded = true;
			UpdatePreview();
			SetTranslation();
		}

		private void SetTranslation()
		{
			grpProperties.Header = 
				TranslationHelper.GetTranslation(
					"Controls.TableManager.grpProperties", 
					"Properties"
				);
		}

		#endregion event handlers
	}
}
