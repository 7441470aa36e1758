/*
 * Edits a numeric value with a unit picked from a combo box, and passes its fields' dirtied
 * notifications on through FieldDirtied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.UI.Controls {
	/// <summary>
	/// Interaction logic for SizeEditor.xaml
	/// </summary>
	public partial class SizeEditor : UserControl {
		
		public SizeEditor() {
			InitializeComponent();
			// Fills the unit list with the translated text of each MeasureUnit value.
			cboUnit.ItemsSource = EnumTranslator.GetEnumTexts<MeasureUnit>();
		}

		public event EventHandler<DataTransferEventArgs> FieldDirtied;
		/// <summary>
		/// Re-raises the event with the editor as sender, so listeners see this control rather than
		/// the inner field.
		/// </summary>
		private void field_Dirtied(object sender, DataTransferEventArgs e) {
			if (FieldDirtied != null) FieldDirtied(this, e);
		}

		private void intbox_Pasting(object sender, DataObjectPastingEventArgs e) {
			NumValidator.IntBoxPasting(sender, e, true);
		}

		private void cboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// After a unit change, re-reads the bound source into txtValue so the shown value is
			// refreshed.
			txtValue.GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<decimal?>.ValueProperty).UpdateTarget();
		}
	}
}
