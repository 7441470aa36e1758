// Run-time stand-in for WPF's PresentationFramework under Mono, which has no WPF (see stubs/WpfRuntime/PresentationCore):
// the types and members that the product's code names. No one is at the screen: a window or a file dialog closes
// unanswered (ShowDialog answers false), a message box gets the answer that dismisses it, XAML is not loaded, so a
// window's named parts stay unset, and controls keep what is set on them. Collection views filter their source.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum ResizeMode { NoResize, CanMinimize, CanResize, CanResizeWithGrip }
    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }

    [Flags]
    public enum FrameworkPropertyMetadataOptions { None = 0, AffectsMeasure = 1, AffectsArrange = 2, AffectsParentMeasure = 4, AffectsParentArrange = 8, AffectsRender = 16, Inherits = 32, OverridesInheritanceBehavior = 64, NotDataBindable = 128, BindsTwoWayByDefault = 256, Journal = 1024, SubPropertiesDoNotAffectRender = 2048 }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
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
            => Show(messageBoxText, caption, button, MessageBoxImage.None);
    }

    public static class SystemColors
    {
        public static Color ControlColor => Color.FromRgb(0xF0, 0xF0, 0xF0);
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
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags) : base(defaultValue) { Options = flags; }
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback) : base(defaultValue, propertyChangedCallback) { Options = flags; }
        public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback) : base(defaultValue, propertyChangedCallback, coerceValueCallback) { Options = flags; }

        internal FrameworkPropertyMetadataOptions Options { get; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public class FrameworkElement : UIElement
    {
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
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public ContextMenu ContextMenu { get; set; }
        public DependencyObject TemplatedParent => null;
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event EventHandler<DataTransferEventArgs> SourceUpdated;

        /// <summary>Named parts come from XAML, which is not loaded here.</summary>
        public object FindName(string name) => null;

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
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }

        public DependencyProperty Property { get; }
        public object Value { get; }
    }

    public class EventSetter : SetterBase
    {
        public RoutedEvent Event { get; set; }
        public Delegate Handler { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase> { }

    public class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue, RoutedEvent routedEvent) : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class Window : ContentControl
    {
        public string Title { get; set; }
        public bool? DialogResult { get; set; }
        public Window Owner { get; set; }
        public ResizeMode ResizeMode { get; set; } = ResizeMode.CanResize;
        public bool ShowInTaskbar { get; set; } = true;
        public SizeToContent SizeToContent { get; set; }
        public bool Topmost { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }

        public event EventHandler Closed;
        public event CancelEventHandler Closing;

        /// <summary>No one is at the screen: the window is never shown and answers as closed unanswered.</summary>
        public bool? ShowDialog() => false;

        public void Show() { }

        public void Close() { }

        protected virtual void OnClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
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
        public Uri Uri { get; set; }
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
    public enum BindingMode { TwoWay, OneWay, OneTime, OneWayToSource, Default }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase { }

    public class Binding : BindingBase
    {
        public static readonly object DoNothing = new object();

        public Binding(string path) { Path = path; }

        public string Path { get; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
    }

    /// <summary>No binding engine runs here: an expression only remembers what it binds.</summary>
    public abstract class BindingExpressionBase
    {
        public void UpdateTarget() { }
    }

    public sealed class BindingExpression : BindingExpressionBase
    {
        internal BindingExpression(DependencyObject target, DependencyProperty property, BindingBase binding)
        {
            Target = target;
            Property = property;
            Binding = binding;
        }

        internal DependencyObject Target { get; }
        internal DependencyProperty Property { get; }
        internal BindingBase Binding { get; }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding) => new BindingExpression(target, dp, binding);
    }

    public class DataTransferEventArgs : RoutedEventArgs { }

    /// <summary>A view over a collection: its items, less those that <see cref="Filter"/> refuses.</summary>
    public class CollectionView : ICollectionView
    {
        private Predicate<object> _filter;

        public CollectionView(IEnumerable collection)
        {
            SourceCollection = collection;
            if (collection is INotifyCollectionChanged changing)
                changing.CollectionChanged += (s, e) => Refresh();
        }

        public IEnumerable SourceCollection { get; }

        public int Count => Items.Count();

        public bool IsEmpty => !Items.Any();

        public Predicate<object> Filter
        {
            get => _filter;
            set { _filter = value; Refresh(); }
        }

        public bool CanFilter => true;
        public bool CanGroup => false;
        public bool CanSort => false;
        public CultureInfo Culture { get; set; }
        public ObservableCollection<GroupDescription> GroupDescriptions => null;
        public ReadOnlyObservableCollection<object> Groups => null;
        public SortDescriptionCollection SortDescriptions => SortDescriptionCollection.Empty;
        public object CurrentItem => Items.ElementAtOrDefault(CurrentPosition);
        public int CurrentPosition { get; private set; }
        public bool IsCurrentAfterLast => CurrentPosition >= Count;
        public bool IsCurrentBeforeFirst => CurrentPosition < 0;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentChanged;
        public event CurrentChangingEventHandler CurrentChanging;

        private IEnumerable<object> Items => SourceCollection.Cast<object>().Where(item => _filter == null || _filter(item));

        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public bool Contains(object item) => Items.Contains(item);

        public void Refresh() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        public IDisposable DeferRefresh() => new Deferral(this);

        public bool MoveCurrentTo(object item) => MoveCurrentToPosition(Items.ToList().IndexOf(item));
        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);
        public bool MoveCurrentToLast() => MoveCurrentToPosition(Count - 1);
        public bool MoveCurrentToNext() => MoveCurrentToPosition(CurrentPosition + 1);
        public bool MoveCurrentToPrevious() => MoveCurrentToPosition(CurrentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            CurrentPosition = position;
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return position >= 0 && position < Count;
        }

        private sealed class Deferral : IDisposable
        {
            private readonly CollectionView _view;

            public Deferral(CollectionView view) { _view = view; }

            public void Dispose() => _view.Refresh();
        }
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
        private static readonly ConditionalWeakTable<object, ICollectionView> Views = new ConditionalWeakTable<object, ICollectionView>();

        public static ICollectionView GetDefaultView(object source)
            => source == null ? null : Views.GetValue(source, s => s is IList list ? new ListCollectionView(list) : new CollectionView((IEnumerable)s));
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Horizontal, Vertical }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum DataGridLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }
    public enum DataGridGridLinesVisibility { All, Horizontal, None, Vertical }

    public class Control : FrameworkElement
    {
        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("MouseDoubleClick", RoutingStrategy.Direct, typeof(MouseButtonEventHandler), typeof(Control));

        public ControlTemplate Template { get; set; }
        public Brush Background { get; set; }
        public FontFamily FontFamily { get; set; }
        public Thickness Padding { get; set; }

        public event MouseButtonEventHandler MouseDoubleClick
        {
            add => AddHandler(MouseDoubleClickEvent, value);
            remove => RemoveHandler(MouseDoubleClickEvent, value);
        }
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

        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
    }

    public class HeaderedContentControl : ContentControl
    {
        public object Header { get; set; }
    }

    public class GroupBox : HeaderedContentControl { }

    public class TabItem : HeaderedContentControl
    {
        public bool IsSelected { get; set; }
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
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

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

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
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

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(RoutedEvent id, IList removedItems, IList addedItems) : base(id)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; }
        public IList AddedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>The items of an <see cref="ItemsControl"/>: its own, or those of its items source.</summary>
    public sealed class ItemCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();
        private readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner) { _owner = owner; }

        private IList<object> Items => _owner.ItemsSource == null ? (IList<object>)_items : _owner.ItemsSource.Cast<object>().ToList();

        public int Count => Items.Count;

        public object this[int index] => Items[index];

        public int Add(object newItem)
        {
            _items.Add(newItem);
            return _items.Count - 1;
        }

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void Clear() => _items.Clear();

        public int IndexOf(object item) => Items.IndexOf(item);

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    /// <summary>Containers are made by layout, which doesn't run here.</summary>
    public sealed class ItemContainerGenerator
    {
        public DependencyObject ContainerFromItem(object item) => null;
    }

    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; }
        public IEnumerable ItemsSource { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();
        public string DisplayMemberPath { get; set; }
        public bool IsTextSearchEnabled { get; set; }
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

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }
    }

    public class TreeView : ItemsControl
    {
        public object SelectedItem { get; internal set; }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeViewItem));

        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }
    }

    public class ListBoxItem : ContentControl
    {
        public bool IsSelected { get; set; }
    }

    public class ComboBoxItem : ListBoxItem { }

    public class ListBox : Primitives.Selector
    {
        public IList SelectedItems { get; } = new List<object>();
        public SelectionMode SelectionMode { get; set; }

        public void ScrollIntoView(object item) { }
    }

    public class ListView : ListBox { }

    public class TabControl : Primitives.Selector { }

    public class ComboBox : Primitives.Selector
    {
        public string Text { get; set; } = string.Empty;
        public bool IsEditable { get; set; }
        public bool IsReadOnly { get; set; }

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;
    }

    public struct DataGridLength
    {
        public DataGridLength(double pixels) : this(pixels, DataGridLengthUnitType.Pixel) { }
        public DataGridLength(double value, DataGridLengthUnitType type) { Value = value; UnitType = type; }

        public double Value { get; }
        public DataGridLengthUnitType UnitType { get; }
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
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonBase));

        public object CommandParameter { get; set; }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }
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
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(Selector));

        private object _selectedItem;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => Select(value >= 0 && value < Items.Count ? Items[value] : null);
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set => Select(value);
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        private void Select(object item)
        {
            var index = item == null ? -1 : Items.IndexOf(item);
            var old = _selectedItem;
            _selectedItem = index < 0 ? null : item;
            SetValue(SelectedIndexProperty, index);
            if (!Equals(old, _selectedItem))
                OnSelectionChanged(new SelectionChangedEventArgs(SelectionChangedEvent, old == null ? new object[0] : new[] { old }, _selectedItem == null ? new object[0] : new[] { _selectedItem }));
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) => RaiseEvent(e);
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
