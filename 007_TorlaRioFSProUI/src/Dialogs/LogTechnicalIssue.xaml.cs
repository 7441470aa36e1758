/*
 * Runs a WPF dialog where the user picks what goes into a technical issue report, sees a live size
 * estimate, and then gets a zip of diagnostic data that is shown locally, attached to a temporary
 * .eml opened by the shell, or uploaded to a support ticket. Every Settings change reruns the
 * reporter in calc-only mode to refresh the bound Estimation text. The three action buttons share
 * one path: Validate, then MakeZip under a progress window, then a check on the returned zip path.
 * CalcOnly is a shared flag on the one reporter, so each caller sets it just before MakeReport.
 */
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.Update;
using TorlaRio.Update.Store;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TorlaRio.FSPro.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for LogTechnicalIssue.xaml
	/// </summary>
	public partial class LogTechnicalIssue : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// One reporter serves both estimates and real reports; which one MakeReport does depends
		/// on CalcOnly at the moment of the call.
		/// </summary>
		private TechnicalIssueReporter _reporter;
		private string _estimation;
		/// <summary>
		/// Supplied by the caller; Validate treats a null or empty path as a document that has no
		/// file yet.
		/// </summary>
		private Func<string> _docPathProvider;
		private Func<bool> _checkDocSaved;

		public LogTechIssueSettings Settings { get; set; } = new LogTechIssueSettings();
		/// <summary>
		/// DataContext is the window itself so the XAML can bind to Settings, Estimation, LogsPath
		/// and SysInfoPath; InitReporter must run before any Settings change reaches
		/// UpdateEstimation, which uses _reporter.
		/// </summary>
		public LogTechnicalIssue(Func<string> docPathProvider, Func<bool> checkDocSaved)
		{
			InitializeComponent();
			DataContext = this;

			_docPathProvider = docPathProvider;
			_checkDocSaved = checkDocSaved;
			Settings.PropertyChanged += Settings_PropertyChanged;
			InitReporter();
		}

		private void InitReporter()
		{
			_reporter = new TechnicalIssueReporter();
			_reporter.FSProVersion = Updater.GetVersion();
			_reporter.DateValue = StoreHelper.ReadOrDefault<UpdateVersion>().Date.ToLongDateString();
			// Deferred: the reusable item lists are read from SettingsManager each time the
			// reporter invokes this, and only the paths of the five item types are kept.
			_reporter.ReusableUnitsProvider = () =>
			{
				List<ReusableItem> blocks = SettingsManager.GetReusable(ReusableItemType.Block);
				List<ReusableItem> maps = SettingsManager.GetReusable(ReusableItemType.Map);
				List<ReusableItem> sections = SettingsManager.GetReusable(ReusableItemType.Section);
				List<ReusableItem> chapters = SettingsManager.GetReusable(ReusableItemType.Chapter);
				List<ReusableItem> parts = SettingsManager.GetReusable(ReusableItemType.Part);
				ReusableItemsInfo info = new ReusableItemsInfo();
				info.Blocks.AddRange(blocks.Select(b=>b.Path));
				info.Maps.AddRange(maps.Select(m => m.Path));
				info.Sections.AddRange(sections.Select(s => s.Path));
				info.Chapters.AddRange(chapters.Select(c => c.Path));
				info.Parts.AddRange(parts.Select(p => p.Path));

				return info;
			};
			// The same delegate Validate checks, so the copied document and the validated one come
			// from one source.
			_reporter.CurrentDocumentPathProvider = _docPathProvider;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Estimation
		{
			get { return _estimation; }
			set
			{
				_estimation = value;
				// Raised on every set, even with an unchanged value, so the bound estimate label
				// always refreshes.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Estimation)));
			}
		}

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateEstimation();
		}

		private void UpdateEstimation()
		{
			// Must be set here because MakeZip leaves the flag false after a real report.
			_reporter.CalcOnly = true;
			var estimation = _reporter.MakeReport(Settings);
			var transl = TranslationHelper.GetTranslation("Controls.LogTechnical.Estimation", "Estimated report size: FC files and SIZE MB");
			// Both placeholders are replaced in the translated text; for 12 files totalling
			// 3,670,016 bytes, 3670016 / 1024 / 1024 = 3.5, giving "Estimated report size: 12
			// files and 3.5 MB".
			transl = transl
				.Replace("FC", $"{estimation.FilesCount}")
				.Replace("SIZE", $"{Math.Round((estimation.TotalBytes / 1024.0f / 1024.0f), 2)}");
			Estimation = transl;
		}

		/// <summary>
		/// Folder paths exposed for binding to the two links in the dialog.
		/// </summary>
		public string LogsPath => LogHelper.LogFolder;
		public string SysInfoPath => StoreRegistry.FolderOf(StoreLocation.Local);

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var username = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
			var transl = TranslationHelper.GetTranslation("Controls.LogTechnical.lblLogin", "You are logged in as PHLOGIN");
			lblLogin.Text = transl.Replace("PHLOGIN", username);

			// Counts every file whose full path contains "logging.log", so names with extra
			// suffixes are counted as well.
			var lfCount = Directory.GetFiles(LogHelper.LogFolder).Where(f => f.Contains("logging.log")).Count();
			transl = TranslationHelper.GetTranslation("Controls.LogTechnical.rdBtnLogFileXX", "All FS Pro for Word log files (XX log files)");
			radAllLogs.Content = transl.Replace("XX", $"{lfCount}");

			// Initial estimate; the Settings handler only fires on later changes.
			UpdateEstimation();
			SetTranslation();
		}

		/// <summary>
		/// The first group has inline English fallbacks; the rest fall back to the content already
		/// set in the XAML, so that text acts as the default when no translation exists.
		/// </summary>
		private void SetTranslation() {
			lblIncludeInformation.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.txtBlockCaution", "Include following information in my technical issue report:");
			rdBtnLogFileToday.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.rdBtnLogFileToday", "FS Pro for Word log file (today)");
			rdBtnLogFile10.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.rdBtnLogFile10", "FS Pro for Word log file (10 latest)");
			chBoxUserCofigData.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxUserCofigData", "FS Pro for Word user configuration data");
			chBoxSystemConfigData.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxSystemConfigData", "FS Pro for Word system configuration data");
			chBoxSystemInfo.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxSystemInfo", (string)chBoxSystemInfo.Content);
			chBoxExtendedConfigReport.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxExtendedConfigReport", (string)chBoxExtendedConfigReport.Content);
			chBoxIncludeReusableItems.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxIncludeReusableItems", (string)chBoxIncludeReusableItems.Content);
			chBoxMakeCopyWordFile.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxMakeCopyWordFile", (string)chBoxMakeCopyWordFile.Content);
			chBoxTicketNumber.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.chBoxTicketNumber", (string)chBoxTicketNumber.Content);
			lblAddComments.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.lblAddComments", (string)lblAddComments.Content);
			lblInformationInclude.Text = TranslationHelper.GetTranslation("Controls.LogTechnical.lblInformationInclude", lblInformationInclude.Text);
			btnSupport.Content = TranslationHelper.GetTranslation("Controls.LogTechnical.btnSupport", (string)btnSupport.Content);
		}

		private void btnZip_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
				return;

			string zipFile = null;
			// Disposing the wrapper at the end of the using block closes the progress window
			// before any message box or result window appears.
			using(var progress = new ProgressBarWrapper
			{
				ProgressBarWindowMessage = "Preparing information for report...",
				ProgressBarWindowTitle = "FS Pro"
			})
			{
				progress.Show();
				zipFile = MakeZip();
			}

			// An empty or null path is how MakeReport signals that no zip was produced.
			if (string.IsNullOrEmpty(zipFile))
			{
				MessageBox.Show("Failed to generate report", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// False marks the argument as a local zip path; the support flow passes a ticket URL
			// with true.
			var zipSent = new GeneratedTechReportWindow(zipFile, false);
			zipSent.Owner = this;
			zipSent.ShowDialog();
		}

		private void lnkSysInfoText_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Opens the link's local path through the shell rather than navigating the hyperlink.
			Process.Start(lnkSysInfo.NavigateUri.LocalPath);
		}

		private void lnkLogsText_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(lnkLogs.NavigateUri.LocalPath);
		}

		private bool Validate()
		{
			// Copying the current file needs a document that has a path and no unsaved changes.
			if (Settings.CopyCurrentFile)
			{
				if (string.IsNullOrEmpty(_docPathProvider()) || !_checkDocSaved())
				{
					MessageBox.Show(this, "The document needs to be saved", "", MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
			}

			// Checked only when a ticket number is requested: an optional single '#' followed by
			// one or more digits, so "#1234" and "1234" pass while "12a" or "#" fail.
			if (Settings.HasTicketNumber && (string.IsNullOrEmpty(Settings.TicketNumber) || !Regex.IsMatch(Settings.TicketNumber, "^[#]{0,1}[0-9]+$")))
			{
				MessageBox.Show(this, "Ticket number is a required field and it must be a number", "", MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			return true;
		}

		private string MakeZip()
		{
			// Full mode writes the zip; the path comes back in ZipPath.
			_reporter.CalcOnly = false;
			var report = _reporter.MakeReport(Settings);
			return report.ZipPath;
		}

		private void btnEmail_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
				return;

			string zipFile = null;
			using (var progress = new ProgressBarWrapper
			{
				ProgressBarWindowMessage = "Preparing information for report...",
				ProgressBarWindowTitle = "FS Pro"
			})
			{
				progress.Show();
				zipFile = MakeZip();
			}

			if (string.IsNullOrEmpty(zipFile))
			{
				MessageBox.Show("Failed to generate report", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// A fresh GUID name avoids clashing with earlier .eml files in the temp folder.
			string eml = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.eml");
			try
			{
				MailHelper.GenerateEML("support@helpdesk.example", "Technical Issue Report", new List<MailAttachmentInfo>()
				{
					new MailAttachmentInfo()
					{
						Path = zipFile,
						MediaType = "application",
						MediaSubType = "zip"
					}
				}, eml);

				// Opened with the default handler for .eml; waiting keeps the file in place while
				// that process runs. Process.Start returns null when no new process is started,
				// and then the file is deleted right away.
				var process = Process.Start(eml);
				process?.WaitForExit();
			}
			finally
			{
				//cleanup
				if (File.Exists(eml))
				{
					// Only the .eml is removed here; the zip stays on disk.
					File.Delete(eml);
				}
			}
		}

		private void btnSupport_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
				return;

			string zipFile = null;
			using (var progress = new ProgressBarWrapper
			{
				ProgressBarWindowMessage = "Preparing information for report...",
				ProgressBarWindowTitle = "FS Pro"
			})
			{
				progress.Show();
				zipFile = MakeZip();
			}

			if (string.IsNullOrEmpty(zipFile))
			{
				MessageBox.Show("Failed to generate report", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			var sentToSupport = false;
			string reportURL = null;
			using (var progress = new ProgressBarWrapper
			{
				ProgressBarWindowMessage = "Sending data...",
				ProgressBarWindowTitle = "FS Pro"
			})
			{
				progress.Show();
				var api = new TechIssueAPI();

				// Produces "FS Pro <version>", with " - <login>" appended when the license has a
				// login.
				var username = "FS Pro " + Updater.GetVersion();
				if (!string.IsNullOrEmpty(LicenseHelper.License?.Login)) {
					username += " - " + LicenseHelper.License?.Login;
				}

				// Starts as the typed number and is replaced only when the create or update call
				// returns a response.
				string ticketId = Settings.TicketNumber;
				if (!Settings.HasTicketNumber)
				{					
					var createTicketResponse = api.CreateTicket(LicenseHelper.GetLicenseSessionKey(), username, Settings.Comments);
					if (createTicketResponse != null)
					{
						ticketId = createTicketResponse.id.ToString();
						reportURL = createTicketResponse.url;
					}
				}
				else
				{
					var updateTicketResponse = api.UpdateTicket(LicenseHelper.GetLicenseSessionKey(), Settings.TicketNumber, username, Settings.Comments);
					if (updateTicketResponse != null)
					{
						ticketId = updateTicketResponse.id.ToString();
						reportURL = updateTicketResponse.url;
					}
				}

				// Without a ticket id nothing is uploaded and sentToSupport stays false.
				if (!string.IsNullOrEmpty(ticketId))
				{
					var client = new TechIssueAPI();
					sentToSupport = client.AttachFile(ticketId, zipFile, LicenseHelper.GetLicenseSessionKey(), ProxyHelper.GetProxy());
				}
			}

			if (!sentToSupport)
			{
				MessageBox.Show("Failed to send report", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			
			// The result window needs a URL; if the API gave none but the upload worked, the send
			// ends with no message.
			if (!string.IsNullOrEmpty(reportURL))
			{
				var zipSent = new GeneratedTechReportWindow(reportURL, true);
				zipSent.Owner = this;
				zipSent.ShowDialog();
			}

			//remove the report
			try
			{
				// Reached only after a successful upload; failures return earlier and keep the
				// zip, and errors while deleting are ignored.
				if (File.Exists(zipFile))
				{
					File.Delete(zipFile);
				}
			}
			catch (Exception)
			{
				//noop
			}
		}
	}
}
