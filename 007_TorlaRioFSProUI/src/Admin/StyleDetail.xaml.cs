/*
 * Code-behind for a WPF window declaring handlers for field binding updates, decimal pasting,
 * symbol changes, the New/Delete/Save/Cancel buttons and three all-same checkboxes; every body is
 * empty, so none of these events changes any state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorlaRio.FSPro.UI.Controls;


namespace TorlaRio.FSPro.UI.Admin
{
	public partial class StyleDetail : Window
	{
		public StyleDetail()
		{
		}

		private void field_Dirtied(object sender, DataTransferEventArgs e)
		{
		}

		/// <summary>
		/// The event args are left untouched, so a paste is neither cancelled nor altered and
		/// proceeds as WPF would handle it by default.
		/// </summary>
		private void decimalbox_Pasting(object sender, DataObjectPastingEventArgs e)
		{

		}

		private void ctlSymbol_ClearSymbolClicked(object sender, System.EventArgs e)
		{
		}

		private void ctlSymbol_SymbolChanged(object sender, System.EventArgs e)
		{
		}

		private void btnNew_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{

		}

		private void ckAllSameWidth_Checked(object sender, RoutedEventArgs e)
		{

		}

		private void ckAllSameStyle_Checked(object sender, RoutedEventArgs e)
		{

		}

		private void ckAllSameColor_Checked(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Both arguments are ignored, so calling this has no effect.
		/// </summary>
		private void UpdateBorderSameness(BorderEditor.PropertyName p, object sender)
		{

		}
	}
}
