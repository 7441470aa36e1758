/*
 * A user control that, when loaded, chooses which of the three bullet styles held by StyleProxy
 * has the name in SelectedStyleName. It passes that style's ListStyle to ctlSymbol and publishes
 * the style itself as SelectedStyle. StyleProxy and SelectedStyleName must already be set when
 * Loaded is raised, because the lookup runs only in that handler.
 */
using System.Windows;
using System.Windows.Controls;
using TorlaRio.FSPro.UI.Admin;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.Domain;
using Style = TorlaRio.FSPro.Store.FontSet.Style;

namespace TorlaRio.FSPro.UI.Controls.BasicControls
{
    /// <summary>
    /// Interaction logic for BulletControl.xaml
    /// </summary>
    public partial class BulletControl : UserControl
    {
        public BulletControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has no default metadata, so it starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty SecondColumnWidthProperty =
            DependencyProperty.Register("SecondColumnWidth", typeof(double), typeof(BulletControl));

        public double SecondColumnWidth
        {
            get { return (double)GetValue(SecondColumnWidthProperty); }
            set { SetValue(SecondColumnWidthProperty, value); }
        }

        /// <summary>
        /// Defaults to null. The Loaded handler then returns without doing anything.
        /// </summary>
        public static readonly DependencyProperty StyleProxyProperty =
            DependencyProperty.Register("StyleProxy", typeof(StyleProxy), typeof(BulletControl), new PropertyMetadata(null));

        public StyleProxy StyleProxy
        {
            get { return (StyleProxy)GetValue(StyleProxyProperty); }
            set { SetValue(StyleProxyProperty, value); }
        }

        public static readonly DependencyProperty SelectedStyleNameProperty =
            DependencyProperty.Register("SelectedStyleName", typeof(string), typeof(BulletControl), new PropertyMetadata(null));

        public string SelectedStyleName
        {
            get { return (string)GetValue(SelectedStyleNameProperty); }
            set { SetValue(SelectedStyleNameProperty, value); }
        }

        /// <summary>
        /// Stays null unless one of the three bullet styles matches SelectedStyleName on load.
        /// </summary>
        public static readonly DependencyProperty SelectedStyleProperty =
            DependencyProperty.Register("SelectedStyle", typeof(Style), typeof(BulletControl), new PropertyMetadata(null));

        public Style SelectedStyle
        {
            get { return (Style)GetValue(SelectedStyleProperty); }
            set { SetValue(SelectedStyleProperty, value); }
        }

        private void BulletControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the proxy or any one of its three bullet styles is missing, the handler leaves
            // ctlSymbol and SelectedStyle untouched.
            if (StyleProxy == null ||
                    StyleProxy.Bullet1SelectedStyle == null ||
                    StyleProxy.Bullet2SelectedStyle == null ||
                    StyleProxy.Bullet3SelectedStyle == null)
            {
                return;
            }

            // Checks run in order from Bullet1 to Bullet3, and the first ordinal name match wins.
            // If two bullet styles share a name, the lower-numbered one is chosen. If none match,
            // nothing is set.
            if (StyleProxy.Bullet1SelectedStyle.Name == SelectedStyleName)
            {
                // ctlSymbol receives the list settings before SelectedStyle changes, so it already
                // holds the matching ListStyle when SelectedStyle is published.
                ctlSymbol.SetDataItem(StyleProxy.Bullet1SelectedStyle.ListStyle);
                SelectedStyle = StyleProxy.Bullet1SelectedStyle;
            }
            else if (StyleProxy.Bullet2SelectedStyle.Name == SelectedStyleName)
            {
                ctlSymbol.SetDataItem(StyleProxy.Bullet2SelectedStyle.ListStyle);
                SelectedStyle = StyleProxy.Bullet2SelectedStyle;
            }
            else if (StyleProxy.Bullet3SelectedStyle.Name == SelectedStyleName)
            {
                ctlSymbol.SetDataItem(StyleProxy.Bullet3SelectedStyle.ListStyle);
                SelectedStyle = StyleProxy.Bullet3SelectedStyle;
            }

        }
    }
}
