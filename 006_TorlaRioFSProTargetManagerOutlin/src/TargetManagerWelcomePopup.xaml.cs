/*
 * Modal welcome dialog whose owner is set through WindowsHelper.SetWordOwner. Its write-only
 * TargetManagerEnabled shows a help link only while the manager is disabled. Clicking the link
 * starts a process for the help page; a failure is logged, not thrown. OK just closes the dialog.
 */
using TorlaRio.Core.UI;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorlaRio.FSPro.TargetManagerOutline {
	/// <summary>
	/// Interaction logic for TargetManagerWelcomePopup.xaml
	/// </summary>
	public partial class TargetManagerWelcomePopup : Window {
		public TargetManagerWelcomePopup() {
			InitializeComponent();
			WindowsHelper.SetWordOwner(this);
		}

		public bool TargetManagerEnabled {
			set {
				if(value) {
					txtLinkMessage.Visibility = Visibility.Collapsed;
				} else {
					txtLinkMessage.Visibility = Visibility.Visible;
				}
			}
		}
		private void btnOK_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void txtLinkMessage_MouseDown(object sender, MouseButtonEventArgs e) {
			try {
				var psi = new ProcessStartInfo("https://help.vendor.example/hc/en-us/articles/360018993898-Why-can-t-I-use-the-Target-Manager-");
				Process.Start(psi);
				// The mouse event is marked handled only when the process started without an
				// exception.
				e.Handled = true;
			} catch(Exception ex) {
				Core.Helpers.LogHelper.Error("Opening URL error", ex, true);
			}
		}
	}
}
