/*
 * Shows a live preview of the table layout being edited through a shared TblManagerViewModel. Cell
 * edits, bound-field updates and the model's Callback event all rebuild the preview grid from
 * EditableItem's columns, widths and row count. DataModel must be set before the window loads,
 * because the preview reads it on every rebuild.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for CreateNewTablePropertiesWindow.xaml
    /// </summary>
    public partial class CreateNewTablePropertiesWindow : Window
    {
        public CreateNewTablePropertiesWindow()
        {
            InitializeComponent();
            DataContext = this;
            lblTitle.Text = TranslationHelper.GetTranslation("CreateNewTablePropertiesWindow.lblTitle", lblTitle.Text);
            WindowsHelper.SetWordOwner(this);
        }
        TblManagerViewModel _model;
        public TblManagerViewModel DataModel
        { 
            get {return _model;}
            set 
            {
                // Subscribing to Callback means changes made through the model also redraw the
                // preview.
                _model = value; 
                colAlign.ItemsSource = _model.AlignmentSource;
                _model.Callback += _model_Callback;
            }
        }

        private void _model_Callback()
        {
            UpdatePreview();
        }

        private void UpdateEdited(object sender, DataGridCellEditEndingEventArgs e)
        {
            field_Dirtied(null, null);
        }

        private void field_Dirtied(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            DataModel.IsDirty = true;
            // Saving is enabled only for items the model reports as deletable; other items are
            // just marked dirty.
            if (DataModel.IsDeletable)
                DataModel.IsSaveable = true;
            UpdatePreview();
        }

        void UpdatePreview()
        {
            dgPreview.Columns.Clear();
            dgPreview.Items.Clear();
            if (DataModel.EditableItem == null)
                return;
                
            int count = 1;
            // Every column marked IsStretch gets this shared percentage instead of its own Width.
            decimal stretch = DataModel.EditableItem.StretchPercent();
            foreach (var c in DataModel.EditableItem.Columns)
            {
                Style style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, WpfUnitConverters.HAlign(c.Alignment)));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(1, 0, 1, 0)));
                // Each column binds to the name Item gives for its 1-based position.
                var x = new DataGridTextColumn { Binding = new Binding(Item.ColumnName(count)), ElementStyle = style };
                var width = Convert.ToDouble(c.IsStretch ? stretch : c.Width);
                // Width is a percentage of the grid's inner width, which is two pixels less than
                // ActualWidth. For example, a grid 402 wide and a width of 25 give (400 * 25 /
                // 100) = 100.
                x.Width = new DataGridLength((dgPreview.ActualWidth - 2) * width/100);             
                dgPreview.Columns.Add(x);
                count++;
            }
            // The last column is star-sized, so it fills whatever width the fixed columns leave.
            dgPreview.Columns.Last().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            // This first row is built from the column definitions and serves as the header row. It
            // is removed again below when NoHeaderRow is set.
            dgPreview.Items.Add(new Item(DataModel.EditableItem.Columns));
            int iterations = DataModel.EditableItem.NumberOfRows;
            bool addExtra = iterations < DataModel.EditableItem.NumberOfRows;

            for (int rowAdd = 0; rowAdd < iterations; rowAdd++)
            {
                dgPreview.Items.Add(new Item(addExtra && rowAdd == (iterations -1)));
            }
            if (DataModel.EditableItem.NoHeaderRow)
            {
                dgPreview.Items.RemoveAt(0);
            }
            dgPreview.GridLinesVisibility = DataModel.EditableItem.ShowBorders ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.None;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
