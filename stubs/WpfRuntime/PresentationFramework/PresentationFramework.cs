// Run-time stand-in for WPF's PresentationFramework under Mono, which has no WPF (see stubs/WpfRuntime/PresentationCore):
// the types and members that the product's code names. No one is at the screen: a window or a file dialog closes
// unanswered (ShowDialog answers false), a message box gets the answer that dismisses it, XAML is not loaded, so a
// window's named parts stay unset, controls keep what is set on them and raise no event. A collection view shows its
// source as it is; a list's view adds to and removes from that list.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

[assembly: AssemblyVersion("4.0.0.0")]

namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        /// <summary>No one picks a file here: the dialog closes unanswered.</summary>
        public bool? ShowDialog() => false;

        public bool? ShowDialog(System.Windows.Window owner) => false;
    }

    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; } = string.Empty;
        public bool CheckPathExists { get; set; } = true;
        public string Filter { get; set; }
        public int FilterIndex { get; set; } = 1;
    }

    public sealed class OpenFileDialog : FileDialog
    {
        public bool Multiselect { get; set; }
    }

    public sealed class SaveFileDialog : FileDialog { }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static readonly System.Windows.DependencyProperty IsInDesignModeProperty = System.Windows.DependencyProperty.RegisterAttached("IsInDesignMode", typeof(bool), typeof(DesignerProperties), new System.Windows.PropertyMetadata(false));

        public static bool GetIsInDesignMode(System.Windows.DependencyObject element) => (bool)element.GetValue(IsInDesignModeProperty);
    }
}

namespace System.Windows
{
    public enum HorizontalAlignment { Right = 2 }
    public enum VerticalAlignment { Center = 1 }
    public enum ResizeMode { NoResize }
    public enum WindowStartupLocation { CenterScreen = 1, CenterOwner = 2 }
    public enum MessageBoxButton { OK = 0, YesNo = 4 }
    public enum MessageBoxResult { OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageBoxImage { Error = 16, Question = 32, Exclamation = 48, Warning = 48, Information = 64 }

    [Flags]
    public enum FrameworkPropertyMetadataOptions { BindsTwoWayByDefault = 256 }

    public struct Thickness
    {
        public Thickness(double uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public static class Application
    {
        /// <summary>XAML is not loaded here: the component keeps what its code sets.</summary>
        public static void LoadComponent(object component, Uri resourceLocator) { }
    }

    public static class MessageBox
    {
        /// <summary>No one answers: the box gets the answer that dismisses it (OK, Cancel, or No).</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => button == MessageBoxButton.OK ? MessageBoxResult.OK : button == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => Show(messageBoxText, caption, button, icon);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
            => Show(messageBoxText, caption, button, default);
    }

    public static class SystemColors
    {
        public static Color ControlColor => Color.FromArgb(255, 0xF0, 0xF0, 0xF0);
    }

    public static class SystemParameters
    {
        public static double MinimumHorizontalDragDistance => 4.0;
        public static double MinimumVerticalDragDistance => 4.0;
    }

    public class FrameworkPropertyMetadata : PropertyMetadata
    {
        public FrameworkPropertyMetadata(object defaultValue) : base(defaultValue) { }
        public FrameworkPropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : base(defaultValue, propertyChangedCallback) { }
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags) : base(defaultValue) { }
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback) : base(defaultValue, propertyChangedCallback) { }
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback) : base(defaultValue, propertyChangedCallback, coerceValueCallback) { }
    }

    /// <summary>Resources come from XAML, which is not loaded here.</summary>
    public class ResourceDictionary
    {
        public object this[object key] => null;
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// Always 0, because no layout pass runs here; WPF gives 0 only until the element has been
        /// measured and arranged.
        /// </summary>
        public double ActualWidth => 0;
        public double ActualHeight => 0;
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public object ToolTip { get; set; }
        public object DataContext { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ContextMenu ContextMenu { get; set; }
        public DependencyObject TemplatedParent => null;
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event EventHandler<DataTransferEventArgs> SourceUpdated;

        /// <summary>Named parts come from XAML, which is not loaded here.</summary>
        public object FindName(string name) => null;

        /// <summary>
        /// Always null, which matches SetBinding binding nothing; WPF returns the live expression
        /// once a binding is set.
        /// </summary>
        public BindingExpression GetBindingExpression(DependencyProperty dp) => null;

        public BindingExpressionBase SetBinding(DependencyProperty dp, BindingBase binding) => BindingOperations.SetBinding(this, dp, binding);

        public void BringIntoView() { }
    }

    public class FrameworkContentElement : DependencyObject
    {
        public string Name { get; set; } = string.Empty;
    }

    public abstract class FrameworkTemplate
    {
        public object FindName(string name, FrameworkElement templatedParent) => null;
    }

    public class DataTemplate : FrameworkTemplate { }

    public abstract class SetterBase { }

    public class Setter : SetterBase
    {
        public Setter(DependencyProperty property, object value) { }
    }

    public class EventSetter : SetterBase
    {
        public RoutedEvent Event { get; set; }
        public Delegate Handler { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase> { }

    public class Style
    {
        public Style(Type targetType) { }

        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue, RoutedEvent routedEvent) : base(routedEvent) { }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class Window : ContentControl
    {
        public string Title { get; set; }
        /// <summary>
        /// Stored only; WPF closes the window when this is set and throws if the window was not
        /// opened by ShowDialog.
        /// </summary>
        public bool? DialogResult { get; set; }
        public Window Owner { get; set; }
        public ResizeMode ResizeMode { get; set; }
        public bool ShowInTaskbar { get; set; } = true;
        public SizeToContent SizeToContent { get; set; }
        public bool Topmost { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }

        public event EventHandler Closed;
        public event CancelEventHandler Closing;

        /// <summary>No one is at the screen: the window is never shown and answers as closed unanswered.</summary>
        public bool? ShowDialog() => false;

        public void Show() { }

        /// <summary>
        /// Does nothing, so Closing, OnClosing and Closed never run; WPF's Close raises Closing,
        /// which can cancel, and then Closed.
        /// </summary>
        public void Close() { }

        protected virtual void OnClosing(CancelEventArgs e) { }
    }
}

namespace System.Windows.Interop
{
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window) { }

        /// <summary>A window that is never shown has no handle.</summary>
        public IntPtr Handle => IntPtr.Zero;
        public IntPtr Owner { get; set; }
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}

namespace System.Windows.Navigation
{
    public class RequestNavigateEventArgs : RoutedEventArgs
    {
        public Uri Uri { get; }
    }

    public delegate void RequestNavigateEventHandler(object sender, RequestNavigateEventArgs e);
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public sealed class Rectangle : Shape { }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : FrameworkContentElement { }

    public abstract class Inline : TextElement { }

    public class TextElementCollection<TextElementType> : Collection<TextElementType> where TextElementType : TextElement { }

    public class InlineCollection : TextElementCollection<Inline>
    {
        public void Add(string text) => Add(new Run(text));
    }

    public class Run : Inline
    {
        public Run(string text) { Text = text; }

        public string Text { get; set; }
    }

    public class Span : Inline
    {
        public Span() { }
        public Span(Inline childInline) { Inlines.Add(childInline); }

        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    public class Hyperlink : Span
    {
        public Hyperlink() { }
        public Hyperlink(Inline childInline) : base(childInline) { }

        public Uri NavigateUri { get; set; }

        public event RoutedEventHandler Click;
        public event Navigation.RequestNavigateEventHandler RequestNavigate;
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase { }

    public class Binding : BindingBase
    {
        public static readonly object DoNothing = new object();

        public Binding(string path) { }

        public BindingMode Mode { get; set; }
        public object Source { get; set; }
    }

    public abstract class BindingExpressionBase
    {
        public void UpdateTarget() { }
    }

    public sealed class BindingExpression : BindingExpressionBase { }

    /// <summary>No binding engine runs here: nothing is bound.</summary>
    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding) => null;
    }

    public class DataTransferEventArgs : RoutedEventArgs { }

    /// <summary>A view over a collection: its items as they are, none of them current.</summary>
    public class CollectionView : ICollectionView
    {
        public CollectionView(IEnumerable collection) { SourceCollection = collection; }

        public IEnumerable SourceCollection { get; }

        /// <summary>
        /// Counts every item in the source and ignores Filter, and so do Contains and enumeration;
        /// WPF's CollectionView applies Filter to all three.
        /// </summary>
        public int Count => SourceCollection.Cast<object>().Count();

        public bool IsEmpty => Count == 0;

        public Predicate<object> Filter { get; set; }

        public bool CanFilter => true;
        public bool CanGroup => false;
        public bool CanSort => false;
        public CultureInfo Culture { get; set; }
        public ObservableCollection<GroupDescription> GroupDescriptions => null;
        public ReadOnlyObservableCollection<object> Groups => null;
        public SortDescriptionCollection SortDescriptions => SortDescriptionCollection.Empty;
        public object CurrentItem => null;
        public int CurrentPosition => -1;
        public bool IsCurrentAfterLast => false;
        public bool IsCurrentBeforeFirst => true;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentChanged;
        public event CurrentChangingEventHandler CurrentChanging;

        public IEnumerator GetEnumerator() => SourceCollection.GetEnumerator();

        public bool Contains(object item) => SourceCollection.Cast<object>().Contains(item);

        /// <summary>
        /// Does nothing and raises no CollectionChanged; WPF's Refresh re-applies the filter and
        /// raises a Reset change.
        /// </summary>
        public void Refresh() { }

        /// <summary>
        /// Returns null where WPF returns a disposable token; a using block over it still works,
        /// since C# skips disposing a null.
        /// </summary>
        public IDisposable DeferRefresh() => null;

        /// <summary>
        /// These all return false and leave CurrentItem null at position -1; WPF's view tracks and
        /// moves a current item.
        /// </summary>
        public bool MoveCurrentTo(object item) => false;
        public bool MoveCurrentToFirst() => false;
        public bool MoveCurrentToLast() => false;
        public bool MoveCurrentToNext() => false;
        public bool MoveCurrentToPrevious() => false;
        public bool MoveCurrentToPosition(int position) => false;
    }

    /// <summary>A view over a list, which adds to and removes from that list.</summary>
    public class ListCollectionView : CollectionView
    {
        public ListCollectionView(IList list) : base(list) { }

        private IList List => (IList)SourceCollection;

        public object AddNewItem(object newItem)
        {
            List.Add(newItem);
            return newItem;
        }

        public void CommitNew() { }

        public void Remove(object item) => List.Remove(item);
    }

    public static class CollectionViewSource
    {
        /// <summary>
        /// Builds a new plain CollectionView on every call, so a Filter set on one call's view is
        /// lost on the next call. WPF returns one shared default view per source, and a
        /// ListCollectionView for an IList. A source that is not IEnumerable throws here on the
        /// cast.
        /// </summary>
        public static ICollectionView GetDefaultView(object source) => source == null ? null : new CollectionView((IEnumerable)source);
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Horizontal, Vertical }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum DataGridLengthUnitType { Star = 4 }
    public enum DataGridGridLinesVisibility { All, None = 2 }

    public class Control : FrameworkElement
    {
        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("MouseDoubleClick", RoutingStrategy.Direct, typeof(MouseButtonEventHandler), typeof(Control));

        public ControlTemplate Template { get; set; }
        public Brush Background { get; set; }
        public FontFamily FontFamily { get; set; }
        public Thickness Padding { get; set; }

        public event MouseButtonEventHandler MouseDoubleClick;
    }

    public class ControlTemplate : FrameworkTemplate { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ContentPresenter : FrameworkElement { }

    public class UserControl : ContentControl { }

    public class Label : ContentControl { }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        /// <summary>
        /// Stores the offset at once and unclamped; WPF applies it on the next layout and keeps it
        /// within 0 to ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
    }

    public class HeaderedContentControl : ContentControl
    {
        public object Header { get; set; }
    }

    public class GroupBox : HeaderedContentControl { }

    public class TabItem : HeaderedContentControl
    {
        /// <summary>
        /// Get-only and always false; in WPF it is settable and follows the owning TabControl's
        /// selection.
        /// </summary>
        public bool IsSelected { get; }
    }

    public class Button : Primitives.ButtonBase
    {
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
    }

    public class CheckBox : Primitives.ToggleButton { }

    public class RadioButton : Primitives.ToggleButton { }

    public class Decorator : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    public class Border : Decorator
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
    }

    public class UIElementCollection : List<UIElement>
    {
        public new int Add(UIElement element)
        {
            base.Add(element);
            return Count - 1;
        }
    }

    public abstract class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; } = Orientation.Vertical;
    }

    public class Grid : Panel { }

    public class Canvas : Panel { }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), new PropertyMetadata(default(Thickness)));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        public string Text { get; set; } = string.Empty;
        public InlineCollection Inlines { get; } = new InlineCollection();
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Primitives.TextBoxBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value ?? string.Empty);
        }

        /// <summary>
        /// Both are always 0, since no text is ever selected here; SelectAll below changes nothing.
        /// </summary>
        public int SelectionStart { get; }
        public int SelectionLength { get; }
    }

    public sealed class PasswordBox : Control
    {
        public string Password { get; set; } = string.Empty;
    }

    public class DatePickerDateValidationErrorEventArgs : EventArgs { }

    public class DatePicker : Control
    {
        public event EventHandler<DatePickerDateValidationErrorEventArgs> DateValidationError;
    }

    public class MediaElement : FrameworkElement
    {
        public Uri Source { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>The items added to an <see cref="ItemsControl"/>.</summary>
    public sealed class ItemCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        internal ItemCollection() { }

        public object this[int index] => _items[index];

        /// <summary>
        /// Adds even while ItemsSource is set, and the two stay independent; WPF throws when Items
        /// is changed while ItemsSource is in use.
        /// </summary>
        public int Add(object newItem)
        {
            _items.Add(newItem);
            return _items.Count - 1;
        }

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void Clear() => _items.Clear();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>Containers are made by layout, which doesn't run here.</summary>
    public sealed class ItemContainerGenerator
    {
        public DependencyObject ContainerFromItem(object item) => null;
    }

    public class ItemsControl : Control
    {
        public ItemCollection Items { get; } = new ItemCollection();
        public IEnumerable ItemsSource { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();
        public string DisplayMemberPath { get; set; }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public object Header { get; set; }
    }

    public class DataTemplateSelector
    {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container) => null;
    }

    public class ContextMenu : ItemsControl
    {
        public bool IsOpen { get; set; }
        public UIElement PlacementTarget { get; set; }
    }

    public class Menu : ItemsControl { }

    public class MenuItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MenuItem));

        public event RoutedEventHandler Click;
    }

    public class TreeView : ItemsControl
    {
        /// <summary>
        /// Always null; WPF reports the selected item and raises SelectedItemChanged when it
        /// changes.
        /// </summary>
        public object SelectedItem { get; }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeViewItem));

        public bool IsSelected { get; }
        public bool IsExpanded { get; set; }
    }

    public class ListBoxItem : ContentControl
    {
        public bool IsSelected { get; set; }
    }

    public class ComboBoxItem : ListBoxItem { }

    public class ListBox : Primitives.Selector
    {
        /// <summary>
        /// A plain list not linked to SelectedItem or SelectedIndex; in WPF these three stay in
        /// step.
        /// </summary>
        public IList SelectedItems { get; } = new List<object>();
        public SelectionMode SelectionMode { get; set; }

        public void ScrollIntoView(object item) { }
    }

    public class ListView : ListBox { }

    public class TabControl : Primitives.Selector { }

    public class ComboBox : Primitives.Selector
    {
        public string Text { get; set; } = string.Empty;

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;
    }

    public struct DataGridLength
    {
        public DataGridLength(double pixels) { }
        public DataGridLength(double value, DataGridLengthUnitType type) { }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs { }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }
        public Visibility Visibility { get; set; }
        public DataGridLength Width { get; set; }
    }

    public abstract class DataGridBoundColumn : DataGridColumn
    {
        public BindingBase Binding { get; set; }
        public Style ElementStyle { get; set; }
    }

    public class DataGridTextColumn : DataGridBoundColumn { }

    public class DataGridComboBoxColumn : DataGridColumn
    {
        public IEnumerable ItemsSource { get; set; }
    }

    public class DataGridTemplateColumn : DataGridColumn { }

    public class DataGrid : Primitives.Selector
    {
        public double ColumnHeaderHeight { get; set; } = double.NaN;
        public double RowHeight { get; set; } = double.NaN;
        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public DataGridGridLinesVisibility GridLinesVisibility { get; set; }

        public event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;

        public void ScrollIntoView(object item) { }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        /// <summary>
        /// Get-only and always null; WPF's is settable and usually set from XAML.
        /// </summary>
        public object CommandParameter { get; }

        public event RoutedEventHandler Click;
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
    }

    public abstract class TextBoxBase : Control
    {
        public bool IsReadOnly { get; set; }

        public event TextChangedEventHandler TextChanged;

        public void SelectAll() { }
    }

    public sealed class DatePickerTextBox : TextBox { }

    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Stored apart from SelectedIndex, and setting either raises no SelectionChanged; WPF
        /// keeps SelectedItem, SelectedIndex and the selection in step.
        /// </summary>
        public object SelectedItem { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { }
    }

    public class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false));

        public UIElement Child { get; set; }
        public UIElement PlacementTarget { get; set; }
        public bool StaysOpen { get; set; } = true;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public event EventHandler Closed;
    }
}
