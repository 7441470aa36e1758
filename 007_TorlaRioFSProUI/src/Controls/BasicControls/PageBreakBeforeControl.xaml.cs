/*
 * Code-behind for a page-break-before option. It registers SelectedStyle, IsFixedWidth and
 * SecondColumnWidth as dependency properties. On load it derives IsFixedWidth from the width and
 * sets the check box label from a translation. The static constructor runs before the first
 * instance is created, so the property fields are ready when XAML bindings attach.
 */
using System.Windows;
using TorlaRio.Core.I18n;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for PageBreakBeforeControl.xaml
    /// </summary>
    public partial class PageBreakBeforeControl
    {
        public static readonly DependencyProperty SecondColumnWidthProperty;
        public static readonly DependencyProperty SelectedStyleProperty;
        public static readonly DependencyProperty IsFixedWidthProperty;

        public PageBreakBeforeControl()
        {
            InitializeComponent();
        }

        static PageBreakBeforeControl()
        {
            // SelectedStyle and SecondColumnWidth get no metadata, so they default to null and
            // 0.0; IsFixedWidth is given an explicit default of false.
            SelectedStyleProperty = DependencyProperty.Register("SelectedStyle", typeof (StyleBase),
                typeof (PageBreakBeforeControl));
            IsFixedWidthProperty = DependencyProperty.Register("IsFixedWidth", typeof (bool),
                typeof (PageBreakBeforeControl), new PropertyMetadata(false));
            SecondColumnWidthProperty = DependencyProperty.Register("SecondColumnWidth", typeof (double),
                typeof (PageBreakBeforeControl));
        }

        /// <summary>
        ///     Gets or sets real width of the second column
        /// </summary>
        public double SecondColumnWidth
        {
            get { return (double) GetValue(SecondColumnWidthProperty); }
            set { SetValue(SecondColumnWidthProperty, value); }
        }

        /// <summary>
        ///     Style operation object.
        /// </summary>
        public StyleBase SelectedStyle
        {
            get { return (StyleBase) GetValue(SelectedStyleProperty); }
            set { SetValue(SelectedStyleProperty, value); }
        }

        /// <summary>
        ///     Gets or sets if the width of this control is fixed or not.
        /// </summary>
        public bool IsFixedWidth
        {
            get { return (bool) GetValue(IsFixedWidthProperty); }
            set { SetValue(IsFixedWidthProperty, value); }
        }

        private void PageBreakBeforeControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A width of 0, the default, means not fixed, while any other value, such as 150, sets
            // IsFixedWidth to true. The width is read only once, at load.
            IsFixedWidth = (SecondColumnWidth != 0);
            // The label is filled in code from TranslationHelper, using its resource key and
            // passing the English wording as the second argument.
            chkPageBreakBefore.Content = TranslationHelper.GetTranslation(
                "Controls.PageBreakBeforeControl.lblPageBreakBefore",
                "Page Break Before");
        }
    }
}
