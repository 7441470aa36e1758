/*
 * Exercises the technical issue report path from both ends. TechnicalIssueReporter first runs with
 * CalcOnly to estimate the file count and size without writing anything, then runs again to build
 * the real zip, whose entries and Issue Report.txt text are checked. The second test points the
 * HelpdeskServerUrl setting at a HelpdeskServer instance and drives TechIssueAPI through creating,
 * updating and attaching to a ticket, then reads back what the server recorded. Both tests share
 * the CoreInstall fixture of the Core collection, so files left in its folders by other tests
 * count toward the expected totals.
 */
using System;
using System.IO;
using System.Linq;
using HelpdeskApi;
using Ionic.Zip;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using Xunit;

namespace TorlaRio.Tests.Core
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another against the same CoreInstall, so
    /// its data folders may already hold files from earlier tests.
    /// </summary>
    [Collection("Core")]
    public class TechIssueTests
    {
        /// <summary>
        /// Shared install whose Root, Data and Local folders the tests write into and read back.
        /// </summary>
        readonly CoreInstall _install;

        /// <summary>
        /// xUnit passes in the collection's CoreInstall fixture here.
        /// </summary>
        public TechIssueTests(CoreInstall install)
        {
            _install = install;
        }

        [Fact]
        public void BuildsTheIssueReportZipAndItsEstimate()
        {
            // User settings file in the local data store; with IncludeUserConfigurationData it
            // must appear under UserConfigurationData/ in the zip.
            File.WriteAllText(Path.Combine(StoreRegistry.FolderOf(StoreLocation.LocalData), "FSPro5Settings.dat"), "<FSPro5Settings />");
            // System settings file in the install's Data folder, expected under
            // SystemConfigurationData/ in the zip.
            File.WriteAllText(Path.Combine(_install.Data, "SystemSettings.dat"), "<NewDataSet />");
            // The reporter reaches this document only through CurrentDocumentPathProvider; with
            // CopyCurrentFile it is zipped at the top level.
            var doc = Path.Combine(_install.Root, "Current.docx");
            File.WriteAllText(doc, "document");
            // Writes to the log so a logging.log file exists for the Log/ folder of the report.
            LogHelper.Info("a line for today's log");
            // Every include option is on, so the estimate and the zip cover the largest set of
            // files; the ticket number is given with '#' here, but the report text shows "Ticket
            // number: 1234" without it.
            var settings = new LogTechIssueSettings
            {
                IncludeUserConfigurationData = true,
                IncludeSystemConfigurationData = true,
                CopyCurrentFile = true,
                HasTicketNumber = true,
                TicketNumber = "#1234",
                Comments = "Word hangs on save",
            };
            // CalcOnly makes MakeReport count files and bytes without writing a zip; the
            // FSProVersion string is what the report prints after "Version:".
            var reporter = new TechnicalIssueReporter { FSProVersion = "7.0.0", CurrentDocumentPathProvider = () => doc, CalcOnly = true };

            var estimate = reporter.MakeReport(settings);
            // An estimate returns no zip path and leaves the TechReports folder absent or empty.
            Assert.Null(estimate.ZipPath);
            Assert.False(Directory.Exists(Path.Combine(_install.Local, "TechReports")) && Directory.GetFiles(Path.Combine(_install.Local, "TechReports")).Any());

            // The same reporter and settings now build the real file, so its count can be compared
            // with the estimate.
            reporter.CalcOnly = false;
            var report = reporter.MakeReport(settings);

            // The name joins the fixed prefix with the current day formatted as ddMMyyyy.
            Assert.Equal("FSPro_IssueReport_" + DateTime.Now.ToString("ddMMyyyy") + ".zip", Path.GetFileName(report.ZipPath));
            // Issue Report.txt, the user files, SystemSettings.dat, the document and the log; other
            // tests of the shared install may have added user files and the built-in FontSet.dat.
            var userFiles = Directory.GetFiles(StoreRegistry.FolderOf(StoreLocation.LocalData), "*", SearchOption.AllDirectories).Length;
            // FontSet.dat adds one entry only when it exists in the Data folder.
            var fontSet = File.Exists(Path.Combine(_install.Data, "FontSet.dat")) ? 1 : 0;
            // Four fixed entries plus every user file plus the optional font set; for example one
            // user file and no FontSet.dat gives 4 + 1 + 0 = 5.
            Assert.Equal(4 + userFiles + fontSet, report.FilesCount);
            // The CalcOnly run must predict exactly the files the real run writes.
            Assert.Equal(estimate.FilesCount, report.FilesCount);
            Assert.True(estimate.TotalBytes > 0);
            // Entry names read back through Ionic.Zip use forward slashes after their folder
            // prefix.
            using (var zip = ZipFile.Read(report.ZipPath))
            {
                var names = zip.Entries.Select(e => e.FileName).ToList();
                Assert.Contains("UserConfigurationData/FSPro5Settings.dat", names);
                Assert.Contains("SystemConfigurationData/SystemSettings.dat", names);
                Assert.Contains("Current.docx", names);
                // The log entry is matched loosely: any name under Log/ that contains logging.log.
                Assert.Contains(names, n => n.StartsWith("Log/") && n.Contains("logging.log"));
                var text = new StreamReader(zip["Issue Report.txt"].OpenReader()).ReadToEnd();
                Assert.Contains("Ticket number: 1234", text);
                Assert.Contains("Word hangs on save", text);
                Assert.Contains("Version: 7.0.0", text);
                // The report text also carries WMI data with a Win32_Processor section.
                Assert.Contains("WMI Info: Win32_Processor", text);
            }
            // A second report on the same day gets the next free name.
            Assert.EndsWith(DateTime.Now.ToString("ddMMyyyy") + "_1.zip", reporter.MakeReport(settings).ZipPath);

            // Without a saved document, the report goes on without it.
            reporter.CurrentDocumentPathProvider = () => null;
            // Only the document entry drops out, so the count falls by one, for example from 5 to
            // 4.
            Assert.Equal(report.FilesCount - 1, reporter.MakeReport(settings).FilesCount);
        }

        [Fact]
        public void SendsTheReportToTheHelpdesk()
        {
            // A file written directly under a report-style name; that name is what the attachment
            // must carry.
            var zipPath = Path.Combine(_install.Root, "FSPro_IssueReport_01022024.zip");
            // 600 bytes whose values wrap through 0 to 255 and start again, so a truncated or
            // altered body is caught.
            var bytes = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(zipPath, bytes);
            using (var server = new HelpdeskServer())
            {
                // BaseUrl ends in a slash, as the raw upload below relies on, but the setting is
                // stored without it.
                SystemSettings.Instance.AddSetting("HelpdeskServerUrl", server.BaseUrl.TrimEnd('/'));
                // The setting lives on the shared SystemSettings.Instance, so the finally block
                // clears it whether or not an assert fails.
                try
                {
                    var api = new TechIssueAPI();
                    // The licence session key is passed as the access token on every call.
                    var key = LicenseHelper.GetLicenseSessionKey();

                    var created = api.CreateTicket(key, "FS Pro 7.0.0", "Word hangs");
                    // The update reuses the id from the create result as a string; the server
                    // keeps the newest subject and appends the comment.
                    var updated = api.UpdateTicket(key, created.id.ToString(), "FS Pro 7.0.0 - ann", "Again today");
                    Assert.True(api.AttachFile(created.id.ToString(), zipPath, key, null));

                    Assert.Equal(created.url, updated.url);
                    var ticket = server.Tickets[created.id];
                    // The server records the token it was called with, which must be the value
                    // GetLicenseSessionKey returned.
                    Assert.Equal("TestKey13081", ticket.AccessToken);
                    Assert.Equal("FS Pro 7.0.0 - ann", ticket.Subject);
                    Assert.Equal(new[] { "Word hangs", "Again today" }, ticket.Comments);
                    var file = ticket.Attachments.Single();
                    Assert.Equal("FSPro_IssueReport_01022024.zip", file.FileName);
                    // The multipart part carries the name twice: as a "filename" form field in its
                    // original case and as the part's own file name in lower case.
                    Assert.Equal("FSPro_IssueReport_01022024.zip", file.Fields["filename"]);
                    Assert.Equal("fspro_issuereport_01022024.zip", file.PartFileName);
                    Assert.Equal("application/zip", file.ContentType);
                    Assert.Equal(bytes, file.Content);
                    // A file posted on its own reaches the server byte for byte.
                    Uploader.UploadMultipart(bytes, "raw.bin", "application/octet-stream", server.BaseUrl + "users/tickets/" + created.id + "/attachFile?file_name=raw.bin&access_token=" + key);
                    // It arrives as the newest attachment on the same ticket.
                    Assert.Equal(bytes, ticket.Attachments.Last().Content);

                    // An unknown ticket (404) and a missing token (401) both come back as null.
                    Assert.Null(api.UpdateTicket(key, "999", "FS Pro", "lost"));
                    Assert.Null(api.CreateTicket(null, "FS Pro", "no token"));
                    // Each upload frees its connection, so later ones go through, and one to an
                    // unknown ticket reports the failure.
                    Assert.True(api.AttachFile(created.id.ToString(), zipPath, key, null));
                    // AttachFile reports a missing ticket by returning false rather than throwing.
                    Assert.False(api.AttachFile("999", zipPath, key, null));
                }
                finally
                {
                    SystemSettings.Instance.AddSetting("HelpdeskServerUrl", null);
                }
            }
        }
    }
}
