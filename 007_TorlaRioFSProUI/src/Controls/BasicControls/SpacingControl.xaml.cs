/*
 * Code-behind for a spacing editor bound to a StyleBase. It registers SelectedStyle and
 * SecondColumnWidth as dependency properties and applies NumValidator's numeric input checks to
 * the spacing amount box, both for typed text and for pasted text.
 */
using System.Windows;
using TorlaRio.Core.UI;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for SpacingControl.xaml
    /// </summary>
    public partial class SpacingControl
    {

        public static readonly DependencyProperty SecondColumnWidthProperty;
        public static readonly DependencyProperty SelectedStyleProperty;

        static SpacingControl()
        {
            SelectedStyleProperty = DependencyProperty.Register("SelectedStyle", typeof(StyleBase), typeof(SpacingControl));
            SecondColumnWidthProperty = DependencyProperty.Register("SecondColumnWidth", typeof(double), typeof(SpacingControl));
        }

        public SpacingControl()
        {
            InitializeComponent();
            // txtSpacingAmount exists only after InitializeComponent has run, so the decimal
            // restriction must be applied after that call.
            NumValidator.RestrictDecimal(txtSpacingAmount);
        }

        /// <summary>
        /// Gets or sets real width of the second column
        /// </summary>
        public double SecondColumnWidth { get { return (double)GetValue(SecondColumnWidthProperty); } set { SetValue(SecondColumnWidthProperty, value); } }
      
        /// <summary>
        /// Style operation object.
        /// </summary>
        public StyleBase SelectedStyle { get { return (StyleBase)GetValue(SelectedStyleProperty); } set { SetValue(SelectedStyleProperty, value); } }


        private void decimalbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Paste checks are handed to NumValidator.IntBoxPasting with true as the third
            // argument, alongside the typed-input restriction set up in the constructor.
            NumValidator.IntBoxPasting(sender,e,true);
        }

    }
}
