/*
 * Code-behind for a modal window that lets the user pick a document template and manage custom
 * templates. The constructor keeps only the non-builtin entries from WizardManager and makes the
 * window its own binding source. The add and delete handlers change CustomItems and then save the
 * whole list through SettingsManager. Selection can come from the list box or from radio buttons
 * bound to each template. Either way it goes through UpdateSelection into SelectedItem, whose
 * setter also loads the preview image.
 */
using TorlaRio.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Microsoft.Win32;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using TorlaRio.Core.I18n;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : Window, INPCExternal, Store.UIData.Wizard
    {
        private WizardDoc myItem;


        public Wizard()
        {
            InitializeComponent();

            // Builtin entries are filtered out here, so CustomItems holds only entries the user
            // can delete.
            var allIoItems = WizardManager.GetCurrentDocs(null);

            this.Set(x => x.CustomItems, new ObservableCollection<WizardDoc>(allIoItems.Where(x => !x.IsBuiltin)));
            lblHelp.Text = TranslationHelper.GetTranslation("Controls.Wizard.lblHelp", "Add a Template");
            
            // The window is the binding source, so CustomItems, SelectedItem and Preview are bound
            // through this DataContext.
            this.DataContext = this;
            this.SetWordOwner();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public WizardDoc[] Items { get; set; }
        public ObservableCollection<WizardDoc> CustomItems { get; set; }

        public WizardDoc SelectedItem
        {
            get { return myItem; }
            set
            {
                myItem = value;
                this.OnPropertyChanged("SelectedItem");
                // Preview has a plain setter, so the setter raises its change event itself once
                // the image is loaded. A null selection clears the image.
                Preview = (myItem!=null) ? ImgHelper.Load(WizardManager.GetPreviewPathOf(myItem)) : null;
                this.OnPropertyChanged("Preview");
            }
        }
        public BitmapImage Preview { get; set; }

        void INPCExternal.OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnAddEllipsis_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            string docs = Translations.AllDocumentFiles.Text + "(*.doc;*.docx;*.dotx)|*.doc;*.docx;*.dotx";
            dlg.Filter = docs;
            dlg.Multiselect = false;
            var x = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as a confirmed
            // file choice.
            if (x.HasValue && x.Value)
            {
                WizardDoc custom = WizardManager.AddNewDoc(dlg.FileName);
                WizardManager.CopyFileToCustomWizardDocsPath(dlg.FileName, custom.Name);
                custom.CurrentTranslation.Name = custom.Name;

                CustomItems.Add(custom);
                SettingsManager.SaveTemplates(CustomItems.ToList());
                // Selecting the new last entry raises SelectionChanged, which makes it the
                // SelectedItem and enables Delete.
                lstCustomItems.SelectedIndex = CustomItems.Count - 1;

            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete is enabled only while SelectedItem is non-null, so this check assumes a
            // selection exists.
            if (SelectedItem.IsBuiltin)
            {
                throw new ArgumentException("Selection Expected not to be Builtin");
            }

            int index = CustomItems.IndexOf(SelectedItem);

            CustomItems.Remove(SelectedItem);
            SettingsManager.SaveTemplates(CustomItems.ToList());

            // The old index is reused so the item that moved into the removed slot gets selected,
            // through IndexOrDefault.
            this.Set(x => x.SelectedItem, CustomItems.IndexOrDefault(index));
        }


        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true reports a confirmed choice to the caller of ShowDialog.
            // The caller can then read SelectedItem.
            this.DialogResult = true;
            this.Close();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lstCustomItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            var x = lstCustomItems;
            var y = x.SelectedItem;
            this.SelectedItem = y as WizardDoc;
            btnDelete.IsEnabled = this.SelectedItem != null;

        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var x = (RadioButton)sender;
            // Each radio button's DataContext is its template entry. Selecting that entry in the
            // list runs the normal selection path.
            var y = (WizardDoc)x.DataContext;
            lstCustomItems.SelectedItem = y;
        }

        private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var x = (RadioButton)sender;
            var y = (WizardDoc)x.DataContext;
            // Clearing the list selection sets SelectedItem to null, which clears the preview and
            // disables Delete.
            lstCustomItems.SelectedItem = null;
        }
    }

}
