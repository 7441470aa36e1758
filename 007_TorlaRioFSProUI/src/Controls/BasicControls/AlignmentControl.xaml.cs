/*
 * A WPF user control that holds horizontal alignment and button-sizing settings as dependency
 * properties, so a host can bind to them. The three checked handlers write Left, Center or Right
 * into HAlignment. On load it compares the selected style's name with five title style names. For
 * those styles it reports a button width of zero. For any other style, including a null one, it
 * copies the rendered width of the AlignmentButtons element into AlignmentButtonsWidth.
 */
using System.Windows;
using System.Windows.Controls;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for AlignmentControl.xaml
    /// </summary>
    public partial class AlignmentControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is the double default of 0.0 until the Loaded
        /// handler assigns it.
        /// </summary>
        public static readonly DependencyProperty AlignmentButtonsWidthProperty =
            DependencyProperty.Register("AlignmentButtonsWidth", typeof(double), typeof(AlignmentControl));

        public double AlignmentButtonsWidth
        {
            get { return (double)GetValue(AlignmentButtonsWidthProperty); }
            set { SetValue(AlignmentButtonsWidthProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and every change is passed to PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty SelectedStyleProperty =
            DependencyProperty.Register("SelectedStyle", typeof(StyleBase), typeof(AlignmentControl), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Reads Left until a checked handler or a binding sets another value.
        /// </summary>
        public static readonly DependencyProperty HAlignmentProperty =
            DependencyProperty.Register("HAlignment", typeof(HAlignment), typeof(AlignmentControl), new PropertyMetadata(HAlignment.Left));

        public static readonly DependencyProperty HideLableProperty =
            DependencyProperty.Register("HideLable", typeof(bool), typeof(AlignmentControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ButtonHeightProperty =
            DependencyProperty.Register("ButtonHeight", typeof(double), typeof(AlignmentControl), new PropertyMetadata(0.0));

        /// <summary>
        /// ButtonHeight and ButtonWidth default to 0.0, and UseCustomButtonSize defaults to false.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(double), typeof(AlignmentControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty UseCustomButtonSizeProperty =
            DependencyProperty.Register("UseCustomButtonSize", typeof(bool), typeof(AlignmentControl), new PropertyMetadata(false));

        public AlignmentControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The null-conditional operator makes every comparison false when SelectedStyle is null,
        /// so a control with no style falls through to measuring the buttons.
        /// </summary>
        private void AlignmentControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // title styles don't have alignment buttons
            if (SelectedStyle?.Name == StyleNames.PublicationTitle ||
                SelectedStyle?.Name == StyleNames.PartTitle.AliasName ||
                SelectedStyle?.Name == StyleNames.ChapterTitle.AliasName ||
                SelectedStyle?.Name == StyleNames.SectionTitle.AliasName ||
                SelectedStyle?.Name == StyleNames.MapTitle.AliasName)
            {
                // Returning here skips both the measurement and SetTranslation for title styles.
                AlignmentButtonsWidth = 0d;
                return;
            }
            // ActualWidth holds a measured value only after layout, and Loaded is raised after the
            // element has been laid out.
            AlignmentButtonsWidth = AlignmentButtons.ActualWidth;
            SetTranslation();
        }
        private void SetTranslation()
        {
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public StyleBase SelectedStyle
        {
            get => (StyleBase)GetValue(SelectedStyleProperty);
            set => SetValue(SelectedStyleProperty, value);
        }

        public HAlignment HAlignment
        {
            get { return (HAlignment)GetValue(HAlignmentProperty); }
            set { SetValue(HAlignmentProperty, value); }
        }

        public bool HideLable
        {
            get { return (bool)GetValue(HideLableProperty); }
            set { SetValue(HideLableProperty, value); }
        }

        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }

        public double ButtonWidth
        {
            get { return (double)GetValue(ButtonWidthProperty); }
            set { SetValue(ButtonWidthProperty, value); }
        }

        public bool UseCustomButtonSize
        {
            get { return (bool)GetValue(UseCustomButtonSizeProperty); }
            set { SetValue(UseCustomButtonSizeProperty, value); }
        }

        /// <summary>
        /// Each handler writes through SetValue, so anything bound to HAlignmentProperty sees the
        /// new alignment.
        /// </summary>
        private void ToggleButton_OnCheckedLeft(object sender, RoutedEventArgs e)
        {
            HAlignment = HAlignment.Left;
        }

        private void ToggleButton_OnCheckedCenter(object sender, RoutedEventArgs e)
        {
            HAlignment = HAlignment.Center;
        }

        private void ToggleButton_OnCheckedRight(object sender, RoutedEventArgs e)
        {
            HAlignment = HAlignment.Right;
        }
    }
}
