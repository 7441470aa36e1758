/*
 * Code-behind for a border line editor bound to a Style. It offers every BorderStyle and PointType
 * value as combo box items. When a width is picked for a style in the TOC group, it converts the
 * point size to pixels, writes it to the top border and, for style names containing "TOC", copies
 * that border to the other three sides. On load it records the colour picker's rendered width as
 * SecondColumnWidth.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.UI;
using static TorlaRio.FSPro.Store.FontSet;
using Style = TorlaRio.FSPro.Store.FontSet.Style;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for LineControl.xaml
    /// </summary>
    public partial class LineControl
    {
        public LineControl()
        {
            InitializeComponent();
            // The item arrays are built from the enum values in the order Enum.GetValues returns
            // them. This runs after InitializeComponent, so the XAML is already loaded.
            StyleItems = Enum.GetValues(typeof(BorderStyle)).Cast<BorderStyle>().ToArray();
            WidthItems = Enum.GetValues(typeof(PointType)).Cast<PointType>().ToArray();
        }

        public static readonly DependencyProperty SelectedStyleProperty = DependencyProperty.Register("SelectedStyle", typeof(Style), typeof(LineControl), new PropertyMetadata(null));

        /// <summary>
        /// Property for the target style.
        /// </summary>
        public Style SelectedStyle
        {
            get { return (Style)GetValue(SelectedStyleProperty); }
            set { SetValue(SelectedStyleProperty, value); }
        }

        public static readonly DependencyProperty StyleItemsProperty = DependencyProperty.Register("StyleItems", typeof(BorderStyle[]), typeof(LineControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SecondColumnWidthProperty = DependencyProperty.Register("SecondColumnWidth", typeof(double), typeof(LineControl), new PropertyMetadata(0d));
        public BorderStyle[] StyleItems { get { return (BorderStyle[])GetValue(StyleItemsProperty); } set { SetValue(StyleItemsProperty, value); } }
        /// <summary>
        /// Gets or sets real width of the second column (width of ColorPickerExtendedControl)
        /// </summary>
        public double SecondColumnWidth { get { return (double)GetValue(SecondColumnWidthProperty); } set { SetValue(SecondColumnWidthProperty, value); } }

        public static readonly DependencyProperty WidthItemsProperty = DependencyProperty.Register("WidthItems", typeof(PointType[]), typeof(LineControl), new PropertyMetadata(null));
        public PointType[] WidthItems { get { return (PointType[])GetValue(WidthItemsProperty); } set { SetValue(WidthItemsProperty, value); } }

        /// <summary>
        /// Event for selecting the width
        /// </summary>
        private void Width_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only TOC-group styles are changed here; other groups return before any border is
            // touched. SelectedStyle must be non-null when this handler runs.
            if (SelectedStyle.Group != TypeGroup.TOC) return;

            var cmb = (ComboBox)sender;
            var point = (PointType)cmb.SelectedItem;
            var converter = new PointToPixelConverter();
            // The converter's boxed result is unboxed as an int and then stored as the float width
            // of the top border.
            var value = (int)converter.Convert(point, null, null, null);
            SelectedStyle.TopBorder.Width = (float)value;
            // The top border is written and flagged as set, then copied to the other borders.
            SelectedStyle.TopBorder.IsSet = true;
            CopyToAllBordersForTocLine(SelectedStyle.TopBorder);
        }

        private void CopyToAllBordersForTocLine(BorderInfo topBorder)
        {
            // The copy happens only when the name contains "TOC", which is an ordinal,
            // case-sensitive match. Each side gets its own Clone() result rather than the top
            // border instance itself.
            if (!SelectedStyle.Name.Contains("TOC")) return;
            SelectedStyle.RightBorder = topBorder.Clone();
            SelectedStyle.BottomBorder = topBorder.Clone();
            SelectedStyle.LeftBorder = topBorder.Clone();
        }

        private void Style_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ColorPickerExtendedControl_OnSelectedColorChanged(object sender, RoutedEventArgs e)
        {
        }

        private void LineControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is read once at load, after layout has measured the picker, so this
            // value does not follow later resizes of the picker.
            SecondColumnWidth = ColorPickerExtendedControl.ActualWidth;
        }

    }
}
