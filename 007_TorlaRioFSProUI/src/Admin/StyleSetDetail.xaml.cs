/*
 * Shows one font set's styles grouped by type in a WPF window and lets the user open an editor for
 * a whole group or for one style, add a custom style, or edit several styles at once. Assigning
 * FontSet wraps the set in a FontSetProxy, and the SelectedItem setter then rebuilds StyleGroups
 * and stores a clone in _original, which Changed compares with the live set. The window is its own
 * DataContext, and each bindable property raises PropertyChanged when set. When a child dialog
 * reports success, SetStyleGroups rebuilds every group from the font set. Removals reported by the
 * style editor are applied straight to the groups already shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.UI.Themes;

namespace TorlaRio.FSPro.UI.Admin
{
	public partial class StyleSetDetail : Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Both helper calls in the setter read the new value through _selectedItem, so the field
		/// has to be assigned before they run. A null value makes SetStyleGroups throw, because it
		/// dereferences SelectedItem.FontSet.
		/// </summary>
		public FontSetProxy SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				_selectedItem = value;
				SetStyleGroups();
				// The snapshot is taken after regrouping, so _original holds the set as it was
				// when it was selected, and Changed measures edits against that state.
				SetCurrentFontSet();
				OnPropertyChanged("SelectedItem");
			}
		}

		public bool CanEdit
		{
			get { return _canEdit; }
			set
			{
				_canEdit = value;
				OnPropertyChanged("CanEdit");
			}
		}

		public bool AllowCustomStyles
		{
			// The comparison ignores case, so "True" or "TRUE" also enables custom styles. A null
			// or missing setting compares as unequal and yields false.
			get { return String.Compare(SystemSettings.Instance.GetSetting("AllowCustomStyles"), "true", true) == 0; }
		}

        private void SetCurrentFontSet()
		{
			CanEdit = _selectedItem.FontSet.IsEditable;
			// _original holds whatever IOHelper.Clone returns for the set at selection time, and
			// Changed later compares it with the live set through IOHelper.Equals.
			_original = IOHelper.Clone(_selectedItem.FontSet);
		}

		public List<StyleGroup> StyleGroups
		{
			get { return _styleGroups; }
			private set
			{
				_styleGroups = value;
				OnPropertyChanged("StyleGroups");
			}
		}

		public Visibility StatusLabelVisibility
		{
			get { return _statusLabelVisibility; }
			set
			{
				_statusLabelVisibility = value;
				OnPropertyChanged("StatusLabelVisibility");
			}
		}

		public Visibility ApplyButtonVisibility
		{
			get { return _applyButtonVisibility; }
			set
			{
				_applyButtonVisibility = value;
				OnPropertyChanged("ApplyButtonVisibility");
			}
		}

		public Visibility DefaultLabelVisibility
		{
			get { return _defaultLabelVisibility; }
			set
			{
				_defaultLabelVisibility = value;
				OnPropertyChanged("DefaultLabelVisibility");
			}
		}

		public Visibility ApplyDefaultButtonVisibility
		{
			get { return _applyDefaultButtonVisibility; }
			set
			{
				_applyDefaultButtonVisibility = value;
				OnPropertyChanged("ApplyDefaultButtonVisibility");
			}
		}

		private IFontSetHolder fontSetHolder;


		private FontSetProxy _selectedItem;
		private FontSet _original;
		private FontSet _fontSet;
		private bool _canEdit;
		private List<StyleGroup> _styleGroups;
		private Visibility _statusLabelVisibility;
		private Visibility _applyButtonVisibility;
		private Visibility _defaultLabelVisibility;
		private Visibility _applyDefaultButtonVisibility;

		public FontSetManager FontSetManager { get; private set; }

		public StyleSetDetail()
		{
			FontSetManager = new TorlaRio.FSPro.Domain.FontSetManager();
			InitializeComponent();
			// Binding the window to itself lets the XAML bind directly to StyleGroups, CanEdit,
			// the visibility properties and the other members declared here.
			DataContext = this;

			lblTitle.Text = TranslationHelper.GetTranslation("Controls.StyleSetDetail.lblTitle", "Edit Style Set");
			WindowsHelper.SetWordOwner(this);
		}

		public bool Changed
		{
			get
			{
				// Before any font set is selected, _original is null and Changed is false. After
				// that, the result depends entirely on IOHelper.Equals.
				return _original != null && !IOHelper.Equals(_original, _selectedItem.FontSet);
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// CreateNewStyle calls this with the entered name and casts the result to bool, where true
        /// means the name is already taken. When it is null, every name is accepted.
        /// </summary>
        public Func<object, object> StyleNameCheckhandler { get; set; }

        public FontSet FontSet
		{
			get { return _fontSet; }
			set
			{
				_fontSet = value;
				// Creating a new proxy runs the SelectedItem setter, so assigning FontSet is
				// enough to rebuild the groups and the change snapshot.
				SelectedItem = new FontSetProxy(_fontSet);
			}
		}

        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                _canDelete = value;
                OnPropertyChanged("CanDelete");
            }
        }

		private bool _canDelete;

		/// <summary>
		/// Built-in sets produce read-only StyleDetail rows. The Heading, Lines, TOC, List, Body
		/// and SidebarBackground groups must each exist, because First() throws
		/// InvalidOperationException when one of them is missing.
		/// </summary>
		private void SetStyleGroups()
		{
			bool readOnly = SelectedItem.FontSet.IsBuiltin;

			Dictionary<FontSet.TypeGroup, StyleGroup> styles = new Dictionary<FontSet.TypeGroup, StyleGroup>();

			// The order of these three loops sets the order inside each group: regular styles
			// first, then custom styles, then table styles.
			foreach (FontSet.StyleBase style in SelectedItem.FontSet.Styles)
				AppendStyle(styles, style, readOnly);

			foreach (FontSet.StyleBase style in SelectedItem.FontSet.CustomStyles)
				AppendStyle(styles, style, readOnly);

			foreach (FontSet.TableStyle style in SelectedItem.FontSet.TableStyles)
				AppendStyle(styles, style, readOnly);

			// Styles is a List, so its own Reverse() runs and flips the sidebar background entries
			// in place. For example, [A, B, C] becomes [C, B, A]. When the group is absent,
			// nothing happens.
			styles.Values.FirstOrDefault(g => g.Group == FontSet.TypeGroup.SidebarBackground)?.Styles.Reverse();

			var tocMain = styles.Values.FirstOrDefault(g => g.Group == FontSet.TypeGroup.TOC)?.Styles;
			var folCont = styles.Values.FirstOrDefault(g => g.Group == FontSet.TypeGroup.Table)?.Styles;
			// The Table styles are appended to the Toc group while the Table group is kept, so the
			// same StyleDetail objects are listed twice. When either group is missing, nothing is
			// appended.
			if (folCont != null) tocMain?.AddRange(folCont);

			// Only the first Lines style whose name contains "Continued" is moved to the end of
			// its group. For example, [Continued, X, Y] becomes [X, Y, Continued].
			var styleDetails = styles.Values.Where(v => v.Group == FontSet.TypeGroup.Lines).First().Styles;
			var continuedStyle = styleDetails.Where(s => s.Name.Contains("Continued")).FirstOrDefault();
			if (continuedStyle != null)
			{
				styleDetails.Remove(continuedStyle);
				styleDetails.Add(continuedStyle);
			}

			// Six groups are listed first in a fixed order. The other groups follow in the order
			// the dictionary enumerates them, and AdditionalFormatting is always left out.
			var styleGroups = new List<StyleGroup>();
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.Heading).First());
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.Lines).First());
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.TOC).First());
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.List).First());
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.Body).First());
			styleGroups.Add(styles.Values.Where(g => g.Group == FontSet.TypeGroup.SidebarBackground).First());

			styleGroups.AddRange(styles.Values.Where(g => g.Group != FontSet.TypeGroup.Heading &&
														  g.Group != FontSet.TypeGroup.Lines &&
														  g.Group != FontSet.TypeGroup.TOC &&
														  g.Group != FontSet.TypeGroup.List &&
														  g.Group != FontSet.TypeGroup.Body &&
														  g.Group != FontSet.TypeGroup.SidebarBackground &&
														  g.Group != FontSet.TypeGroup.AdditionalFormatting));

			// Assigning a new list raises PropertyChanged for StyleGroups, so bound lists refresh
			// even when the group contents are the same objects.
			StyleGroups = new List<StyleGroup>(styleGroups);
		}

		/// <summary>
		/// TableStyles entries share the Table dictionary key with table text styles. A StyleGroup
		/// created for a new key still reads its Group from the style passed in, so the first style
		/// appended to a key decides that value.
		/// </summary>
		private void AppendStyle(Dictionary<FontSet.TypeGroup, StyleGroup> map, FontSet.StyleBase style, bool readOnly)
		{
			FontSet.TypeGroup group = style.Group;

			if (group == FontSet.TypeGroup.TableStyles)
			{
				group = FontSet.TypeGroup.Table;
			}

			if (map.ContainsKey(group))
				map[group].Styles.Add(new StyleDetail(style, readOnly));
			else
				map.Add(group, new StyleGroup(style, readOnly));
		}

		/// <summary>
		/// The clicked button's DataContext is either a whole group's list of StyleDetail or a
		/// single StyleDetail, and each case fills the editor differently. Table styles are picked
		/// by name. List and TOC styles are picked by position, and ElementAtOrDefault leaves a
		/// level null when the group has fewer entries.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{

			var btn = ((Button)sender);

			var wnd = new StyleDetail2020();
			wnd.Owner = this;
			var styles = btn.DataContext as IList<StyleDetail>;
			if (styles != null)
			{
				var t = GetTypeGroup(styles);
				if (t == FontSet.TypeGroup.Table)
				{
					ThemeManager.ApplyToWindow(wnd);
					wnd.Title = "Table";
					wnd.TableHeaderSelectedStyle = styles.Where(s => s.Name == StyleNames.TableHeaderText).FirstOrDefault()?.StyleBase as FontSet.Style;
					wnd.TableSubHeaderSelectedStyle = styles.Where(s => s.Name == StyleNames.TableSubHeader).FirstOrDefault()?.StyleBase as FontSet.Style;
					wnd.TableTextSelectedStyle = styles.Where(s => s.Name == StyleNames.TableText).FirstOrDefault()?.StyleBase as FontSet.Style;
					wnd.TableShadingSelectedStyle = styles.Where(s => s.Name == StyleNames.TableStyle).FirstOrDefault()?.StyleBase as FontSet.TableStyle;
				}
				else if(t == FontSet.TypeGroup.List)
				{
					ThemeManager.ApplyToWindow(wnd);
					// The first entry's name decides between the bullet and the numbered layout.
					// An empty list never reaches this point, because GetTypeGroup returns NotSet
					// for it.
					if (styles.ElementAtOrDefault(0).Name.Contains("Bullet"))
					{
						wnd.Title = "Bullet Text";
						wnd.Bullet1SelectedStyle =  (styles.ElementAtOrDefault(0))?.StyleBase as FontSet.Style;
						wnd.Bullet2SelectedStyle =  (styles.ElementAtOrDefault(1))?.StyleBase as FontSet.Style;
						wnd.Bullet3SelectedStyle =  (styles.ElementAtOrDefault(2))?.StyleBase as FontSet.Style;
					}
					else
					{
						wnd.Title = "Numbered List";
						wnd.List1SelectedStyle =  (styles.ElementAtOrDefault(0))?.StyleBase as FontSet.Style;
						wnd.List2SelectedStyle =  (styles.ElementAtOrDefault(1))?.StyleBase as FontSet.Style;
						wnd.List3SelectedStyle =  (styles.ElementAtOrDefault(2))?.StyleBase as FontSet.Style;
					}
				}
				else if(t == FontSet.TypeGroup.TOC)
				{
					// Position 0 is the TOC title and positions 1 to 5 are levels 1 to 5. Unlike
					// the Table and List branches, this one does not call
					// ThemeManager.ApplyToWindow.
					wnd.Title = "Table of Contents";
					wnd.TocTitleSelectedStyle = (styles.ElementAtOrDefault(0))?.StyleBase as FontSet.Style;
					wnd.Toc1SelectedStyle =  (styles.ElementAtOrDefault(1))?.StyleBase as FontSet.Style;
					wnd.Toc2SelectedStyle =  (styles.ElementAtOrDefault(2))?.StyleBase as FontSet.Style;
					wnd.Toc3SelectedStyle =  (styles.ElementAtOrDefault(3))?.StyleBase as FontSet.Style;
					wnd.Toc4SelectedStyle =  (styles.ElementAtOrDefault(4))?.StyleBase as FontSet.Style;
					wnd.Toc5SelectedStyle =  (styles.ElementAtOrDefault(5))?.StyleBase as FontSet.Style;
					
				}
			}

			var style = btn.DataContext as StyleDetail;
			if (style != null)
			{
				var title = style.StyleBase.Name;
				// The check asks whether the known style's name contains this style's name, so a
				// name that is a substring of it also matches.
				if (style.StyleBase.Group == FontSet.TypeGroup.Lines && StyleNames.BlockLineContinued.Name.Contains(style.StyleBase.Name))
				{
					title = "Continued on next page";
				}
				else if (style.StyleBase.Group == FontSet.TypeGroup.Heading)
				{
					if (StyleNames.AllBlockLabels.Any(s => s.Name.Contains(style.StyleBase.Name)) || StyleNames.SubLabel.Name.Contains(style.StyleBase.Name))
					{
						ThemeManager.ApplyToWindow(wnd);
					}
				}
				else if(style.StyleBase.Group == FontSet.TypeGroup.Body)
				{

					if (StyleNames.MemoLine.Name.Contains(style.StyleBase.Name))
					{
						title = "TOC Line";
					}
					ThemeManager.ApplyToWindow(wnd);
				}
				else if (style.StyleBase.Group == FontSet.TypeGroup.SidebarBackground)
				{
					ThemeManager.ApplyToWindow(wnd);
				}

			        // For a single style, the title defaults to the style's own name and is
			        // replaced only for the continued-line and memo-line cases above.
			        wnd.Title = title;
			        wnd.SelectedStyle = style.StyleBase;
			}

			// These settings apply to both kinds of button. Editing is allowed by IsEditable,
			// while the row read-only flag comes from IsBuiltin.
			wnd.ReadOnly = !SelectedItem.FontSet.IsEditable;
			wnd.FontSetManager = FontSetManager;
			wnd.FontSet = SelectedItem.FontSet;
			wnd.OnStyleRemoved += WindowOnOnStyleRemoved;

			// The groups are rebuilt only when the dialog reports a positive result, which drops
			// any in-place removals in favour of the font set's current content.
			if(UIMgr.InitAndShowDialogWithResult(wnd)) SetStyleGroups();
		}

		/// <summary>
		/// Removes the first shown entry whose group and name match the event. Only the displayed
		/// groups change, not the font set. When either the group or the name is not found, the
		/// method returns without change.
		/// </summary>
		private void WindowOnOnStyleRemoved(StyleRemovedEventArgs args)
		{
            var removedStyle = StyleGroups.FirstOrDefault(x => x.Group == args.Group)?.Styles?.Where(x => x.Name == args.Name).FirstOrDefault();
            if(removedStyle == null) return;
            StyleGroups.First(x => x.Group == args.Group)
			    .Styles.Remove(removedStyle);

			// Copying the list into a new instance raises PropertyChanged, so bindings refresh
			// after the in-place removal.
			StyleGroups = new List<StyleGroup>(StyleGroups);
		}
		
		/// <summary>
		/// An empty list yields NotSet, so none of Button_Click's group branches run. Otherwise the
		/// first element's group stands for the whole list.
		/// </summary>
		private FontSet.TypeGroup GetTypeGroup(IList<StyleDetail> styles)
		{
			if (!styles.Any())
			{
				return FontSet.TypeGroup.NotSet;
			}

			return styles.ElementAt(0).StyleBase.Group;
		}

		/// <summary>
		/// Only a plain Style with no ListStyle can be copied; table styles and list styles are
		/// skipped with no message.
		/// </summary>
		private void CreateNewStyle(FontSet.StyleBase sourceStyle)
		{
			var sourceStyleCast = sourceStyle as FontSet.Style;

			if (sourceStyleCast != null && sourceStyleCast.ListStyle == null && 
				!(sourceStyle is FontSet.TableStyle))
			{
				// The suggested name is the translated custom-style label followed by the count
				// plus one. For example, with two custom styles the suggestion ends in " 3".
				var newStyle = FontSet.StyleBase.Clone(sourceStyle, ($"{Translations.CustomStyle.Text} {SelectedItem.FontSet.CustomStyles.Count + 1}"));

				Input dlg = new Input(InputPurpose.NewStyle, newStyle.Name);
				// Cancelling the name dialog leaves the font set untouched.
				if (dlg.ShowDialog() != true) return;

				var isStyleNameValid = dlg.InputText;

				bool nameExistsInFontSet = false;

				if (StyleNameCheckhandler != null)
				{
					nameExistsInFontSet = (bool)StyleNameCheckhandler(isStyleNameValid);
				}

				if (!nameExistsInFontSet)
				{
					newStyle.Name = isStyleNameValid;
					SelectedItem.FontSet.CustomStyles.Add(newStyle as FontSet.Style);
					// The custom styles are sorted after each addition, and the groups are then
					// rebuilt so the new style appears in its group.
					FontSet.Sort(SelectedItem.FontSet.CustomStyles);
					SetStyleGroups();

					DependencyObject item = listBox2.ItemContainerGenerator.ContainerFromItem(StyleGroups[3]);
				}
				else
				{
					// This message is shown whenever StyleNameCheckhandler reports the name as
					// taken.
					UIMessages.BuiltInStyleName.Show();
				}
			}
		}

		private void btnEditMultipleStyles_Click(object sender, RoutedEventArgs e)
		{
            var wnd = new MultiStyleEditWindow
			{
				FontSet = this.SelectedItem.FontSet,
				FontSetManager = FontSetManager,
				Owner = this
			};
            
			UIMgr.Inst.InitWindow(wnd);
			// The groups are rebuilt only when the multi-style editor closes with true.
			if (wnd.ShowDialog() == true) SetStyleGroups();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnAddCustomStyle_Style(object sender, RoutedEventArgs e)
		{
			// The blank style starts black, with an empty name, zero indents and spacing, and
			// single line spacing. It is handed to the editor here and is not added to the font
			// set in this method.
			FontSet.Style style = new FontSet.Style();
			style.ColorRGB = "#000000";
			style.Name = "";
			style.Paragraph.Indent = new FontSet.Indent
			{
				Left = new MeasureSize(0),
				Right = new MeasureSize(0),
				HangingBy = new MeasureSize(0)
			};
			style.Paragraph.Spacing = new FontSet.Spacing
			{
				After = new MeasureSize(0),
				Before = new MeasureSize(0),
				LineSpacing = 1
			};
            FontSet.Style newStyle = style;

		    StyleDetail2020 wndAdd = new StyleDetail2020();
		    wndAdd.Owner = this;

            wndAdd.Title = newStyle.Name;
            wndAdd.SelectedStyle = newStyle;
            wndAdd.IsNewCustomStyle = true;
            wndAdd.CustomStyleName = newStyle.Name;
            // The name error is raised from the start because the initial name is empty.
            wndAdd.CustomStyleNameError = true;
            wndAdd.ReadOnly = !SelectedItem.FontSet.IsEditable;
            wndAdd.FontSetManager = FontSetManager;
            wndAdd.FontSet = SelectedItem.FontSet;

            if (UIMgr.InitAndShowDialogWithResult(wndAdd, true))
            {
                SetStyleGroups();
            }
        }

		/// <summary>
		/// Adapts one style for list display, exposing font values the XAML can bind to. When the
		/// style is not a CharacterStyle, or has no Font, the preview falls back to Arial at size
		/// 10, normal weight and style, no underline, and black text.
		/// </summary>
		public class StyleDetail
		{
			private FontSet.StyleBase _styleBase;
			private readonly bool _readOnly;
			private readonly FontSet.CharacterStyle _charStyle;
			private readonly FontSet.Style _style;

			/// <summary>
			/// Read-only rows offer "Show detail", and editable rows offer "Edit".
			/// </summary>
			public string ToolTip => _readOnly ? "Show detail" : "Edit";

			public FontSet.StyleBase StyleBase
			{
				get { return _styleBase; }
				private set { _styleBase = value; }
			}

			public StyleDetail(FontSet.StyleBase styleBase, bool readOnly = true)
			{
				_readOnly = readOnly;
				_styleBase = styleBase;
				_charStyle = _styleBase as FontSet.CharacterStyle;
				_style = _styleBase as FontSet.Style;
			}

			public string Name
			{
				get
				{
					return _styleBase.Name;
				}
			}
			public String FontFamily
			{
				get
				{
					return _charStyle != null && _charStyle.Font != null ? _charStyle.Font.Name : "Arial";
				}
			}

			public float FontSize
			{
				get { return _charStyle != null && _charStyle.Font != null ? _charStyle.Font.Size : (float)10; }
			}

			public System.Windows.FontStyle FontStyle
			{
				get
				{
					return _charStyle != null && _charStyle.Font != null ? (_charStyle.Font.Italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal) :
							System.Windows.FontStyles.Normal;
				}
			}

			public System.Windows.FontWeight FontWeight
			{
				get
				{
					return _charStyle != null && _charStyle.Font != null ? (_charStyle.Font.Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal) :
							System.Windows.FontWeights.Normal;
				}
			}

			public System.Windows.TextDecorationCollection TextDecorations
			{
				get
				{
					return _charStyle != null && _charStyle.Font != null ? (_charStyle.Font.Underline ? System.Windows.TextDecorations.Underline : (System.Windows.TextDecorationCollection)null) :
							(System.Windows.TextDecorationCollection)null;
				}
			}

			public System.Windows.Media.Brush Foreground
			{
				get
				{
					// The System.Drawing color is copied channel by channel into a WPF brush,
					// alpha included. Any CharacterStyle uses its own Color even when its Font is
					// null.
					var c = _charStyle != null ? _charStyle.Color : System.Drawing.Color.Black;
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
				}
			}

	        /// <summary>
	        /// The map-title and block-label continued styles are hidden from the list.
	        /// string.Compare is case-sensitive and uses the current culture here.
	        /// </summary>
	        public bool IsVisible => string.Compare(Name, StyleNames.MapTitleContinued.Name) != 0 && string.Compare(Name, StyleNames.BlockLabelContinued.Name) != 0;
	    }

		/// <summary>
		/// Holds one displayed group. Group is fixed when the group is built from its first style,
		/// and Styles is a mutable list that later code reorders, extends and shrinks in place.
		/// </summary>
		public class StyleGroup
		{
			private FontSet.TypeGroup _group;

			public string GroupName
			{
				get { return _group.ToString(); }
			}

			public FontSet.TypeGroup Group
			{
				get { return _group; }
				private set { _group = value; }
			}
			public List<StyleDetail> Styles
			{
				get; set;
			}

			public StyleGroup(FontSet.StyleBase style, bool readOnly)
			{
				_group = style.Group;
				Styles = new List<StyleDetail>
				{
					new StyleDetail(style, readOnly)
				};
			}
		}

		/// <summary>
		/// Wraps a font set for display. Name and FontWeight are computed on each read, and
		/// bindings see new values only after Refresh raises change notifications for both.
		/// </summary>
		public class FontSetProxy : System.ComponentModel.INotifyPropertyChanged
		{
			private FontSet _fontSet;

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

			public FontSet FontSet
			{
				get
				{
					return _fontSet;
				}
			}

			public FontSetProxy(FontSet fontSet)
			{
				_fontSet = fontSet;
			}

			public string Name
			{
				get
				{
					// A built-in set named "Default" shows the translated Default label followed
					// by its suffix; every other set shows NameAndSuffix.
					return _fontSet.IsBuiltin && _fontSet.Name == "Default" ? Translations.Default.Text + _fontSet.NameSuffix : _fontSet.NameAndSuffix;
				}
			}

			public FontWeight FontWeight
			{
				get
				{
					// The font set flagged as default is shown in bold.
					return _fontSet.IsDefault ? FontWeights.Bold : FontWeights.Normal;
				}
			}

			public void Refresh()
			{
				OnPropertyChanged("Name");
				OnPropertyChanged("FontWeight");
			}

			public void OnPropertyChanged(string propertyName)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}
			}
		}
	}

}
