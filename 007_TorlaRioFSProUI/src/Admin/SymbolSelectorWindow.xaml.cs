/*
 * Lets the user pick a symbol in a dialog, tracking each change reported by the embedded selector
 * control and publishing it only on OK. Confirming also moves a new symbol to the front of the
 * stored recently-used list, and the dialog result tells the caller whether to read
 * SelectedSymbol.
 */
using System.Windows;
using TorlaRio.Core.Store;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.UI.Controls;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for SymbolSelectorWindow.xaml
    /// </summary>
    public partial class SymbolSelectorWindow : Window
    {
        /// <summary>
        /// Follows every SymbolChanged event, so SelectedSymbol stays unchanged while the user
        /// browses and is only updated on OK.
        /// </summary>
        private Symbol _currentSelectedSymbol;
        public Symbol SelectedSymbol { get; set; }

        public SymbolSelectorWindow()
        {
            InitializeComponent();
            ctlSelector.SymbolChanged += CtlSelectorOnSymbolChanged;
        }

        private void CtlSelectorOnSymbolChanged(Symbol symbol)
        {
            _currentSelectedSymbol = symbol;
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            SelectedSymbol = _currentSelectedSymbol;

            // Add to most recently used list if not already exists
            SymbolSelector.RecentlyUsedSymbolsInfo recentlyUsedInfo = StoreHelper.ReadOrDefault<SymbolSelector.RecentlyUsedSymbolsInfo>();
            // A symbol already in the list keeps its position, and nothing is saved.
            if (!recentlyUsedInfo.RecentlyUsedSymbols.Contains(SelectedSymbol))
            {
                // Dropping the last entry before inserting keeps the list length unchanged, e.g.
                // five entries stay five.
                recentlyUsedInfo.RecentlyUsedSymbols.RemoveAt(recentlyUsedInfo.RecentlyUsedSymbols.Count - 1);
                recentlyUsedInfo.RecentlyUsedSymbols.Insert(0, SelectedSymbol);
                StoreHelper.Save(recentlyUsedInfo);
            }

            // Setting DialogResult closes the modal dialog and returns true to the caller of
            // ShowDialog.
            DialogResult = true;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
