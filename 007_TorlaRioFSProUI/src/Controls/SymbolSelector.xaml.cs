using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Controls
{
    /// <summary>
    /// Interaction logic for SymbolSelector.xaml
    /// </summary>
    public partial class SymbolSelector : UserControl
    {
        public SymbolSelector()
        {
            InitializeComponent();
            // Subscribed only while loaded; the handlers are registered before the early return.
            // The event is static, so every loaded instance's handler runs for any instance's
            // change.
            Loaded += (sender, args) =>
            {
                CharacterCodeChanged -= OnCharacterCodeChanged;
                CharacterCodeChanged += OnCharacterCodeChanged;
            };
            Unloaded += (sender, args) => CharacterCodeChanged -= OnCharacterCodeChanged;
            
            // Silent and design modes skip the file and font loading, leaving the lists unbound.
            if (UIMgr.IsSilent || DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Need to call this in case the user has saved some Recently used symbols in order to have them in the UI
            CheckRecentlyUsedSymbolsFile();

            var fonts = FontSetManager.GetFontNames();
            cboFonts.ItemsSource = fonts;

            cboFonts.SelectionChanged += (sender, args) =>
            {
            };
            lvwCustom.ItemsSource = Symbol.Characters;
            // Bound only after CheckRecentlyUsedSymbolsFile has replaced the field. ItemsSource
            // keeps the list it was given, so binding earlier would show the discarded empty list.
            RecentlyUsedSymbols.ItemsSource = _recentlyUsedSymbols;

            lvwCustom.SelectionChanged += lvwCustom_SelectionChanged;
            RecentlyUsedSymbols.SelectionChanged += RecentlyUsedSymbolsOnSelectionChanged;
        }

        private void OnCharacterCodeChanged(int characterCode)
        {
            // lvwCustom holds strings, so the selection is matched by string equality. Codes
            // outside 0 to 65535 make Convert.ToChar throw.
            var selectedSymbol = Convert.ToChar(characterCode).ToString();
            lvwCustom.SelectedItem = selectedSymbol;
        }

        private static void CharacteCodeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            // A null or non-numeric value parses to 0, and 0 is still raised.
            int.TryParse(eventArgs.NewValue as string, out var charCode);
            CharacterCodeChanged?.Invoke(charCode);
        }

        public static readonly DependencyProperty CharacterCodeProperty =
            DependencyProperty.Register("CharacterCode", typeof(string), typeof(SymbolSelector),
                new PropertyMetadata(null, CharacteCodeChangedCallback));

        public string CharacterCode
        {
            get => (string) GetValue(CharacterCodeProperty);

            set => SetValue(CharacterCodeProperty, value);
        }

        private static event Action<int> CharacterCodeChanged;

        private readonly List<Label> CustomLabels = new List<Label>();

        private void CheckRecentlyUsedSymbolsFile()
        {
            // Checks to see if we have any recently used symbols that the user has saved
            // if so, then we load them into the list, if not then we add 10 empty symbols
            // to the list and save it so we can display it in the future
            var symbolFilePath = StoreRegistry.GetPath<List<Symbol>>();
            if (File.Exists(symbolFilePath))
            {
                var result = StoreHelper.ReadOrDefault<RecentlyUsedSymbolsInfo>();
                _recentlyUsedSymbols = result.RecentlyUsedSymbols;
            }
            else
            {
                var symbols = new RecentlyUsedSymbolsInfo
                {
                    RecentlyUsedSymbols = new List<Symbol>()
                };

                for (var i = 0; i < 10; i++)
                {
                    symbols.RecentlyUsedSymbols.Add(new Symbol());
                }

                _recentlyUsedSymbols = symbols.RecentlyUsedSymbols;
                StoreHelper.Save(symbols);
            }
        }

        List<Symbol> _recentlyUsedSymbols = new List<Symbol>();

        [Serializable]
        public class RecentlyUsedSymbolsInfo
        {
            [System.Xml.Serialization.XmlArray]
            public List<Symbol> RecentlyUsedSymbols { get; set; }
        }

        public void Displayed()
        {
            toClose = false;
        }

        public event Action<Symbol> SymbolChanged;

        public void SetSelection(Symbol s)
        {
            cboFonts.SelectedItem = s.Font;
            // Character is rebuilt from CharacterCode, so the code wins over any stored character.
            // ConvertFromUtf32 gives a surrogate pair above 0xFFFF and throws for surrogate-range
            // or out-of-range codes.
            s.Character = char.ConvertFromUtf32(s.CharacterCode);
            lvwCustom.SelectedItem = s.Character;
        }

        private void cboFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFont();
        }
        private void Label_Loaded(object sender, RoutedEventArgs e)
        {
            SetFont();
            CustomLabels.Add(sender as Label);
        }

        private bool toClose;

        private void lvwCustom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var s = new Symbol((string)cboFonts.SelectedItem, (string)lvwCustom.SelectedItem);
            // Setting CharacterCode runs the static callback, which sets lvwCustom.SelectedItem
            // back to the same character.
            CharacterCode = Convert.ToString(s.CharacterCode);
            OnSymbolChanged(s);
            // Clearing this keeps only one list showing a choice. The recent-list handler returns
            // early on null.
            RecentlyUsedSymbols.SelectedItem = null;
            lvwCustom.ScrollIntoView(lvwCustom.SelectedItem);

            // Displayed resets this flag to false.
            toClose = true;
        }

        /// <summary>
        /// When a recently used symbol is selected we update the UI such that the selected symbol
        /// is highly in the recently used symbol list and the symbol displayed in the designated
        /// character box is the one selected from the recently used symbol list box
        /// </summary>
        private void RecentlyUsedSymbolsOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var selectedSymbol = (Symbol) RecentlyUsedSymbols.SelectedItem;
            if (selectedSymbol == null)
            {
                return;
            }

            // Matched by character only, so with duplicates the first entry wins, whatever its
            // font.
            var symbol = _recentlyUsedSymbols.FirstOrDefault(s => s?.Character == selectedSymbol.Character);
            CharacterCode = Convert.ToString(symbol.CharacterCode);
            cboFonts.SelectedItem = symbol.Font;
            OnSymbolChanged(symbol);
        }

        private void OnSymbolChanged(Symbol s)
        {
            // The recent list is drawn in the font of the last chosen symbol. A null s.Font keeps
            // the current font, because the FontFamily constructor rejects null.
            if (s.Font != null)
            {
                RecentlyUsedSymbols.FontFamily = new System.Windows.Media.FontFamily(s.Font);
            }
            SymbolChanged?.Invoke(s);
        }

        private void SetFont()
        {
            // With no font chosen (index -1), the labels fall back to the control's own font.
            var f = cboFonts.SelectedIndex == -1 ?
                FontFamily :
                new System.Windows.Media.FontFamily((string) cboFonts.SelectedItem);
            foreach (var lbl in CustomLabels)
            {
                lbl.FontFamily = f;
            }
        }

    }
}
