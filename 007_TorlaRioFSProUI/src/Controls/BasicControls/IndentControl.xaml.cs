/*
 * Dependency properties for an indent editor: the edited style (SelectedStyle), a StyleProxy, a
 * second-column width, a show-first-line flag and IsFixedWidth. All five are registered once in
 * the static constructor and read through plain CLR wrappers, so XAML bindings and code share one
 * value store. When the control loads, IsFixedWidth is derived from SecondColumnWidth.
 */
using System.Windows;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.UI.Admin;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for IndentControl.xaml
    /// </summary>
    public partial class IndentControl
    {

        /// <summary>
        /// This stays at its default of 0 unless it is set or bound, and the load handler treats
        /// any nonzero value as a fixed width.
        /// </summary>
        public static readonly DependencyProperty SecondColumnWidthProperty;

        public static readonly DependencyProperty ShowFirstLineProperty;

        public static readonly DependencyProperty SelectedStyleProperty;

        public static readonly DependencyProperty StyleProxyProperty;

        public static readonly DependencyProperty IsFixedWidthProperty;

        /// <summary>
        /// All five properties are registered before any instance exists. Only IsFixedWidth gets
        /// explicit metadata; the others take their type's default of null, 0.0 or false.
        /// </summary>
        static IndentControl()
        {
            SelectedStyleProperty = DependencyProperty.Register("SelectedStyle", typeof(StyleBase), typeof(IndentControl));
            StyleProxyProperty = DependencyProperty.Register("StyleProxy", typeof(StyleProxy), typeof(IndentControl));
            IsFixedWidthProperty = DependencyProperty.Register("IsFixedWidth", typeof(bool), typeof(IndentControl), new PropertyMetadata(false));
            SecondColumnWidthProperty = DependencyProperty.Register("SecondColumnWidth", typeof(double), typeof(IndentControl));
            ShowFirstLineProperty = DependencyProperty.Register("ShowFirstLine", typeof(bool), typeof(IndentControl));
        }

        public IndentControl()
        {
            InitializeComponent();
        }

        
        /// <summary>
        /// Gets or sets real width of the second column
        /// </summary>
        public double SecondColumnWidth { get { return (double)GetValue(SecondColumnWidthProperty); } set { SetValue(SecondColumnWidthProperty, value); } }
        public bool ShowFirstLine { get { return (bool)GetValue(ShowFirstLineProperty); } set { SetValue(ShowFirstLineProperty, value); } }
     
        /// <summary>
        /// Style operation object.
        /// </summary>
        public StyleBase SelectedStyle { get { return (StyleBase) GetValue(SelectedStyleProperty); } set { SetValue(SelectedStyleProperty, value); } }

        public StyleProxy StyleProxy { get { return (StyleProxy)GetValue(StyleProxyProperty); } set { SetValue(StyleProxyProperty, value); } }

        /// <summary>
        /// Gets or sets if the width of this control is fixed or not.
        /// </summary>
        public bool IsFixedWidth { get { return (bool)this.GetValue(IsFixedWidthProperty); } set { this.SetValue(IsFixedWidthProperty, value); } }

        /// <summary>
        /// SecondColumnWidth must already be set by load time. For example, 120 makes IsFixedWidth
        /// true, while an unset width of 0 makes it false. Later changes to the width do not update
        /// the flag here.
        /// </summary>
        private void IndentControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            IsFixedWidth = SecondColumnWidth != 0;
        }
    }
}
