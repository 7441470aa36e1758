/*
 * Takes a name for a new table, then opens the properties dialog on the same TblManagerViewModel.
 * Only if that dialog returns OK is a copy of the edited item stored as a user-defined table and
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.UI;
using TorlaRio.Core.I18n;
using TorlaRio.Core;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for CreateNewTableWindow.xaml
    /// </summary>
    public partial class CreateNewTableWindow : Window
    {
        public CreateNewTableWindow()
        {
            InitializeComponent();
            DataContext = this;
            lblTitle.Text = TranslationHelper.GetTranslation("CreateNewTableWindow.lblTitle", lblTitle.Text);
            WindowsHelper.SetWordOwner(this);
        }

        public TblManagerViewModel DataModel { get; internal set; }


        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            var window = new CreateNewTablePropertiesWindow();
            window.DataModel = DataModel;
            UIMgr.InitAndShowDialog(window, false);
            if (window.DialogResult == true)
            {
				Save();
                DialogResult = true;
            }
            // The window closes whether or not the properties dialog was confirmed, and
            // DialogResult stays unset on cancel.
            Close();
        }

        bool Save()
        {
            // The clone, not EditableItem itself, gets the new name, a cleared location and the
            // UserDefined type before it joins Items.
            var newItem = IOHelper.Clone(DataModel.EditableItem);
            newItem.Name = txtName.Text;
            newItem.ClearLocation();
            newItem.Type = FSProTable.TableType.UserDefined;
            DataModel.Items.Add(newItem);
            DataModel.SelectedTableItem = newItem;
            return true;
        }



    }
}
