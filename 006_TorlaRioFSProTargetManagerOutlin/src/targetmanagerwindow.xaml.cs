/*
 * Code-behind for a dialog that edits the target list of an ITargetManager through an
 * EditableCollection. On load it wraps the manager's Targets, using a delegate that builds a new
 * Target for each one, and binds the grid to the collection's Copy. Add, edit and delete act on
 * that Copy through EditTargetWindow dialogs, which are also handed the whole collection. Changes
 * reach the manager through Commit, which runs from Save or when the user confirms at closing.
 * TargetManager must be set before the window loads, because Window_Loaded reads its Targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    public partial class TargetManagerWindow : Window
    {        
        /// <summary>
        /// Created in Window_Loaded; every handler, including Window_Closing, assumes it has been
        /// set.
        /// </summary>
        private EditableCollection<Target,EditableTarget> _editableCollection;     
        public static readonly DependencyProperty EditLocalizedProperty = DependencyProperty.Register("EditLocalized", typeof(string), typeof(TargetManagerWindow), new PropertyMetadata(null));

        /// <summary>
        /// Cleared by Save so that Window_Closing does not prompt about changes that were just
        /// committed.
        /// </summary>
        private bool _askAboutChanges = true;

        #region Constructor
        public TargetManagerWindow()
        {
            InitializeComponent();
            WindowsHelper.SetWordOwner(this);

        }
        #endregion

        #region Properties

        /// <summary>
        /// EditLocalized
        /// </summary>
        public string EditLocalized
        {
            get { return (string)GetValue(EditLocalizedProperty); }
            set { SetValue(EditLocalizedProperty, value); }
        }

        public ITargetManager TargetManager
        { get; set; }

        #endregion

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.lblTargets.Text = TranslationHelper.GetTranslation("TargetManagerWindow.lblTargets", this.lblTargets.Text.ToString());

            // The delegate copies only Id, Name and Color into a new Target, so no other Target
            // state is carried across.
            _editableCollection = new EditableCollection<Target, EditableTarget>(this.TargetManager.Targets, delegate (Target t)
            {
                return new Target()
                {
                    Id = t.Id,
                    Name = t.Name,
                    Color = t.Color
                };
            });            
         
            // The grid binds to Copy, so row additions and removals stay apart from Original until
            // Commit.
            tmGrid.ItemsSource = _editableCollection.Copy;
            SetTranslation();
        }

        private void SetTranslation()
        {
            EditLocalized = TranslationHelper.GetTranslation("Controls.TargetManager.btnEdit", "Edit");
            btnApply.Content = TranslationHelper.GetTranslation("Common.Controls.btnSave", "Save");
            btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", "Cancel");
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AddTarget_Click(object sender, RoutedEventArgs e)
        {
            EditableTarget et = new EditableTarget();
            et.Current = new Target();
            // The new target gets its Guid before the dialog opens, so the dialog works with a
            // target that already has an identity.
            et.Current.Id = Guid.NewGuid();
            EditTargetWindow etw = new EditTargetWindow(EditTargetWindow.ActionType.Create);
            etw.TargetsCollection = _editableCollection;
            etw.Owner = this;
            etw.Target = et;
            etw.ShowDialog();

            // The target is added only when the dialog is confirmed; on cancel the new
            // EditableTarget is simply dropped.
            if (etw.DialogResult == true)
            {
                _editableCollection.Copy.Add(et);
                this.tmGrid.ScrollIntoView(et);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // This flag is cleared before the Close below, so Window_Closing skips its
            // unsaved-changes prompt.
            _askAboutChanges = false;
            Commit();
            this.Close();
        }

        /// <summary>
        /// The order matters: the collection's changes are applied first, then TargetManager.Save
        /// persists them.
        /// </summary>
        private void Commit()
        {
            _editableCollection.Commit();
            this.TargetManager.Save();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // Each Edit button's Tag carries its row's EditableTarget; a Tag of any other type
            // throws at this cast.
            EditableTarget modifiedTarget = (EditableTarget)btn.Tag;

            EditTargetWindow etw = new EditTargetWindow(EditTargetWindow.ActionType.Edit);
            etw.TargetsCollection = _editableCollection;
            etw.Owner = this;
            etw.Target = modifiedTarget;
            etw.ShowDialog();
            // Target raises no change events, so the row shows the edited name and colour only
            // once the grid reads it again.
            this.tmGrid.Items.Refresh();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
          
            // When both lists are empty there is nothing to lose, so the window closes without a
            // prompt.
            if (_editableCollection.Original.Count == 0 && _editableCollection.Copy.Count == 0)  //sometimes problems with restore in case of unavaible Document.xaml and empty collection
                return;

            else if ((_editableCollection.Dirty || _editableCollection.Copy.Where(et => et.Dirty).Any()) && _askAboutChanges)
            {
                // The prompt appears only when the collection or any row is dirty and Save has not
                // just committed.
                var saveChangesWindow = new TargetManagerSaveChangesWindow() { Owner = this };
                bool? result = saveChangesWindow.ShowDialog();

                // A null Result cancels the close, OK commits and then closes, and any other
                // result closes without committing.
                if (saveChangesWindow.Result == null)
                {
                    e.Cancel = true;
                }
                else if (saveChangesWindow.Result == MessageBoxResult.OK)
                {
                    Commit();
                }
            }           
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if(this.tmGrid.SelectedItem != null)
            {
                EditableTarget selectedTarget = (EditableTarget)this.tmGrid.SelectedItem;
                bool deleteIt = true;
                // Matching by Id finds the row's target among the manager's used targets,
                // whichever Target instance each side holds.
                if(TargetManager.GetUsedTargets().Where(t => t.Id == selectedTarget.Current.Id).Any())
                {
                    MessageBoxResult result = MessageBox.Show(this, "This target is assigned to document's elements. Do you really want to delete it ?", "Target is being used", MessageBoxButton.YesNo);   
                    if(result == MessageBoxResult.No)
                    {
                        deleteIt = false;
                    }                    
                }

                if(deleteIt)
                {
                    // Removal touches only Copy; the deletion reaches the manager at Commit.
                    _editableCollection.Copy.Remove(selectedTarget);
                }
            }
        }

        private void tmGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        #endregion
            
    }
    
}
