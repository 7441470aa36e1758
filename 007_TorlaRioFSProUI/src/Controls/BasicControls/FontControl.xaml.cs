/*
 * A user control that fills its font-name and font-size combo boxes from FontSetManager and
 * StyleDetailHelper, and holds the edited style in a SelectedStyle dependency property. It closes
 * the color popup as soon as a color is picked.
 */
using System.Windows.Controls.Primitives;
using TorlaRio.Core.UI;
using System.Windows;
using System.Windows.Controls;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.UI.Admin;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for FontControl.xaml
    /// </summary>
    public partial class FontControl : UserControl
    {
        public static readonly DependencyProperty SelectedStyleProperty =
            DependencyProperty.Register("SelectedStyle", typeof(StyleBase), typeof(FontControl), new PropertyMetadata(null));

        public FontControl()
        {
            InitializeComponent();
            // In the designer, both combo boxes are left without items, so FontSetManager and
            // StyleDetailHelper are not called.
            if (DesignerHepler.IsInDesignMode)
            {
                return;
            }
            cboFontName.ItemsSource = FontSetManager.GetFontNames();
            cboFontSize.ItemsSource = StyleDetailHelper.Sizes;

        }


        public StyleBase SelectedStyle
        {
            get => (StyleBase)GetValue(SelectedStyleProperty);
            set => SetValue(SelectedStyleProperty, value);
        }

        /// <summary>
        /// Closing the popup here means a single color pick also dismisses the picker.
        /// </summary>
        private void ColorPicker_OnSelectedColorChanged(object sender, RoutedEventArgs e)
        {
            PopupColor.IsOpen = false;
        }
    }
}
