/*
 * Provides a color palette control. Three color arrays, filled in the constructor, supply the
 * swatches. Clicking a swatch, the automatic button or the more-colors button writes the choice
 * into the SelectedColor dependency property. Swatch and automatic clicks then raise the bubbling
 * SelectedColorChanged routed event so ancestor elements can react. SelectedColor binds two-way by
 * default, so a plain binding on it carries picks back to its source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.UI.Dialogs;

namespace TorlaRio.FSPro.UI.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker
    {
        /// <summary>
        /// Assigned in the static constructor rather than inline, with black as its default and
        /// two-way binding as its default mode.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty;

        /// <summary>
        /// The swatch arrays default to null until the constructor assigns them, and replacing one
        /// replaces the whole palette row set.
        /// </summary>
        public static readonly DependencyProperty TopColorsProperty = DependencyProperty.Register(
            "TopColors", typeof(Color[]), typeof(ColorPicker), new PropertyMetadata(default(Color[])));

        public static readonly DependencyProperty BottomColorsProperty = DependencyProperty.Register(
            "BottomColors", typeof(Color[]), typeof(ColorPicker), new PropertyMetadata(default(Color[])));

        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(
            "StandardColors", typeof(Color[]), typeof(ColorPicker), new PropertyMetadata(default(Color[])));

        /// <summary>
        /// Bubble routing means handlers on ancestor elements also receive this event after a
        /// swatch or automatic click.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = 
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public Color[] TopColors
        {
            get { return (Color[])GetValue(TopColorsProperty); }
            set { SetValue(TopColorsProperty, value); }
        }

        public Color[] BottomColors
        {
            get { return (Color[])GetValue(BottomColorsProperty); }
            set { SetValue(BottomColorsProperty, value); }
        }

        public Color[] StandardColors
        {
            get { return (Color[])GetValue(StandardColorsProperty); }
            set { SetValue(StandardColorsProperty, value); }
        }
        public ColorPicker()
        {
            InitializeComponent();
            // Sets a local value over the registered default, which is also black. The palettes
            // are assigned after InitializeComponent, and callers that set these properties after
            // construction replace them.
            SelectedColor = Colors.Black;

            #region Default Office 2016 Color Table

            //Based on: https://html-color-codes.info/Tables-of-Colors/Office-2016-Color-Table/

            TopColors = new Color[]
            {
                CreateColor("#FFFFFF"), CreateColor("#000000"), CreateColor("#E7E6E6"), CreateColor("#44546A"),
                CreateColor("#4472C4"), CreateColor("#ED7D31"), CreateColor("#A5A5A5"), CreateColor("#FFC000"),
                CreateColor("#5B9BD5"), CreateColor("#70AD47")
            };

            // Holds fifty entries, against ten each in the top and standard arrays.
            BottomColors = new Color[]
            {
                CreateColor("#F2F2F2"), CreateColor("#7F7F7F"), CreateColor("#D0CECE"), CreateColor("#D6DCE4"),
                CreateColor("#D9E2F3"), CreateColor("#FBE5D5"), CreateColor("#EDEDED"), CreateColor("#FFF2CC"),
                CreateColor("#DEEBF6"), CreateColor("#E2EFD9"), CreateColor("#D8D8D8"), CreateColor("#595959"),
                CreateColor("#AEABAB"), CreateColor("#ADB9CA"), CreateColor("#B4C6E7"), CreateColor("#F7CBAC"),
                CreateColor("#DBDBDB"), CreateColor("#FEE599"), CreateColor("#BDD7EE"), CreateColor("#C5E0B3"),
                CreateColor("#BFBFBF"), CreateColor("#3F3F3F"), CreateColor("#757070"), CreateColor("#8496B0"),
                CreateColor("#8EAADB"), CreateColor("#F4B183"), CreateColor("#C9C9C9"), CreateColor("#FFD965"),
                CreateColor("#9CC3E5"), CreateColor("#A8D08D"), CreateColor("#A5A5A5"), CreateColor("#262626"),
                CreateColor("#3A3838"), CreateColor("#323F4F"), CreateColor("#2F5496"), CreateColor("#C55A11"),
                CreateColor("#7B7B7B"), CreateColor("#BF9000"), CreateColor("#2E75B5"), CreateColor("#538135"),
                CreateColor("#7F7F7F"), CreateColor("#0C0C0C"), CreateColor("#171616"), CreateColor("#222A35"),
                CreateColor("#1F3864"), CreateColor("#833C0B"), CreateColor("#525252"), CreateColor("#7F6000"),
                CreateColor("#1E4E79"), CreateColor("#375623")
            };

            StandardColors = new Color[]
            {
                CreateColor("#C00000"), CreateColor("#FF0000"), CreateColor("#FFC000"), CreateColor("#FFFF00"),
                CreateColor("#92D050"), CreateColor("#00B050"), CreateColor("#00B0F0"), CreateColor("#0070C0"),
                CreateColor("#002060"), CreateColor("#7030A0")
            };
            #endregion
        }

        /// <summary>
        /// Static field initializers run before this body, so all four registrations finish before
        /// any instance is created.
        /// </summary>
        static ColorPicker()
        {
            SelectedColorProperty = DependencyProperty.Register(
                "SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }
        public Color SelectedColor
        {
            get { return (Color) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private void ButtonColor_OnClick(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button, since the cast throws otherwise.
            var button = (Button)sender;
            // The button's DataContext must be a Color, because any other value fails the unboxing
            // cast and throws.
            SelectedColor = (Color) button.DataContext;
            // Raised after the property is set, so handlers read the new SelectedColor.
            RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent));
        }

        private void ButtonAutomaticColor_OnClick(object sender, RoutedEventArgs e)
        {
            // Here "automatic" means black, the same value as the registered default.
            SelectedColor = Colors.Black;
            RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent));
        }
        private Color CreateColor(string hex)
        {
            // Parses strings such as "#RRGGBB" into an opaque Color with alpha 255. A malformed
            // string throws, and because the constructor calls this, a bad table entry would abort
            // construction.
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        /// <summary>
        /// Wraps the routed event in a CLR event so callers can attach handlers with += and -=.
        /// </summary>
        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private void ButtonMoreColors_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new AdvancedColorPickerWindow();
            // Seeds the dialog with the current color so it opens on the present choice.
            window.SelectedColor = SelectedColor;
            // Only a true result from the dialog copies the color back. Cancelling leaves
            // SelectedColor as it was.
            if (UIMgr.Inst.ShowDialog(window))
            {
                SelectedColor = window.SelectedColor;
            }
        }
    }
}
