/*
 * Code-behind for a list numbering editor. It offers five NumberType choices, exposes the edited
 * Style and a second-column width as dependency properties, and refreshes a number format text box
 * when the numbering style changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static TorlaRio.FSPro.Store.FontSet;
using Style = TorlaRio.FSPro.Store.FontSet.Style;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for ListControl.xaml
    /// </summary>
    public partial class ListControl
    {
        public ListControl()
        {
            InitializeComponent();
            // This is a fixed list of five numbering kinds in this order. It is assigned after
            // InitializeComponent and replaces the registered default of null.
            StyleItems = new List<NumberType>() { NumberType.Number, NumberType.Letter, NumberType.LetterLowercase, NumberType.Roman, NumberType.RomanLowercase };
        }

        public static readonly DependencyProperty StyleItemsProperty = DependencyProperty.Register("StyleItems", typeof(List<NumberType>), typeof(ListControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SecondColumnWidthProperty = DependencyProperty.Register("SecondColumnWidth", typeof(double), typeof(ListControl), new PropertyMetadata(0d));
        public static readonly DependencyProperty SelectedStyleProperty = DependencyProperty.Register("SelectedStyle", typeof(Style), typeof(ListControl), new PropertyMetadata(null));

        public List<NumberType> StyleItems { get { return (List<NumberType>)GetValue(StyleItemsProperty); } set { SetValue(StyleItemsProperty, value); } }
        /// <summary>
        /// Gets or sets real width of the second column
        /// </summary>
        public double SecondColumnWidth { get { return (double)GetValue(SecondColumnWidthProperty); } set { SetValue(SecondColumnWidthProperty, value); } }
        public Style SelectedStyle { get { return (Style)GetValue(SelectedStyleProperty); } set { SetValue(SelectedStyleProperty, value); } }

        //Method for refreshing preview
        private void Style_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UpdateTarget re-reads the bound source value into txtBoxNumberFormat so the preview
            // shows the newly chosen numbering style. It relies on the text box's Text property
            // having a binding.
            txtBoxNumberFormat.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

    }
}
