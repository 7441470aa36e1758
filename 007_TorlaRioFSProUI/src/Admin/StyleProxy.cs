/*
 * Holds the working values the style detail window binds to. Every property setter goes through
 * Set, which raises PropertyChanged under that property's name. CustomStyleName also raises
 * OnCustomStyleNameChanged after its value is stored, and the window can answer through
 * CustomStyleNameError and CustomStyleNameToolTip, which notify in turn.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TorlaRio.FSPro.UI.EventArgs;
using static TorlaRio.FSPro.Store.FontSet;
using Style = TorlaRio.FSPro.Store.FontSet.Style;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// What the style detail window and its controls bind to: the working clones of the styles
    /// being edited, the font sizes offered, and the name of a custom style being created or
    /// renamed. A change of that name is reported through OnCustomStyleNameChanged so that the
    /// window can check it.
    /// </summary>
    public class StyleProxy : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the styles being edited, one for each bound property below.
        /// </summary>
        private StyleBase _selectedStyle;
        private Style _bullet1, _bullet2, _bullet3, _list1, _list2, _list3;
        private Style _toc1, _toc2, _toc3, _toc4, _toc5, _tocTitle;
        private Style _tableHeader, _tableSubHeader, _tableText;
        private TableStyle _tableShading;
        /// <summary>
        /// Name text and the tooltip that explains a name error.
        /// </summary>
        private string _customStyleName, _customStyleNameToolTip;
        /// <summary>
        /// Error state of the name, and which name operation is under way.
        /// </summary>
        private bool _customStyleNameError, _isNewCustomStyle, _isRenameCustomStyle;

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<CustomStyleNameEventArgs> OnCustomStyleNameChanged;

        /// <summary>
        /// Font sizes offered by the size controls.
        /// </summary>
        public float[] Sizes { get; set; }

        /// <summary>
        /// For each number format offered, in order, the NumberType value it stands for.
        /// </summary>
        public int[] NumberTypeIndexMap { get; set; }

        public StyleBase SelectedStyle { get => _selectedStyle; set => Set(ref _selectedStyle, value); }
        public Style Bullet1SelectedStyle { get => _bullet1; set => Set(ref _bullet1, value); }
        public Style Bullet2SelectedStyle { get => _bullet2; set => Set(ref _bullet2, value); }
        public Style Bullet3SelectedStyle { get => _bullet3; set => Set(ref _bullet3, value); }
        public Style List1SelectedStyle { get => _list1; set => Set(ref _list1, value); }
        public Style List2SelectedStyle { get => _list2; set => Set(ref _list2, value); }
        public Style List3SelectedStyle { get => _list3; set => Set(ref _list3, value); }
        public Style Toc1SelectedStyle { get => _toc1; set => Set(ref _toc1, value); }
        public Style Toc2SelectedStyle { get => _toc2; set => Set(ref _toc2, value); }
        public Style Toc3SelectedStyle { get => _toc3; set => Set(ref _toc3, value); }
        public Style Toc4SelectedStyle { get => _toc4; set => Set(ref _toc4, value); }
        public Style Toc5SelectedStyle { get => _toc5; set => Set(ref _toc5, value); }
        public Style TocTitleSelectedStyle { get => _tocTitle; set => Set(ref _tocTitle, value); }
        public Style TableHeaderSelectedStyle { get => _tableHeader; set => Set(ref _tableHeader, value); }
        public Style TableSubHeaderSelectedStyle { get => _tableSubHeader; set => Set(ref _tableSubHeader, value); }
        public Style TableTextSelectedStyle { get => _tableText; set => Set(ref _tableText, value); }
        public TableStyle TableShadingSelectedStyle { get => _tableShading; set => Set(ref _tableShading, value); }

        public bool IsNewCustomStyle { get => _isNewCustomStyle; set => Set(ref _isNewCustomStyle, value); }
        public bool IsRenameCustomStyle { get => _isRenameCustomStyle; set => Set(ref _isRenameCustomStyle, value); }
        /// <summary>
        /// Set by whoever checks the name, so bindings can mark the field as wrong.
        /// </summary>
        public bool CustomStyleNameError { get => _customStyleNameError; set => Set(ref _customStyleNameError, value); }
        public string CustomStyleNameToolTip { get => _customStyleNameToolTip; set => Set(ref _customStyleNameToolTip, value); }

        public string CustomStyleName
        {
            get => _customStyleName;
            set
            {
                // The value is stored and announced first, so an event handler that reads
                // CustomStyleName sees the new text.
                Set(ref _customStyleName, value);
                // Raised on every assignment, including one with an unchanged value, because Set
                // does not compare.
                OnCustomStyleNameChanged?.Invoke(new CustomStyleNameEventArgs(value));
            }
        }

        /// <summary>
        /// Assigns and notifies without comparing the old and new values. CallerMemberName supplies
        /// the calling property's name, so an assignment to Toc3SelectedStyle raises
        /// "Toc3SelectedStyle"; called from anywhere other than a property setter, it would raise
        /// the wrong name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
