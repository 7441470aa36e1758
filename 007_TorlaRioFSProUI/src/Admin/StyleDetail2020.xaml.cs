/*
 * A WPF dialog that edits copies of font-set styles and writes them back into a FontSet when OK is
 * pressed. Each selected-style setter clones the given style, keeps the clone in a private field
 * and hands it to the StyleProxy that the controls bind to. Most setters also record the style's
 * TypeGroup, which later decides which clones are written back. On OK the clones replace entries
 * with the same name and group in the FontSet's lists, block-line styles pass some settings on to
 * related lines, and the FontSetManager saves the set. The dialog also creates, renames and
 * removes custom styles, and it checks each new name for being empty or already in use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.Core.UI.Dialogs;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.UI.Controls;
using TorlaRio.FSPro.UI.Controls.BasicControls;
using TorlaRio.FSPro.UI.EventArgs;
using Microsoft.Win32;
using BulletControl = TorlaRio.FSPro.UI.Controls.BasicControls.BulletControl;
using Style = TorlaRio.FSPro.Store.FontSet.Style;





using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Interaction logic for StyleDetail2020.xaml
    /// </summary>
    public partial class StyleDetail2020 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The working clone of SelectedStyle. OK writes it back in the default branch of
        /// ReplaceSourceStyle, and it is the object appended to CustomStyles when a new custom
        /// style is created.
        /// </summary>
        private StyleBase myStyle;
        /// <summary>
        /// Each slot field holds the clone made by its matching setter and stays null until that
        /// setter runs. ReplaceSourceStyle uses _selectedTypeGroup and the null checks on these
        /// fields to choose which clones to write back.
        /// </summary>
        private Style _tableHeaderStyle;
        private Style _tableSubHeaderStyle;
        private Style _tableTextStyle;
        private TableStyle _tableShadingStyle;

        private Style _bullet1Style;
        private Style _bullet2Style;
        private Style _bullet3Style;

        private Style _list1Style;
        private Style _list2Style;
        private Style _list3Style;

        private Style _toc1Style;
        private Style _toc2Style;
        private Style _toc3Style;
        private Style _toc4Style;
        private Style _toc5Style;
        private Style _tocTitleStyle;

        private CharacterStyle myCharStyle;
        private Style myParaStyle;
        /// <summary>
        /// Every selected-style setter overwrites this except TableShadingSelectedStyle, so the
        /// group of the last style assigned decides the branch taken in ReplaceSourceStyle.
        /// </summary>
        private TypeGroup _selectedTypeGroup;

        /// <summary>
        /// Raised by btnRemove_Click after the custom style is removed and the set is saved. It
        /// carries the removed name and TypeGroup.Custom.
        /// </summary>
        public delegate void StyleRemovedHandler(StyleRemovedEventArgs args);
        public event StyleRemovedHandler OnStyleRemoved;
        /// <summary>
        /// FontSetManager and FontSet must both be assigned before OK or Remove is pressed.
        /// btnOk_Click edits FontSet's lists in place and then passes the set to
        /// FontSetManager.Save.
        /// </summary>
        public FontSetManager FontSetManager { get; set; }

        
        public FontSet FontSet { get; set; }

        

        public Func<object, object> StyleNameCheckhandler { get; set; }


        /// <summary>
        /// Holds the clones the bound controls edit, plus the custom-name state. It is created in
        /// the constructor, and every selected-style setter dereferences it.
        /// </summary>
        public StyleProxy StyleProxy
        {
            get { return (StyleProxy)GetValue(StyleProxyProperty); }
            set { SetValue(StyleProxyProperty, value); }
        }

        public static readonly DependencyProperty StyleProxyProperty =
            DependencyProperty.Register("StyleProxy", typeof(StyleProxy), typeof(StyleDetail2020));



        /// <summary>
        /// Read only in Window_Loaded, so it must be set before the window loads to make the
        /// editing panels read-only.
        /// </summary>
        public bool ReadOnly { get; set; }


        /// <summary>
        /// 描画上限保持Set
        /// </summary>
        private static readonly HashSet<int> _retainedNumberTypeSet =
            new HashSet<int>()
                {
                    (int) NumberType.Number,
                    (int) NumberType.Letter,
                    (int) NumberType.LetterLowercase,
                    (int) NumberType.RomanLowercase,
                    (int) NumberType.Roman
                };

        //Safety procedure to insure that is a copy that's available for update.
        private StyleBase _sourceStyle;
        public static readonly DependencyProperty SelectedStyleProperty =
            DependencyProperty.Register("SelectedStyle", typeof(StyleBase), typeof(StyleDetail2020));
        
        /// <summary>
        /// WPF bindings and XAML set a dependency property through SetValue directly, so the
        /// cloning in this setter runs only when code assigns the property. The caller's style goes
        /// into the dependency property and _sourceStyle, while the clone becomes myStyle and the
        /// proxy's SelectedStyle. Edits therefore touch only the copy until OK writes it back. The
        /// value must be non-null because its Group is read.
        /// </summary>
        public StyleBase SelectedStyle
        {
            get { return (StyleBase)GetValue(SelectedStyleProperty); }
            set {
                this.SetValue(SelectedStyleProperty, value);
                this._sourceStyle = value;
                StyleBase clone = IOHelper.Clone(value);
                this.myStyle = clone;
                this.myCharStyle = clone as CharacterStyle;
                this.myParaStyle = clone as Style;

                StyleProxy.SelectedStyle = clone;
                _selectedTypeGroup = value.Group;
            }
                
                  
        }

        public static readonly DependencyProperty TableHeaderSelectedStyleProperty =
            DependencyProperty.Register("TableHeaderSelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Same pattern as SelectedStyle: the dependency property keeps the caller's style, the
        /// clone goes to the field and the proxy, and the style's group replaces
        /// _selectedTypeGroup.
        /// </summary>
        public Style TableHeaderSelectedStyle
        {
            get { return (Style)GetValue(TableHeaderSelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(TableHeaderSelectedStyleProperty, value);
                this._tableHeaderStyle = clone;
                StyleProxy.TableHeaderSelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty TableSubHeaderSelectedStyleProperty =
            DependencyProperty.Register("TableSubHeaderSelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Its clone is one of the three text clones ChangeStyle writes back in the Table branch,
        /// together with the header and text clones.
        /// </summary>
        public Style TableSubHeaderSelectedStyle
        {
            get { return (Style)GetValue(TableSubHeaderSelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(TableSubHeaderSelectedStyleProperty, value);
                this._tableSubHeaderStyle = clone;
                StyleProxy.TableSubHeaderSelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty TableTextSelectedStyleProperty =
            DependencyProperty.Register("TableTextSelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Its clone becomes _tableTextStyle, the third style written back in the Table branch of
        /// ReplaceSourceStyle.
        /// </summary>
        public Style TableTextSelectedStyle
        {
            get { return (Style)GetValue(TableTextSelectedStyleProperty); }
            set {
                Style clone = IOHelper.Clone(value);
                this.SetValue(TableTextSelectedStyleProperty, clone);
                this._tableTextStyle = clone;
                StyleProxy.TableTextSelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }


        public static readonly DependencyProperty TableShadingSelectedStyleProperty =
            DependencyProperty.Register("TableShadingSelectedStyle", typeof(TableStyle), typeof(StyleDetail2020));
        /// <summary>
        /// Missing header, sub-header and content background colors are filled in on the caller's
        /// object before cloning, so both the original and the clone carry them. Each default is
        /// built from black, transparent and true. This setter leaves _selectedTypeGroup alone, so
        /// the Table branch depends on one of the table text setters having set the group.
        /// </summary>
        public TableStyle TableShadingSelectedStyle
        {
            get
            {
                return (TableStyle)GetValue(TableShadingSelectedStyleProperty);
            }
            set { 
                if (value.HeaderBackgroundColor == null)
                {
                    value.HeaderBackgroundColor = new TableBackgroundColor(System.Drawing.Color.Black, System.Drawing.Color.Transparent, true);
                }
                if (value.SubHeaderBackgroundColor == null)
                {
                    value.SubHeaderBackgroundColor = new TableBackgroundColor(System.Drawing.Color.Black, System.Drawing.Color.Transparent, true);
                }
                if (value.ContentBackgroundColor == null)
                {
                    value.ContentBackgroundColor = new TableBackgroundColor(System.Drawing.Color.Black, System.Drawing.Color.Transparent, true);
                }

                TableStyle clone = IOHelper.Clone(value);
                this.SetValue(TableShadingSelectedStyleProperty, clone);
                this._tableShadingStyle = clone;
                StyleProxy.TableShadingSelectedStyle = clone;

                // Raises the change under the name HeaderColorSet rather than this property's
                // name, so bindings on that path re-read after the shading style changes.
                OnPropertyChanged("HeaderColorSet");
            } 
        }


        public static readonly DependencyProperty Bullet1SelectedStyleProperty =
            DependencyProperty.Register("Bullet1SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// A missing list font color is set to black on the caller's object before cloning, so the
        /// original is changed as well. value.ListStyle must be non-null. Bullet clones are written
        /// back only when the group is List and all three bullet slots are filled.
        /// </summary>
        public Style Bullet1SelectedStyle
        {
            get { return (Style)GetValue(Bullet1SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(Bullet1SelectedStyleProperty, value);
                this._bullet1Style = clone;
                StyleProxy.Bullet1SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Bullet2SelectedStyleProperty =
            DependencyProperty.Register("Bullet2SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Same defaulting and cloning as Bullet1SelectedStyle, for the second bullet slot.
        /// </summary>
        public Style Bullet2SelectedStyle
        {
            get { return (Style)GetValue(Bullet2SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(Bullet2SelectedStyleProperty, value);
                this._bullet2Style = clone;
                StyleProxy.Bullet2SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Bullet3SelectedStyleProperty =
            DependencyProperty.Register("Bullet3SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Same defaulting and cloning as Bullet1SelectedStyle, for the third bullet slot.
        /// </summary>
        public Style Bullet3SelectedStyle
        {
            get { return (Style)GetValue(Bullet3SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(Bullet3SelectedStyleProperty, value);
                this._bullet3Style = clone;
                StyleProxy.Bullet3SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }


        public static readonly DependencyProperty List1SelectedStyleProperty =
            DependencyProperty.Register("List1SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Applies the same black default as the bullet setters. ReplaceSourceStyle tests the
        /// bullet branch first, so these clones are written back only when the bullet slots are not
        /// all filled.
        /// </summary>
        public Style List1SelectedStyle
        {
            get { return (Style)GetValue(List1SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(List1SelectedStyleProperty, value);
                this._list1Style = clone;
                StyleProxy.List1SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty List2SelectedStyleProperty =
            DependencyProperty.Register("List2SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Same defaulting and cloning as List1SelectedStyle, for the second list slot.
        /// </summary>
        public Style List2SelectedStyle
        {
            get { return (Style)GetValue(List2SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(List2SelectedStyleProperty, value);
                this._list2Style = clone;
                StyleProxy.List2SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty List3SelectedStyleProperty =
            DependencyProperty.Register("List3SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// Same defaulting and cloning as List1SelectedStyle, for the third list slot.
        /// </summary>
        public Style List3SelectedStyle
        {
            get { return (Style)GetValue(List3SelectedStyleProperty); }
            set
            {
                if (value.ListStyle.ListFontColor == null)
                {
                    value.ListStyle.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                Style clone = IOHelper.Clone(value);
                this.SetValue(List3SelectedStyleProperty, value);
                this._list3Style = clone;
                StyleProxy.List3SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }


        public static readonly DependencyProperty Toc1SelectedStyleProperty =
            DependencyProperty.Register("Toc1SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        /// <summary>
        /// The TOC clones are written back only when all six slots (five levels plus the title) are
        /// filled and the last group assigned is Heading or Lines. If any slot is missing, only
        /// myStyle is written.
        /// </summary>
        public Style Toc1SelectedStyle
        {
            get { return (Style)GetValue(Toc1SelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(Toc1SelectedStyleProperty, value);
                this._toc1Style = clone;
                StyleProxy.Toc1SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Toc2SelectedStyleProperty =
            DependencyProperty.Register("Toc2SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        public Style Toc2SelectedStyle
        {
            get { return (Style)GetValue(Toc2SelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(Toc2SelectedStyleProperty, value);
                this._toc2Style = clone;
                StyleProxy.Toc2SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Toc3SelectedStyleProperty =
            DependencyProperty.Register("Toc3SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        public Style Toc3SelectedStyle
        {
            get { return (Style)GetValue(Toc3SelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(Toc3SelectedStyleProperty, value);
                this._toc3Style = clone;
                StyleProxy.Toc3SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Toc4SelectedStyleProperty =
            DependencyProperty.Register("Toc4SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        public Style Toc4SelectedStyle
        {
            get { return (Style)GetValue(Toc4SelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(Toc4SelectedStyleProperty, value);
                this._toc4Style = clone;
                StyleProxy.Toc4SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty Toc5SelectedStyleProperty =
            DependencyProperty.Register("Toc5SelectedStyle", typeof(Style), typeof(StyleDetail2020));
        public Style Toc5SelectedStyle
        {
            get { return (Style)GetValue(Toc5SelectedStyleProperty); }
            set
            {
                Style clone = IOHelper.Clone(value);
                this.SetValue(Toc5SelectedStyleProperty, value);
                this._toc5Style = clone;
                StyleProxy.Toc5SelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }

        public static readonly DependencyProperty TocTitleSelectedStyleProperty =
            DependencyProperty.Register("TocTitleSelectedStyle", typeof(Style), typeof(StyleDetail2020));
        public Style TocTitleSelectedStyle
        {
            get { return (Style)GetValue(TocTitleSelectedStyleProperty); }
            set {
                Style clone = IOHelper.Clone(value);
                this.SetValue(TocTitleSelectedStyleProperty, value);
                this._tocTitleStyle = clone;
                StyleProxy.TocTitleSelectedStyle = clone;

                _selectedTypeGroup = value.Group;
            }
        }




        /// <summary>
        /// The window is its own DataContext, so XAML bindings resolve against its properties such
        /// as StyleProxy and the selected styles.
        /// </summary>
        public StyleDetail2020()
        {                     
            this.InitializeComponent();
            this.DataContext = this;

            StyleProxy = new StyleProxy() { Sizes = StyleDetailHelper.Sizes };

            //スタイルの接尾辞を翻訳した文字列をセット
            StyleBase.GroupSuffixXlated = TranslationHelper.GetTranslation("Controls.FontDetail.GroupStyles", "styles");

            // In silent mode the constructor stops here, so the number-type map and the
            // custom-name handler are never set up. The translated suffix assigned just above is
            // static on StyleBase, so it applies to every style, not only to this dialog's.
            if (UIMgr.IsSilent) return;

            //--------2019.09.24 リスト項目を番号形式のもの先頭5件に絞る------

            //リスト項目を全数
            List<string> validNumberTypes = EnumTranslator.GetEnumTexts<NumberType>();

            List<string> firstNumberTypes = new List<string>();

            List<int> mapforStyleProxy = new List<int>();

            // An enum text is kept when its position in the list from GetEnumTexts equals the
            // integer of one of the five members in _retainedNumberTypeSet, so the match relies on
            // those positions lining up with the enum values. The map lists the kept positions in
            // ascending order. For example, if the kept values were 0, 2 and 5, the map would be
            // [0, 2, 5], and the proxy's second choice would stand for enum value 2.
            for (int i = 0; i < validNumberTypes.Count; i++)
            {
                if (_retainedNumberTypeSet.Contains(i))
                {
                    firstNumberTypes.Add(validNumberTypes[i]);
                    mapforStyleProxy.Add(i);
                }
            }

            //同じ選択肢を保持するプロパティ
            StyleProxy.NumberTypeIndexMap = mapforStyleProxy.ToArray();

            //-------------------------------------------------------------------*

            StyleProxy.OnCustomStyleNameChanged += StyleProxyOnOnCustomStyleNameChanged;

            this.DataContext = this;
        }

        #region "custom style"

        /// <summary>
        /// These wrappers read and write the StyleProxy members directly and raise no change
        /// notification of their own.
        /// </summary>
        public bool IsNewCustomStyle
        { get => StyleProxy.IsNewCustomStyle; set => StyleProxy.IsNewCustomStyle = value; }

        public string CustomStyleName { get => StyleProxy.CustomStyleName; set => StyleProxy.CustomStyleName = value; }

        public bool CustomStyleNameError { get => StyleProxy.CustomStyleNameError; set => StyleProxy.CustomStyleNameError = value; }

        #endregion

        private void decimalbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            NumValidator.IntBoxPasting(sender, e, true);
        }

        /// <summary>
        /// A new custom style needs a name: with an empty name the handler returns and the dialog
        /// stays open. Otherwise the clone takes the name and is appended to CustomStyles. When
        /// ReplaceSourceStyle later matches it by that name and group, the entry is swapped for the
        /// same object.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (StyleProxy.IsNewCustomStyle)
            {
                if (string.IsNullOrEmpty(this.StyleProxy.CustomStyleName))
                    return;

                myStyle.Name = this.StyleProxy.CustomStyleName;
                FontSet.CustomStyles.Add(myStyle);
            }
            //カスタムスタイルを変更した時、
            //カスタムスタイルのボタンに表示を新しい名前に変更する必要があるから
            //FontSetに対して操作を行う
            else if (StyleProxy.IsRenameCustomStyle)
            {
                // Renaming runs before the write-back. The stored custom style is found by its old
                // name, then both it and the clone receive the new name, so ChangeStyle can match
                // it by the new name and swap in the edited clone. If the old name is not found,
                // the clone keeps its old name.
                var item = this.FontSet.CustomStyles.FirstOrDefault(x => x.Name == this.SelectedStyle.Name);
                if (item != null)
                {
                    item.Name = myStyle.Name = this.StyleProxy.CustomStyleName;
                }
            }


            // Called twice: once over the built-in styles with the table styles, and once over the
            // custom styles with no table list. In the second pass the shading call returns at
            // once because its list is null. ChangeStyle skips any clone whose type does not match
            // the list's element type.
            ReplaceSourceStyle(FontSet.Styles, FontSet.TableStyles);
            ReplaceSourceStyle(FontSet.CustomStyles);
            

            FontSet.ReplaceContinued();

            // Save runs before DialogResult is set to true, which closes the window. If Save
            // throws, DialogResult is never set and the dialog stays open.
            FontSetManager.Save(FontSet);
            this.DialogResult = true;



        }



        /// <summary>
        /// Tests, in order, the Table group, the List group with all bullet slots filled, the List
        /// group with all list slots filled, and Heading or Lines with all TOC slots filled;
        /// otherwise it writes only myStyle. The first matching branch wins, and slots outside it
        /// are ignored. For example, with group List, bullet2 null and list1 to list3 set, the list
        /// branch runs. If neither set of three slots is complete, myStyle is written instead. It
        /// always returns true.
        /// </summary>
        private bool ReplaceSourceStyle<T>(List<T> list, List<TableStyle> tableStyles = null) where T : StyleBase
        {

            if (_selectedTypeGroup == TypeGroup.Table)
            {
                ChangeStyle(list, _tableHeaderStyle);
                ChangeStyle(list, _tableSubHeaderStyle);
                ChangeStyle(list, _tableTextStyle);
                ChangeStyle(tableStyles, _tableShadingStyle);
            }
            else if (_selectedTypeGroup == TypeGroup.List && _bullet1Style != null && _bullet2Style != null && _bullet3Style != null)
            {
                ChangeStyle(list, _bullet1Style);
                ChangeStyle(list, _bullet2Style);
                ChangeStyle(list, _bullet3Style);
            }
            else if (_selectedTypeGroup == TypeGroup.List && _list1Style != null && _list2Style != null && _list3Style != null)
            {
                ChangeStyle(list, _list1Style);
                ChangeStyle(list, _list2Style);
                ChangeStyle(list, _list3Style);
            }
            else if ((_selectedTypeGroup == TypeGroup.Heading || _selectedTypeGroup == TypeGroup.Lines) &&
                _toc1Style != null && _toc2Style != null && _toc3Style != null && _toc4Style != null && _toc5Style != null && _tocTitleStyle != null)
            {
                ChangeStyle(list, _toc1Style);
                ChangeStyle(list, _toc2Style);
                ChangeStyle(list, _toc3Style);
                ChangeStyle(list, _toc4Style);
                ChangeStyle(list, _toc5Style);
                ChangeStyle(list, _tocTitleStyle);
            }
            else
            {
                ChangeStyle(list, myStyle);
            }

            return true;
        }

        /// <summary>
        /// listの中にある一致名のスタイルとStyleBaseを置き換える
        /// </summary>
        /// <param name="list"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        private bool ChangeStyle<T>(List<T> list, StyleBase style) where T : StyleBase
        {
            // Returns false with no change when no list is given, such as the table-style argument
            // in the custom-styles pass.
            if (list == null)
                return false;

            // The as-cast filters by the list's element type: a Style passed for a list of
            // TableStyle, or the reverse, yields null, and the call returns false with no change.
            var tStyle = style as T;

            if (tStyle == null)
                return false;

            //タイプ*名前*でまず探す
            var i = list.FindIndex(el => el.Name == tStyle.Name && el.Group == tStyle.Group);
            // A match needs both name and group to be equal. The entry is replaced by the clone
            // object itself; when nothing matches, no entry is added.
            if (i != -1)
            {
                list[i] = tStyle;
            }

            // When the block line is written back, its top border is copied to the continued block
            // line in the Body group, so both carry the same border. This lookup uses the Body
            // group, while the reverse copy below searches the Lines group.
            if (tStyle.Name == StyleNames.BlockLine)
            {
                //Text以外はアルファベットで管理されていないので、内容を検査し
                //Textの最初のブロック行と連続ブロック行の二カ所に同じブロック行を反映する

                int index = list.FindIndex(el => el.Name == StyleNames.BlockLineContinued && el.Group == TypeGroup.Body);
                if (index != -1)
                {
                    var dstStyle = list[index] as Style;
                    var srcStyle = list[i] as Style;

                    if (dstStyle != null && srcStyle != null)
                    {
                        dstStyle.TopBorder = srcStyle.TopBorder;
                    }
                }
            }
            // The continued block line passes its font, color and horizontal alignment on to the
            // block line and memo line. Borders are not passed on.
            if (tStyle.Name == StyleNames.BlockLineContinued)
            {
                // Both targets are looked up in the Lines group. A target that is not found gives
                // -1, which SetTextSettigs treats as nothing to copy.
                int tIndex = list.FindIndex(el => el.Name == StyleNames.BlockLine && el.Group == TypeGroup.Lines);
                int mIndex = list.FindIndex(el => el.Name == StyleNames.MemoLine && el.Group == TypeGroup.Lines);



                SetTextSettigs<T>(list, i, tIndex);
                SetTextSettigs<T>(list, i, mIndex);
            }

            return true;
        }

        /// <summary>
        /// Copies font, color and horizontal alignment from list[index] to list[dstIndex] when the
        /// destination index is not -1 and both entries are Style. Every other setting of the
        /// destination, borders included, stays as it was.
        /// </summary>
        private void SetTextSettigs<T>(List<T> list, int index, int dstIndex) where T : StyleBase
        {
            if (dstIndex != -1)
            {
                var dstStyle = list[dstIndex] as Style;
                var srcStyle = list[index] as Style;

                if (dstStyle != null && srcStyle != null)
                {
                    //フォント
                    dstStyle.Font = srcStyle.Font;
                    //色
                    dstStyle.Color = srcStyle.Color;

                    //揃え(枠線は上の行で設定)
                    dstStyle.Paragraph.HorizontalAlign = srcStyle.Paragraph.HorizontalAlign;
                }
            }
        }


        /// <summary>
        /// Setting DialogResult to false closes the dialog with no write-back and no save. The
        /// default colors filled in by the table-shading and list setters remain on the caller's
        /// objects.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }



        /// <summary>
        /// ReadOnly is checked here, so every editing panel listed below is locked only if the flag
        /// was set before the window loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ReadOnly)
            {
                ControlDisabler.MakeReadonly(BasicControls);
                ControlDisabler.MakeReadonly(TableControls);
                ControlDisabler.MakeReadonly(BulletControl);
                ControlDisabler.MakeReadonly(NuberedControl);
                ControlDisabler.MakeReadonly(HeaderFooterControl);
                ControlDisabler.MakeReadonly(TocControl);
                ControlDisabler.MakeReadonly(BlockLineControl);
            }

            //2019/12/26 表領域の色設定ラジオボタン-----------*
            rdoNoHeaderColor.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();
            // UpdateTarget makes each shading radio button re-read IsChecked from its bound source
            // at load time, so the buttons show the source values current when the window appears.
            rdoHeaderColorSelected.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();

            rdoNoSubHeaderColor.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();
            rdoSubHeaderColorSelected.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();

            rdoNoContentColor.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();
            rdoContentColorSelected.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty)
                        .UpdateTarget();
            //------------------------------------------------*

            SetTranslation();
            
           
           

        }

        /// <summary>
        /// Each label and tab header takes the translated text for its key, with the English text
        /// as the fallback argument. Because this runs on Loaded, it overwrites any text set in the
        /// XAML.
        /// </summary>
        private void SetTranslation()
        {
            //表領域の塗りつぶしの見出し項目
            { 
                txtBlockHeaderCells.Text = TranslationHelper.GetTranslation("Controls.StyleDetail2020.txtBlockHeaderCells", "Header Cells");
                txtBlockSubHeaderCells.Text = TranslationHelper.GetTranslation("Controls.StyleDetail2020.txtBlockSubHeaderCells", "Subheader Cells");
                txtBlockContentCells.Text = TranslationHelper.GetTranslation("Controls.StyleDetail2020.txtBlockContentCells", "Content Cells");
            }

            //表領域の見出し項目
            {
                tabShading.Header = TranslationHelper.GetTranslation("Controls.StyleDetail2020.tabShading","Shading");
                tabBorder.Header = TranslationHelper.GetTranslation("Controls.StyleDetail.tabBorder","Borders");
                tabText.Header = TranslationHelper.GetTranslation("Controls.StyleDetail2020.tabText", "Text");

                txtBlockTableHeader.Header = TranslationHelper.GetTranslation("Controls.StyleDetail2020.txtBlockTableHeader", "Table Header");
                txtBlockTableText.Header = TranslationHelper.GetTranslation("Controls.StyleDetail2020.txtBlockTableText", "Table Text");
                lblOuterBorder.Text = TranslationHelper.GetTranslation("Controls.StyleDetail2020.lblOuterBorder", "Outer Border");
                lblInnerBorder.Text = TranslationHelper.GetTranslation("Controls.StyleDetail2020.lblInnerBorder", "Inner Border");
            }
        }


        private void ColorPicker_OnSelectedColorChanged(object sender, RoutedEventArgs e)
        {
            
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed;
        /// TableShadingSelectedStyle passes an explicit name instead.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fixes a TabControl's size to the largest tab, so switching tabs later does not resize
        /// the dialog.
        /// </summary>
        private void MakeTabControlInFixSize(TabControl tabControl)
        {

            var targetHeight = new List<double>();
            var targetWidth = new List<double>();

            int currentIndex = tabControl.SelectedIndex;
            int count = tabControl.Items.Count;

            // Selecting each tab and calling UpdateLayout forces a layout pass, so ActualHeight
            // and ActualWidth reflect that tab's content when they are recorded.
            for (int i = count - 1; i >= 0; i--)
            {
                //一時的に該当インデックスに変更
                tabControl.SetCurrentValue(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, i);
                tabControl.UpdateLayout();

                //高さを記録
                targetHeight.Add(tabControl.ActualHeight);
                targetWidth.Add(tabControl.ActualWidth);
            }
            //Index復帰
            tabControl.SetCurrentValue(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, currentIndex);

            // For example, tabs measuring 200, 350 and 300 pixels high give a height of 350; the
            // width is taken the same way from its own list.
            var height = targetHeight.Max();
            var width = targetWidth.Max();

            tabControl.Height = height;
            tabControl.Width = width;
        }

        /// <summary>
        /// Runs for each TabControl whose Loaded event is wired here; the cast requires the sender
        /// to be a TabControl.
        /// </summary>
        private void TabControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            var tabControl = (TabControl)sender;
            MakeTabControlInFixSize(tabControl);
        }

        /// <summary>
        /// Sets the proxy's error flag and tooltip as the custom name changes. An empty name and a
        /// name already used by a custom style are both errors; any other name clears the flag.
        /// </summary>
        private void StyleProxyOnOnCustomStyleNameChanged(CustomStyleNameEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Name))
            {
                this.StyleProxy.CustomStyleNameError = true;
                this.StyleProxy.CustomStyleNameToolTip = TranslationHelper.GetTranslation("Controls.StyleDetail2020.tltipEmptyStyleName", "Please specify custom style name");
            }
            else
            {
                // Without a FontSet or a custom-style list, the handler returns early and leaves
                // the error flag as it was.
                if (this.FontSet?.CustomStyles == null)
                    return;

                // Name comparison uses string equality, so it is case-sensitive: if "Body" exists,
                // "body" is accepted.
                bool isExistStyleName = this.FontSet.CustomStyles.Any(x => x.Name == e.Name);
                if (isExistStyleName)
                {
                    this.StyleProxy.CustomStyleNameError = isExistStyleName;
                    this.StyleProxy.CustomStyleNameToolTip = TranslationHelper.GetTranslation("Controls.StyleDetail2020.tltipIsExistStyleName", "Style already exists with the specified name");
                }
                else
                this.StyleProxy.CustomStyleNameError = false;
            }
        }

        #region "Remove custom style"
        /// <summary>
        /// Looks up the custom style by the selected style's name and does nothing if none matches.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var item = this.FontSet.CustomStyles.FirstOrDefault(x => x.Name == this.SelectedStyle.Name);
            if (item == null)
                return;

            this.FontSet.CustomStyles.Remove(item);
            // The removal is saved immediately, without waiting for OK. The window then closes
            // without DialogResult being set.
            this.FontSetManager.Save(FontSet);
            OnStyleRemoved?.Invoke(new StyleRemovedEventArgs(this.SelectedStyle.Name, TypeGroup.Custom));
            Close();
        }
        #endregion

        #region "Rename custom style"

        /// <summary>
        /// Fills the name box with the current name and sets the rename flag. btnOk_Click acts on
        /// that flag only when IsNewCustomStyle is false.
        /// </summary>
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            //Renameする場合、CustomStyleNameにその言葉が入る
            StyleProxy.CustomStyleName = this.SelectedStyle.Name;
            StyleProxy.IsRenameCustomStyle = true;
        }
        #endregion
    }
}
