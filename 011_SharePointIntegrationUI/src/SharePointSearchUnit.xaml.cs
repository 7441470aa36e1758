/*
 * Implements a WPF dialog that searches SharePoint for reusable units and hands the chosen files
 * to the InsertUnit callback. On load it localizes the captions, fills the available tags from
 * SharePoint and builds the folder tree. A search collects the selected unit types, tags, folder,
 * creation date and search string. It runs the query on a background task and adds the result rows
 * to the shared SearchUnitModel on the UI thread. Selecting rows keeps a 1-based insert order.
 * Insert then downloads each selected file in that order, maps its tags to a unit type and calls
 * InsertUnit. The model's Busy flag blocks closing the window until that finishes.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Misc;
using MultiSelectComboBox;
using SharePoint.Integration.Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SharePoint.Integration.UI
{
    /// <summary>
    /// Interaction logic for SharePointSearchUnit.xaml
    /// </summary>
    public partial class SharePointSearchUnit : Window
    {
        /// <summary>
        /// Holds the unit type passed to the constructor; null means no unit was preselected.
        /// </summary>
        private ReusableItemType? ReusableItemType { get; set; }

        /// <summary>
        /// Called on the UI thread with the unit type taken from the file's tags and the path of a
        /// temporary copy. The copy is deleted as soon as the call returns, so the callback must
        /// finish with the file before returning. Its bool result is ignored. If it is not set,
        /// invoking it throws, and each row is recorded as failed.
        /// </summary>
        public Func<ReusableItemType, string, bool> InsertUnit { get; set; }

        /// <summary>
        /// Serves as the DataContext, so bindings and code share it. The search and insert tasks
        /// also read SearchString, SelectedTags, CreationDate and Results from it off the UI
        /// thread.
        /// </summary>
        SearchUnitModel _model = new SearchUnitModel();

        public SharePointSearchUnit(ReusableItemType? reusableItemType)
        {
            InitializeComponent();
            this.DataContext = _model;

            ReusableItemType = reusableItemType;
            if (reusableItemType != null)
            {
                // Matches the enum value's ToString against each unit key. This preselects that
                // unit, so a search can pass validation without the user picking one.
                var item = _model.Units.Where(u => u.Key == reusableItemType.ToString()).FirstOrDefault();
                _model.SelectedUnits.Add(item.Key, item.Value);
            }
        }

        private void Localize()
        {
            // Each call passes the text set in XAML as the fallback, so a missing translation
            // keeps the design-time caption.
            Title = TranslationHelper.GetTranslation("Window.SharePointSearchUnit", Title);
            lblSearchString.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblSearchString", lblSearchString.Text);
            lblUnit.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblUnit", lblUnit.Text);
            lblCreationDate.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblCreationDate", lblCreationDate.Text);
            lblAvailableTags.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblAvailableTags", lblAvailableTags.Text);
            lblSelectedTags.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblSelectedTags", lblSelectedTags.Text);
            lblFolders.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblFolders", lblFolders.Text);
            lblSearchResults.Text = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.lblSearchResults", lblSearchResults.Text);
            btnSearch.Content = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.btnSearch", (string)btnSearch.Content);
            btnResetSearchString.Content = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.btnResetSearchString", (string)btnResetSearchString.Content);
            btnAdd.Content = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.btnAdd", (string)btnAdd.Content);
            btnInsert.Content = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.btnInsert", (string)btnInsert.Content);
            colTitle.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colTitle", (string)colTitle.Header);
            colFilename.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colFilename", (string)colFilename.Header);
            colAuthor.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colAuthor", (string)colAuthor.Header);
            colSize.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colSize", (string)colSize.Header);
            colType.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colType", (string)colType.Header);
            colLastModified.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colLastModified", (string)colLastModified.Header);
            colRank.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colRank", (string)colRank.Header);
            colPath.Header = TranslationHelper.GetTranslation("Controls.SharePointSearchUnit.colPath", (string)colPath.Header);
        }

        private void btnDeleteTag_Click(object sender, RoutedEventArgs e)
        {
            // The delete button in each selected-tag row carries its tag in CommandParameter.
            var button = (Button)sender;
            var tag = (SharePointTag)button.CommandParameter;
            _model.SelectedTags.Remove(tag);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var tags = (ObservableCollection<SharePointTag>)cmbTags.ItemsSource;
            // Only text that exactly equals an available tag's Text is added. The combo text is
            // cleared whether or not a match was found.
            var selectedTag = tags.Where(t => t.Text == cmbTags.Text).FirstOrDefault();
            if (selectedTag != null)
            {
                _model.SelectedTags.Add(selectedTag);
            }
            cmbTags.Text = string.Empty;
        }

        private bool ValidateSearchParams()
        {
            // A unit type is the only required filter; the search string, tags, date and folder
            // may all be empty.
            if (_model.SelectedUnits.Count == 0)
            {
                string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.TagsRequired", "Please select a type of unit to search");
                string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
                   
            return true;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateSearchParams())
            {
                return;
            }

            _model.Results.Clear();
            EnableControls(false);
            // The insert button is not part of EnableControls, so it is disabled here separately.
            // Only a row being selected turns it back on.
            btnInsert.IsEnabled = false;
            List<ResultRow> results = new List<ResultRow>();

            List<ReusableItemType> objTypes = new List<ReusableItemType>();
            foreach (var unitDict in _model.SelectedUnits)
            {
                // Each selected unit's value is cast to ReusableItemTypeViewItem, and its Id is
                // the type sent to the search.
                objTypes.Add((unitDict.Value as ReusableItemTypeViewItem).Id);
            }

            string selectedFolder = null;
            SimpleTreeNode<SharePointFolder> item = treeView.SelectedItem as SimpleTreeNode<SharePointFolder>;
            // The folder filter is applied only when a node is selected and its folder Id is not
            // Guid.Empty; otherwise the search is not restricted to a folder.
            if (item != null && item.Value.Id != Guid.Empty)
            {
                selectedFolder = item.Value.ServerRelativeUrl;
            }

            // The previous cursor is captured here and restored in the continuation through the
            // Dispatcher, because the continuation runs off the UI thread.
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            Mouse.UpdateCursor();
            // The unit types and folder are computed before this point so the worker never reads
            // controls. It still reads the model's properties directly.
            Task.Run(() =>
            {
                int totalRows = 0;

                LogHelper.Info("SharepointSearchUnits - getting Sharepoint credentials");
                var client = new SharePointHelper(AuthManager.GetCredentials().Site);
                LogHelper.Info("SaveUnitToSharepoint - searching...");
                // Requests page 1 with a page size of 50, so at most the first 50 matches are
                // shown. The total row count written to totalRows is not used.
                var res = client.Search(
                    AuthManager.GetCredentials(),
                    selectedFolder,
                    _model.SearchString,
                    objTypes,
                    _model.SelectedTags.Select(t => t.Text).ToList(),
                    _model.CreationDate,
                    1, 50, out totalRows);
                LogHelper.Info("SaveUnitToSharepoint - search completed");
                return res;
            })
            .ContinueWith(t =>
            {
                // The continuation runs for both success and failure on a pool thread, so every UI
                // change is marshalled through Dispatcher.Invoke.
                Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = oldCursor;
                    Mouse.UpdateCursor();
                });
                // Checked before t.Result, because reading Result on a faulted task would rethrow
                // the exception.
                if (t.Exception != null)
                {
                    LogHelper.Error("Search in SharePoint failed", t.Exception, true);
                    string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.SearchFailed", "Search in SharePoint failed");
                    string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        EnableControls(true);
                    });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        foreach (var row in t.Result)
                        {
                            // Each row is subscribed so that selection changes update the insert
                            // button and the insert order. Window_Closing removes these handlers.
                            row.PropertyChanged += ResultRow_PropertyChanged;
                            _model.Results.Add(row);
                        }
                        EnableControls(true);
                    });
                }
            });
        }

        /// <summary>
        /// Keeps InsertOrder as a gapless 1..n sequence in the order rows were selected. For
        /// example, selecting A, B and C gives them 1, 2 and 3. Deselecting B sets it to null and
        /// renumbers A to 1 and C to 2. Selecting D next gives it max 2 plus 1, which is 3. Max
        /// ignores null orders, and when no row has an order it yields null, which becomes 0, so
        /// the first selected row gets 1.
        /// </summary>
        private void ResultRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResultRow.Selected))
            {
                var count = _model.Results.Count(r => r.Selected);
                btnInsert.IsEnabled = count > 0;
                var maxOrder = _model.Results.Max(r => r.InsertOrder) ?? 0;
                var item = (ResultRow)sender;
                if (item.Selected)
                {
                    item.InsertOrder = maxOrder + 1;
                }
                else
                {
                    item.InsertOrder = null;
                    var items = _model.Results.Where(r => r.Selected).OrderBy(r => r.InsertOrder).ToList();
                    // count and items use the same Selected filter, so the loop covers exactly the
                    // selected rows.
                    for (int i = 1; i <= count; i++)
                    {
                        items[i - 1].InsertOrder = i;
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Localize runs before the SharePoint calls, so the error message below appears over a
            // translated window.
            Localize();

            try
            {
                var sharePointHelper = new SharePointHelper(AuthManager.GetCredentials().Site);
                var tags = sharePointHelper.GetTags(AuthManager.GetCredentials());
                foreach (var tag in tags)
                {
                    var item = new SharePointTag();
                    item.Text = tag;
                    _model.AvailableTags.Add(item);
                }

                // Builds the folder tree from SharePoint into treeView. Any failure here or in
                // fetching tags shows a message and closes the dialog.
                TreeViewHelper.CreateFoldersTree(treeView, _model);
            }
            catch (Exception exception)
            {
                LogHelper.Error("Sharepoint window loading error", exception, true);
                string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.SharepointUnavailable", "Failed to access SharePoint");
                string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Close();
            }
        }

        private void treeView_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so OriginalSource is the item actually
            // expanded, not the tree itself.
            TreeViewItem item = (TreeViewItem)e.OriginalSource;

            var oldCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Mouse.UpdateCursor();

                // Loads the folder's children synchronously on the UI thread, which is why the
                // wait cursor is set. The finally block restores the cursor even when loading
                // fails.
                TreeViewHelper.ExpandSharePointFolder(item);
            }
            catch (Exception exception)
            {
                LogHelper.Error("Folder contents loading error", exception, true);
                string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.SharepointUnavailable", "Failed to access SharePoint");
                string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
                Mouse.UpdateCursor();
            }
        }

        /// <summary>
        /// Carries the SharePoint tags read for a downloaded file.
        /// </summary>
        public class RetrieveFileResult
        {
            public List<string> Tags { get; set; }
        }

        private RetrieveFileResult RetrieveFileFromSharePoint(string uri, string savePath)
        {
            var sharePointHelper = new SharePointHelper(AuthManager.GetCredentials().Site);
            // Resolves the row's path against the site address using standard Uri rules. The
            // download uses the full URL, while the tag lookup uses only its AbsolutePath.
            Uri path = new Uri(new Uri(AuthManager.GetCredentials().Site), uri);
            sharePointHelper.DownloadFile(AuthManager.GetCredentials(), path.ToString(), savePath);
            var tags = sharePointHelper.GetFileTags(AuthManager.GetCredentials(), path.AbsolutePath);

            RetrieveFileResult res = new RetrieveFileResult();
            res.Tags = tags;
            return res;
        }

        /// <summary>
        /// Both lists hold "Title (Filename)" strings for the summary message and are never null.
        /// </summary>
        public class InsertResult
        {
            public InsertResult()
            {
                Added = new List<string>();
                Failed = new List<string>();
            }
            public List<string> Added { get; set; }
            public List<string> Failed { get; set; }
        }

        /// <summary>
        /// Runs on a worker thread. It processes selected rows in InsertOrder, each with its own
        /// temp file that is deleted in the finally block. InsertUnit runs through the blocking
        /// Dispatcher.Invoke, so the file still exists while the callback uses it. A row whose tags
        /// map to no unit type is skipped and listed in neither Added nor Failed.
        /// </summary>
        private InsertResult BackgroundInsert()
        {
            InsertResult ir = new InsertResult();
            foreach (ResultRow resultRow in _model.Results.Where(r => r.Selected).OrderBy(r => r.InsertOrder))
            {
                string tempFile = null;
                // GetTempFileName creates an empty file whose path the download then writes into.
                tempFile = Path.GetTempFileName();

                try
                {
                    var result = RetrieveFileFromSharePoint(resultRow.Path, tempFile);
                    var unitTypes = KeywordsManager.GetUnitTypes(result.Tags);                   
                    if(unitTypes.Count > 0) {
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Only the first unit type mapped from the file's tags is used.
                                InsertUnit(unitTypes[0], tempFile);
                                string added = String.Format("{0} ({1})", resultRow.Title, resultRow.Filename);
                                ir.Added.Add(added);
                            }
                            catch (Exception exc)
                            {
                                string failed = String.Format("{0} ({1})", resultRow.Title, resultRow.Filename);
                                LogHelper.Error("Import from SharePoint error." + failed, exc, true);
                                ir.Failed.Add(failed);
                            }
                        });
                    }
                }
                catch (Exception exception)
                {
                    var message = string.Format("Failed to load data from SharePoint reusable unit: {0}", resultRow.Filename);
                    LogHelper.Error(message, exception, true);
                    var info = string.Format("{0} ({1})", resultRow.Title, resultRow.Filename);
                    ir.Failed.Add(info);
                }
                finally
                {
                    // The file may already be gone, so deletion is guarded by an existence check.
                    if (!string.IsNullOrEmpty(tempFile) && File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
            }

            return ir;
        }

        private void EnableControls(bool enable)
        {
            // Marshalled through the Dispatcher so this can be called from both the UI thread and
            // the search continuation.
            Dispatcher.Invoke(() =>
            {
                lblSearchString.IsEnabled = lblUnit.IsEnabled = lblCreationDate.IsEnabled = lblAvailableTags.IsEnabled = lblSelectedTags.IsEnabled =
                lblFolders.IsEnabled = lblSearchResults.IsEnabled = btnSearch.IsEnabled = btnResetSearchString.IsEnabled = btnAdd.IsEnabled =
                txtSearchString.IsEnabled = cmbUnits.IsEnabled = dteCreationDate.IsEnabled = cmbTags.IsEnabled =
                    lvSelectedTags.IsEnabled = treeView.IsEnabled = resultsGrid.IsEnabled = enable;
            });
        }

        private void Insert()
        {

            // Returns silently when nothing is selected, for example on a double-click with no
            // rows selected.
            if (_model.SelectedResultsCount == 0)
            {
                return;
            }

            // A single selected row with an empty Type blocks the whole insert; the first such row
            // is named in the message.
            var unknownTypeResult = _model.Results.Where(r => r.Selected && string.IsNullOrEmpty(r.Type)).FirstOrDefault();
            if (unknownTypeResult != null)
            {
                string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.UnknownReusableUnitType", "Unknown reusable unit type");
                localized = String.Format("{0}. {1} ({2})", localized, unknownTypeResult.Title, unknownTypeResult.Filename);
                string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The caption is not restored afterwards because the dialog closes when the insert
            // finishes.
            btnInsert.Content = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.Inserting", "Inserting...");
            EnableControls(false);
            btnInsert.IsEnabled = false;

            Task.Run(() =>
            {
                // Busy is set inside the task, and Window_Closing cancels any close attempt while
                // it is true.
                _model.Busy = true;
                return BackgroundInsert();
            })
            .ContinueWith(t =>
            {
                Dispatcher.Invoke(() =>
                {
                    StringBuilder sb = new StringBuilder();
                    var result = t.Result;
                    // Only failures produce a message; a fully successful insert closes the dialog
                    // silently.
                    if (result.Failed.Count > 0)
                    {
                        string message2 = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.FailedToAdd", "Failed to add");
                        // The format yields a header followed by one entry per line, for example
                        // "Failed to add:", then "A (a.docx)", then "B (b.docx)", each followed by
                        // a newline.
                        sb.AppendFormat("{2}:{1}{0}{1}", string.Join(Environment.NewLine, result.Failed), Environment.NewLine, message2);
                        MessageBox.Show(this, sb.ToString(), "FS Pro",
                        MessageBoxButton.OK,
                        result.Failed.Count > 0 ? MessageBoxImage.Error : MessageBoxImage.Information);
                    }
                    // Busy is cleared before Close, otherwise Window_Closing would cancel this
                    // close.
                    _model.Busy = false;
                    // DialogResult is true even when some rows failed or were skipped.
                    DialogResult = true;
                    Close();
                });
            });
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            Insert(); 
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a result label runs the same insert path as the button.
            Insert();
        }

        private void btnResetSearchString_Click(object sender, RoutedEventArgs e)
        {
            // Resets the search string, tags, date and results, but leaves the selected unit types
            // and the folder selection as they are.
            _model.SearchString = string.Empty;
            _model.SelectedTags.Clear();
            _model.CreationDate = null;
            _model.Results.Clear();
        }

        private void dteCreationDate_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            // Raised by the DatePicker when the typed text cannot be parsed as a date.
            string localized = TranslationHelper.GetTranslation("DialogMessages.SharePointSearchUnit.WrongCreationDateFormat", "Wrong creation date format");
            string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
            MessageBox.Show(this, localized, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T. It
        /// returns null for a null start or when no descendant matches.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private void dteCreationDate_Loaded(object sender, RoutedEventArgs e)
        {
            DatePicker dp = sender as DatePicker;
            if (dp == null) return;
            // Localizes the DatePicker's watermark through its template part. Each lookup can fail
            // if the template has not been applied yet, and in that case the watermark is left
            // unchanged.
            DatePickerTextBox tb = GetChildOfType<DatePickerTextBox>(dp);
            if (tb == null) return;
            ContentControl wm = tb.Template.FindName("PART_Watermark", tb) as ContentControl;
            if (wm == null) return;
            wm.Content = TranslationHelper.GetTranslation("TextLiterals.CreationDateWatermark", "Select a date");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while an insert is running, so the background work and its
            // Dispatcher calls never target a closed window.
            if (_model.Busy)
            {
                e.Cancel = true;
            }
            else
            {
                foreach (var result in _model.Results)
                {
                    // Detaches the selection handlers attached after each search from the rows
                    // still in the results.
                    result.PropertyChanged -= ResultRow_PropertyChanged;
                }
            }
        }
    }
}
