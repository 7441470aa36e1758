/*
 * A WPF dialog for choosing reusable units: it shows the caller's items alphabetically, lets the
 * user build an ordered list of units to insert, reorder or remove them, and delete units through
 * a caller-supplied callback. The constructor wraps each ReusableItem in a ReusableUnitView, hands
 * the list and a confirmation prompt to a RibbonReusableUnitsModel, and binds that model as
 * DataContext. The button handlers edit the model's SelectedUnits collection. OK stamps each
 * entry's UserOrder with its position, so SelectedUnitsToInsert returns items in the order shown
 * once the dialog has returned true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System.Linq;
using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro.UI.Dialogs
{
  /// <summary>
  /// Dialog box for displaying reusable units
  /// </summary>
  public partial class RibbonReusableUnitsWindow : Window
  {
    #region Fields

    private RibbonReusableUnitsModel _model;

    /// <summary>
    /// Called once per checked unit on Delete. Only when it returns true is the unit taken out of
    /// both lists, and when it is null the Delete button does nothing.
    /// </summary>
    private readonly Func<ReusableItem, bool> _deleteReusableUnit;

    #endregion

    #region Constructio

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonReusableUnitsWindow"/> class.
    /// </summary>
    public RibbonReusableUnitsWindow(List<ReusableItem> reusableItems, Func<ReusableItem, bool> deleteReusableUnit)
    {
      InitializeComponent();

      _deleteReusableUnit = deleteReusableUnit;

      // Sorting by Name makes the available list alphabetical whatever order the caller passed the
      // items in.
      var reusableUnits = reusableItems.OrderBy(ri => ri.Name).Select(ri => new ReusableUnitView
      {
        Name = ri.Name,
        ReusableItem = ri,
        Type = ri.Type
      }).ToList();

      // The model receives this delegate, which returns true only when the user answers Yes to a
      // warning that changing the unit type clears the selected units.
      _model = new RibbonReusableUnitsModel(reusableUnits, () => {
          var message = TranslationHelper.GetTranslation("DialogMessages.RibbonReusableUnitsWindow.ResetList", "Do you want to change the unit type ? This action will clear your list of selected units");
          return MessageBox.Show(message, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        });

      // The cast to int? makes Max return null for an empty list instead of throwing, so no type
      // is preselected then. Otherwise the type with the largest enum value wins: items of types
      // valued 1 and 3 preselect type 3.
      var maxValue = reusableItems.Select(ri => (int?)ri.Type).Max();
      if (maxValue != null)
        _model.SelectedReusableItemType = (ReusableItemType?)maxValue;

      DataContext = _model;

      Title = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.Title", "Reusable Units");
      lblReusableUnits.Text = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.lblReusableUnits", "Reusable Units");
      lblAvailable.Text = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.lblAvailable", "Available");
      lblAdded.Text = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.lblAdded", "Added");
      btnOk.Content = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.btnOK", "Insert");
      btnCancel.Content = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.btnCancel", "Cancel");
      btnDeleteSelection.Content = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.btnDeleteSelection", "Delete");
      radBlocks.Header = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.radBlocks", "Blocks");
      radChapters.Header = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.radChapters", "Chapters");
      radMaps.Header = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.radMaps", "Maps");
      radParts.Header = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.radParts", "Parts");
      radSections.Header = TranslationHelper.GetTranslation("RibbonReusableUnitsWindow.radSections", "Sections");

      WindowsHelper.SetWordOwner(this);
    }

    #endregion

    public List<ReusableItem> SelectedUnitsToInsert
    {
      // The sort relies on UserOrder values that btnOk_Click assigns, so the order is only
      // meaningful after OK has been pressed.
      get { return _model.SelectedUnits.OrderBy(u => u.UserOrder).Select(u => u.ReusableItem).ToList(); }
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      // Each checked row gets a new view object, so the same item can be added more than once. The
      // available rows stay checked after adding.
      var chekedUnits = _model.ReusableUnitsList.Where(u => u.Checked).ToList();
      foreach (var unit in chekedUnits)
      {
        var newUnit = new ReusableUnitView
        {
          Name = unit.Name,
          ReusableItem = unit.ReusableItem,
          Type = unit.Type
        };
        _model.SelectedUnits.Add(newUnit);
      }
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
      if (_model.SelectedUnit != null)
      {
        // Only the single current entry is removed, not every checked one.
        _model.SelectedUnits.Remove(_model.SelectedUnit);
      }
    }

    private void btnUp_Click(object sender, RoutedEventArgs e)
    {
      if (_model.SelectedUnit != null)
      {
        // An entry at index 2 moves to index 1 and swaps with its neighbour. At index 0 nothing
        // moves and Update is not called.
        var currentIndex = _model.SelectedUnits.IndexOf(_model.SelectedUnit);
        if (currentIndex > 0)
        {
          _model.SelectedUnits.Move(currentIndex, currentIndex - 1);
          _model.Update();
        }
      }
    }

    private void btnDown_Click(object sender, RoutedEventArgs e)
    {
      if (_model.SelectedUnit != null)
      {
        var currentIndex = _model.SelectedUnits.IndexOf(_model.SelectedUnit);
        // With three entries, the one at index 2 stays put, because the last entry cannot move
        // down.
        if (currentIndex < _model.SelectedUnits.Count - 1)
        {
          _model.SelectedUnits.Move(currentIndex, currentIndex + 1);
          _model.Update();
        }
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // Numbers the entries 0 to n-1 in their displayed order, which is the order
      // SelectedUnitsToInsert later sorts by.
      for (var i = 0; i < _model.SelectedUnits.Count; i++)
      {
        _model.SelectedUnits[i].UserOrder = i;
      }

      DialogResult = true;
      Close();
    }

    private void btnDeleteSelection_Click(object sender, RoutedEventArgs e)
    {
      if (_deleteReusableUnit != null)
      {
        var message = TranslationHelper.GetTranslation("DialogMessages.RibbonReusableUnitsWindow.ConfirmDelete", "Are you sure you want to delete these units ?");
        var choice = MessageBox.Show(this, message, "FS Pro", 
          MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        if (choice == MessageBoxResult.Yes)
        {
          // The ToList snapshot keeps removals inside the loop from changing the sequence being
          // enumerated.
          var checkedItems = _model.ReusableUnitsList.Where(u => u.Checked).ToList();
          foreach (var reusableUnit in checkedItems)
          {
            try
            {
              // A false result leaves the unit in place without a message. On success, every added
              // copy whose ReusableItem is the same reference is removed too.
              if (_deleteReusableUnit(reusableUnit.ReusableItem))
              {
                _model.ReusableUnitsList.Remove(reusableUnit);
                foreach (var selectedUnit in _model.SelectedUnits.Where(u => u.ReusableItem == reusableUnit.ReusableItem).ToList())
                  _model.SelectedUnits.Remove(selectedUnit);
              }
            }
            catch (Exception ex)
            {
              // A failure is logged and shown for this unit only, and the loop carries on with the
              // remaining checked units.
              var log = string.Format("Failed to delete reusable unit: {0} ({1})", reusableUnit.Name, reusableUnit.ReusableItem.Type);
              LogHelper.Error(log, ex, true);
              message = TranslationHelper.GetTranslation("DialogMessages.RibbonReusableUnitsWindow.DeleteFailed", "Failed to delete reusable unit from Ribbon: " + reusableUnit.Name);
              MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
          }
        }
      }
    }

    private void chkAdded_Checked(object sender, RoutedEventArgs e)
    {
      var checkbox = (CheckBox)sender;
      // The check box's DataContext is the row's item, so checking a row makes it the list's
      // selected item.
      lstAdded.SelectedItem = checkbox.DataContext;
    }

    private void chkAdded_Unchecked(object sender, RoutedEventArgs e)
    {
      // Unchecking any row clears the selection, even if another row is still checked.
      lstAdded.SelectedItem = null;
    }

    private void chkAvailable_Checked(object sender, RoutedEventArgs e)
    {
      var checkbox = (CheckBox)sender;
      lstAvailable.SelectedItem = checkbox.DataContext;
    }

    private void chkAvailable_Unchecked(object sender, RoutedEventArgs e)
    {
      lstAvailable.SelectedItem = null;
    }

  }
}
