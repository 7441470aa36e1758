/*
 * Collects a file name, a title, tags and a target list or folder for one unit and saves it to
 * SharePoint. On load the window localizes its texts and has TreeViewHelper build the folder tree,
 * with the window itself as the model that holds FoldersTree and FlatTree; each expanded item is
 * handed back to TreeViewHelper. The save click checks the input, signs in through AuthManager,
 * exports the unit, uploads it with a prompt before overwriting, then tags and titles it.
 * DialogResult is set only after all of these succeed, and the exported file is deleted whatever
 * the outcome.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using SharePoint.Integration.Lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharePoint.Integration.UI
{
    /// <summary>
    /// Saves a unit to a SharePoint list or folder: the unit is exported to a file, uploaded under
    /// the given name, tagged with its type tag and the given tags, and titled.
    /// </summary>
    public partial class SaveUnitWindow : Window, ISharePointFolderModel
    {
        private Func<string> _exportBlock;
        private ReusableItemType _reusableItemType;

        /// <summary>
        /// exportBlock writes the unit to a file and returns its path; it runs only when the user
        /// saves, and the file is deleted afterwards.
        /// </summary>
        public SaveUnitWindow(Func<string> exportBlock, ReusableItemType reusableItemType, string title)
        {
            InitializeComponent();
            _exportBlock = exportBlock;
            _reusableItemType = reusableItemType;
            // The title seeds both boxes; at save the name gets ".docx" appended when it lacks it,
            // while the title is used as typed.
            txtName.Text = title;
            txtTitle.Text = title;
        }

        public SimpleTreeNode<SharePointFolder> FoldersTree { get; set; }

        /// <summary>
        /// Wraps the root in a one-item list, because the tree view binds to a collection rather
        /// than a single node.
        /// </summary>
        public List<SimpleTreeNode<SharePointFolder>> FlatTree
        {
            get { return new List<SimpleTreeNode<SharePointFolder>> { FoldersTree }; }
        }

        /// <summary>
        /// Each lookup passes the control's current text from the XAML along with its key, so the
        /// translation helper has the designed text to go on.
        /// </summary>
        private void Localize()
        {
            Title = TranslationHelper.GetTranslation("Window.SaveUnitWindow.Title", Title);
            lblName.Text = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.lblName", lblName.Text);
            lblTitle.Text = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.lblTitle", lblTitle.Text);
            lblTags.Text = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.lblTags", lblTags.Text);
            lblFolders.Text = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.lblFolders", lblFolders.Text);
            btnSave.Content = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.btnSave", (string)btnSave.Content);
            btnCancel.Content = TranslationHelper.GetTranslation("Controls.SaveUnitWindow.btnCancel", (string)btnCancel.Content);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor, after InitializeComponent has filled
            // in the XAML texts that Localize passes along.
            Localize();
            TreeViewHelper.CreateFoldersTree(treeView, this);
        }

        private void treeView_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewHelper.ExpandSharePointFolder((TreeViewItem)e.OriginalSource);
        }

        /// <summary>
        /// The caption is the shared localized "error"; the message is looked up by key, with text
        /// passed along as its English wording.
        /// </summary>
        private void Warn(string key, string text)
        {
            string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
            MessageBox.Show(this, TranslationHelper.GetTranslation(key, text), localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only a list or a folder can hold the unit, not the SharePoint root above them.
            var node = treeView.SelectedItem as SimpleTreeNode<SharePointFolder>;
            if (node == null || node.Value.Id == Guid.Empty)
            {
                Warn("DialogMessages.SaveUnitWindow.FolderRequired", "Please select a folder");
                return;
            }
            // Trimmed first, so a name of only spaces counts as empty; for example, "  Report "
            // becomes "Report", then "Report.docx", while "Plan.DOCX" is kept as it is because the
            // suffix check ignores case.
            var fileName = txtName.Text.Trim();
            if (fileName.Length == 0)
            {
                Warn("DialogMessages.SaveUnitWindow.NameRequired", "'File name' is a required field");
                return;
            }
            // The unit is exported as a .docx file.
            if (!fileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".docx";
            }
            // The type tag lets the search find the unit and tells the insert its type.
            var tags = txtTags.Text.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            tags.Add(KeywordsManager.ReusableTypeTags[_reusableItemType]);

            // Stays null until the export has run, so the finally block deletes a file only if one
            // was actually produced.
            string path = null;
            // The previous cursor is kept and restored in finally, so an exception cannot leave
            // the wait cursor on.
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var credentials = AuthManager.GetCredentials();
                var sharePoint = new SharePointHelper(credentials.Site);
                path = _exportBlock();
                string uri;
                SharePointHelper.SharePointSaveResult result;
                // The callback is called when a unit of this name already exists; only a Yes
                // answer lets the upload replace it.
                sharePoint.UploadFile(credentials, path, fileName,
                    new ObjectInfo { ObjectId = node.Value.Id, ObjectType = node.Value.Type },
                    () => MessageBox.Show(this, TranslationHelper.GetTranslation("DialogMessages.SaveUnitWindow.Overwrite", "A unit with this name exists. Replace it?"),
                        "FS Pro", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes,
                    out uri, out result);
                // A declined overwrite keeps the window open for another name or folder.
                if (result == SharePointHelper.SharePointSaveResult.Success)
                {
                    // Tags and title go onto the uri that the upload returned, so they are set
                    // only after a successful upload.
                    sharePoint.AddTags(credentials, uri, tags.ToArray());
                    sharePoint.SetUnitTitle(credentials, uri, txtTitle.Text);
                    // Setting DialogResult closes the window, and ShowDialog returns true to the
                    // caller.
                    DialogResult = true;
                }
            }
            catch (Exception exception)
            {
                // Logged, then shown with the exception's message; DialogResult stays unset, so
                // the window remains open for another try.
                LogHelper.Error("Save to SharePoint failed", exception, true);
                string localized = TranslationHelper.GetTranslation("DialogMessages.SaveUnitWindow.SaveFailed", "Save to SharePoint failed");
                string localizedCaption = TranslationHelper.GetTranslation("Common.Message.error", "error");
                MessageBox.Show(this, localized + Environment.NewLine + exception.Message, localizedCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }
}
