/*
 * Shows a ListStyle's symbol as a glyph on a button and lets the user replace it. SetDataItem
 * supplies the style; the picker dialog or the selector handler then writes the new Symbol into
 * it, redraws the button through UpdateUI and raises SymbolChanged with null arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.UI.Admin;

namespace TorlaRio.FSPro.UI.Controls {
	/// <summary>
	/// Interaction logic for SymbolEditor.xaml
	/// </summary>
	public partial class SymbolEditor : UserControl {
		public event EventHandler SymbolChanged;
		private bool IsContexMenuOpen = false;

		public SymbolEditor() {
			InitializeComponent();
		}

		private ListStyle DataItem;

		public void SetDataItem(ListStyle item) {
			DataItem = item;
			UpdateUI();
		}

		private void ctlSelector_SymbolChanged(Symbol symbol) {
			DataItem.Symbol = symbol;
			UpdateUI();
			if (SymbolChanged != null) SymbolChanged(this, null);
		}

		private void UpdateUI() {
			if (DataItem == null || DataItem.Symbol == null) {
				// With no style or no symbol, the button is blanked and its font family is left as
				// it was.
				btnPicker.Content = string.Empty;
			} else {
				btnPicker.FontFamily = DataItem.Symbol.Font == null ? this.FontFamily : new FontFamily(DataItem.Symbol.Font);
				// Code points above 0xFFFF become a two-char surrogate pair.
				btnPicker.Content = Char.ConvertFromUtf32(DataItem.Symbol.CharacterCode);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			UpdateUI();
		}

		private void BtnPicker_OnClick(object sender, RoutedEventArgs e) {
			
			var win = new SymbolSelectorWindow();
			// Assumes SetDataItem has run; DataItem is dereferenced without a null check. A style
			// with no symbol yet opens with nothing selected.
			if (DataItem.Symbol != null) win.ctlSelector.SetSelection(DataItem.Symbol);

			// The style is changed only when the dialog returns true.
			if (UIMgr.Inst.ShowDialog(win)) {
				DataItem.Symbol = win.SelectedSymbol;
				UpdateUI();
				if (SymbolChanged != null) SymbolChanged(this, null);
			}
		}

	}
}
