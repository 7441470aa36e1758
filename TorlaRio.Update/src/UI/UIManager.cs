/*
 * Builds the update settings dialog in code from the object that Updater.Settings returns: a check
 * box for the update check, a text box for the update source and an OK button. The chosen values
 * are written back to that object and saved only when OK closes the dialog; closing it any other
 * way changes nothing.
 */
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.Update.Store;

namespace TorlaRio.Update.UI
{
	public static class UIManager
	{
		/// <summary>
		/// Lets the user switch the update check on or off and set the update source; OK saves them.
		/// </summary>
		public static void ShowSettings()
		{
			var settings = Updater.Settings;
			var enabled = new CheckBox { Content = TranslationHelper.GetTranslation("Update.Enabled", "Check for updates"), IsChecked = settings.Enabled, Margin = new Thickness(0, 0, 0, 8) };
			var url = new TextBox { Text = settings.UpdateUrl, Margin = new Thickness(0, 0, 0, 8) };
			var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
			var panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(enabled);
			panel.Children.Add(new Label { Content = TranslationHelper.GetTranslation("Update.Url", "Update source"), Padding = new Thickness(0) });
			panel.Children.Add(url);
			panel.Children.Add(ok);
			var window = new Window { Title = TranslationHelper.GetTranslation("Update.Settings", "Update settings"), Content = panel, Width = 400, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterScreen };
			// Setting DialogResult both closes the dialog and makes ShowDialog return true.
			ok.Click += (s, e) => window.DialogResult = true;
			if (window.ShowDialog() == true)
			{
				// IsChecked is a nullable bool, so only an explicit true enables the update check.
				settings.Enabled = enabled.IsChecked == true;
				settings.UpdateUrl = url.Text;
				StoreHelper.Save(settings);
			}
		}
	}
}
