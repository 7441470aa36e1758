// Run-time stand-in for WPF's PresentationCore under Mono, which has no WPF. The parts compile against the real WPF
// reference assemblies; this assembly, with PresentationFramework and WindowsFormsIntegration beside it, is copied only
// into the output of the tests and of examples/WordHost, so that the add-in's code that names WPF types loads and runs.
// It holds the types and members that the product's code names, nothing is drawn and no one is at the screen:
// properties keep their values, routed events reach the handlers added on the element itself, input and layout do
// nothing, and images keep their bytes undecoded.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
    public enum SizeToContent { Manual, Width, Height, WidthAndHeight }
    public enum TextAlignment { Left, Right, Center, Justify }
    public enum TextWrapping { WrapWithOverflow, NoWrap, Wrap }
    public enum RoutingStrategy { Tunnel, Bubble, Direct }

    [Flags]
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = unchecked((int)0x80000000), All = unchecked((int)0x80000003) }

    public struct FontStyle
    {
        private readonly int _style;
        internal FontStyle(int style) { _style = style; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal => new FontStyle(0);
        public static FontStyle Italic => new FontStyle(2);
    }

    public struct FontWeight
    {
        private readonly int _weight;
        internal FontWeight(int weight) { _weight = weight; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight(400);
        public static FontWeight Bold => new FontWeight(700);
    }

    public class TextDecorationCollection : List<object> { }

    public static class TextDecorations
    {
        public static TextDecorationCollection Underline { get; } = new TextDecorationCollection();
    }

    public interface IInputElement { }

    public interface IDataObject
    {
        object GetData(Type format);
        bool GetDataPresent(Type format);
    }

    public sealed class DataObject : IDataObject
    {
        public static readonly RoutedEvent PastingEvent = EventManager.RegisterRoutedEvent("Pasting", RoutingStrategy.Bubble, typeof(DataObjectPastingEventHandler), typeof(DataObject));
        private readonly object _data;

        public DataObject(object data) { _data = data; }

        public object GetData(Type format) => format.IsInstanceOfType(_data) ? _data : null;

        public bool GetDataPresent(Type format) => format.IsInstanceOfType(_data);
    }

    public abstract class DataObjectEventArgs : RoutedEventArgs
    {
        public bool CommandCancelled { get; private set; }

        public void CancelCommand() { CommandCancelled = true; }
    }

    public sealed class DataObjectPastingEventArgs : DataObjectEventArgs
    {
        public IDataObject DataObject { get; set; }
    }

    public delegate void DataObjectPastingEventHandler(object sender, DataObjectPastingEventArgs e);

    public static class DragDrop
    {
        /// <summary>No one drags here: the drag ends at once, dropped nowhere.</summary>
        public static DragDropEffects DoDragDrop(DependencyObject dragSource, object data, DragDropEffects allowedEffects) => DragDropEffects.None;
    }

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; set; }
        public DragDropEffects Effects { get; set; }

        public Point GetPosition(IInputElement relativeTo) => new Point();
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType)
        {
            Name = name;
            RoutingStrategy = routingStrategy;
            HandlerType = handlerType;
            OwnerType = ownerType;
        }

        public string Name { get; }
        public RoutingStrategy RoutingStrategy { get; }
        public Type HandlerType { get; }
        public Type OwnerType { get; }

        public RoutedEvent AddOwner(Type ownerType) => this;
    }

    public static class EventManager
    {
        public static RoutedEvent RegisterRoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType)
            => new RoutedEvent(name, routingStrategy, handlerType, ownerType);
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }
        public RoutedEventArgs(RoutedEvent routedEvent) { RoutedEvent = routedEvent; }
        public RoutedEventArgs(RoutedEvent routedEvent, object source) { RoutedEvent = routedEvent; Source = OriginalSource = source; }

        public RoutedEvent RoutedEvent { get; set; }
        public bool Handled { get; set; }
        public object Source { get; set; }
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public abstract class PresentationSource
    {
        /// <summary>Nothing is shown, so no element has a window.</summary>
        public static PresentationSource FromVisual(Visual visual) => null;
    }

    public class UIElement : Visual, IInputElement
    {
        private readonly Dictionary<RoutedEvent, List<Delegate>> _handlers = new Dictionary<RoutedEvent, List<Delegate>>();

        public bool IsEnabled { get; set; } = true;
        public bool IsFocused => false;
        public bool IsVisible => false;
        public Visibility Visibility { get; set; }
        public Size DesiredSize => new Size();
        public Size RenderSize => new Size();

        public event DragEventHandler DragOver;
        public event DragEventHandler Drop;
        public event DependencyPropertyChangedEventHandler IsEnabledChanged;
        public event DependencyPropertyChangedEventHandler IsVisibleChanged;
        public event MouseButtonEventHandler MouseDown;
        public event MouseButtonEventHandler PreviewMouseDown;
        public event MouseEventHandler PreviewMouseMove;
        public event TextCompositionEventHandler PreviewTextInput;

        public bool Focus() => false;

        public bool MoveFocus(TraversalRequest request) => false;

        public void Measure(Size availableSize) { }

        public void Arrange(Rect finalRect) { }

        public void UpdateLayout() { }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (!_handlers.TryGetValue(routedEvent, out var list))
                _handlers[routedEvent] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (_handlers.TryGetValue(routedEvent, out var list))
                list.Remove(handler);
        }

        public void RaiseEvent(RoutedEventArgs e)
        {
            if (e.Source == null)
                e.Source = e.OriginalSource = this;
            if (e.RoutedEvent == null || !_handlers.TryGetValue(e.RoutedEvent, out var list))
                return;
            foreach (var handler in list.ToArray())
                handler.DynamicInvoke(this, e);
        }
    }
}

namespace System.Windows.Input
{
    public enum MouseButton { Left, Middle, Right, XButton1, XButton2 }
    public enum MouseButtonState { Released, Pressed }

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }

        internal string Name { get; }
    }

    public static class Cursors
    {
        public static Cursor Wait { get; } = new Cursor("Wait");
    }

    public static class Mouse
    {
        public static Cursor OverrideCursor { get; set; }

        public static void UpdateCursor() { }
    }

    public static class FocusManager
    {
        public static void SetFocusedElement(DependencyObject element, IInputElement value) { }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseButtonState LeftButton { get; set; }

        public Point GetPosition(IInputElement relativeTo) => new Point();
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButton ChangedButton { get; set; }
    }

    public class TextCompositionEventArgs : RoutedEventArgs
    {
        public string Text { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);
}

namespace System.Windows.Interop
{
    public enum RenderMode { Default, SoftwareOnly }

    public class HwndTarget
    {
        public RenderMode RenderMode { get; set; }
    }

    public class HwndSource : PresentationSource
    {
        public HwndTarget CompositionTarget { get; } = new HwndTarget();
    }
}

namespace System.Windows.Media
{
    public enum AlignmentY { Top, Center, Bottom }
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum TileMode { None = 0, FlipX = 1, FlipY = 2, FlipXY = 3, Tile = 4 }

    public class Visual : DependencyObject
    {
        private readonly List<Visual> _children = new List<Visual>();

        internal IList<Visual> VisualChildren => _children;

        protected void AddVisualChild(Visual child) { _children.Add(child); }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as Visual)?.VisualChildren.Count ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((Visual)reference).VisualChildren[childIndex];
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Black => Color.FromRgb(0, 0, 0);
    }

    public class ColorConverter
    {
        /// <summary>Reads "#RGB", "#ARGB", "#RRGGBB" and "#AARRGGBB", and the colour names of <see cref="Colors"/>.</summary>
        public static object ConvertFromString(string value)
        {
            var text = value?.Trim() ?? throw new ArgumentNullException(nameof(value));
            if (!text.StartsWith("#"))
            {
                var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                return named?.GetValue(null) ?? throw new FormatException("Token is not valid: " + value);
            }
            var hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, Globalization.NumberStyles.HexNumber, null, out var argb))
                throw new FormatException("Token is not valid: " + value);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }

        public string Source { get; }

        public override string ToString() => Source;
    }

    public abstract class Brush : Freezable { }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(default(Color)));

        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new SolidColorBrush();
    }

    public static class Brushes
    {
        public static SolidColorBrush Black => new SolidColorBrush(Color.FromRgb(0, 0, 0));
        public static SolidColorBrush Gray => new SolidColorBrush(Color.FromRgb(0x80, 0x80, 0x80));
        public static SolidColorBrush Red => new SolidColorBrush(Color.FromRgb(0xFF, 0, 0));
        public static SolidColorBrush White => new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
    }

    public abstract class TileBrush : Brush
    {
        public AlignmentY AlignmentY { get; set; }
        public Stretch Stretch { get; set; }
        public TileMode TileMode { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageBrush(ImageSource image) { ImageSource = image; }

        public ImageSource ImageSource { get; }

        protected override Freezable CreateInstanceCore() => new ImageBrush(ImageSource);
    }

    public abstract class ImageSource : Freezable { }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default = 0, OnLoad = 1, None = 2 }

    [Flags]
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }

    /// <summary>An image's bytes, kept undecoded: nothing is drawn here.</summary>
    public abstract class BitmapSource : ImageSource
    {
        internal byte[] Bytes { get; set; }

        internal static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }

    public sealed class BitmapFrame : BitmapSource
    {
        public static BitmapFrame Create(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
            => new BitmapFrame { Bytes = ReadAll(bitmapStream) };

        protected override Freezable CreateInstanceCore() => new BitmapFrame { Bytes = Bytes };
    }

    public sealed class BitmapImage : BitmapSource, ComponentModel.ISupportInitialize
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }
        public Uri UriSource { get; set; }

        public void BeginInit() { }

        public void EndInit()
        {
            if (StreamSource != null)
                Bytes = ReadAll(StreamSource);
            else if (UriSource != null && UriSource.IsFile)
                Bytes = File.ReadAllBytes(UriSource.LocalPath);
        }

        protected override Freezable CreateInstanceCore() => new BitmapImage();
    }
}
