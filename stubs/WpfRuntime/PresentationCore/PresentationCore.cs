// Run-time stand-in for WPF's PresentationCore under Mono, which has no WPF. The parts compile against the real WPF
// reference assemblies; this assembly, with PresentationFramework and WindowsFormsIntegration beside it, is copied only
// into the output of the tests and of examples/WordHost, so that the add-in's code that names WPF types loads and runs.
// It holds the types and members that the product's code names, each with the plainest body: a default value, or
// storing what is set. Nothing is drawn, no event is raised and no one is at the screen.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
    public enum SizeToContent { Height = 2, WidthAndHeight = 3 }
    public enum TextAlignment { Left, Right, Center }
    public enum TextWrapping { Wrap = 2 }
    public enum RoutingStrategy { Bubble = 1, Direct = 2 }

    [Flags]
    public enum DragDropEffects { Move = 2 }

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
        /// <summary>
        /// Empty here; in WPF, Underline holds one decoration at the underline position.
        /// </summary>
        public static TextDecorationCollection Underline { get; } = new TextDecorationCollection();
    }

    public interface IInputElement { }

    public interface IDataObject
    {
        object GetData(Type format);
        bool GetDataPresent(Type format);
    }

    public sealed class DataObject
    {
        public static readonly RoutedEvent PastingEvent = EventManager.RegisterRoutedEvent("Pasting", RoutingStrategy.Bubble, typeof(DataObjectPastingEventHandler), typeof(DataObject));
    }

    public abstract class DataObjectEventArgs : RoutedEventArgs
    {
        public void CancelCommand() { }
    }

    public sealed class DataObjectPastingEventArgs : DataObjectEventArgs
    {
        public IDataObject DataObject { get; }
    }

    public delegate void DataObjectPastingEventHandler(object sender, DataObjectPastingEventArgs e);

    public static class DragDrop
    {
        /// <summary>No one drags here: the drag ends at once, dropped nowhere.</summary>
        public static DragDropEffects DoDragDrop(DependencyObject dragSource, object data, DragDropEffects allowedEffects) => default;
    }

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; }

        public Point GetPosition(IInputElement relativeTo) => new Point();
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public sealed class RoutedEvent
    {
        internal RoutedEvent() { }

        public RoutedEvent AddOwner(Type ownerType) => this;
    }

    public static class EventManager
    {
        /// <summary>
        /// The name and types are ignored and each call gives a new event; WPF throws when the same
        /// name is registered twice for one owner type.
        /// </summary>
        public static RoutedEvent RegisterRoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType)
            => new RoutedEvent();
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }
        /// <summary>
        /// The event is not kept and there is no RoutedEvent property; Source and OriginalSource
        /// stay null unless the three-argument constructor is used.
        /// </summary>
        public RoutedEventArgs(RoutedEvent routedEvent) { }
        public RoutedEventArgs(RoutedEvent routedEvent, object source) { Source = OriginalSource = source; }

        public bool Handled { get; set; }
        public object Source { get; }
        public object OriginalSource { get; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public abstract class PresentationSource
    {
        /// <summary>Nothing is shown, so no element has a window.</summary>
        public static PresentationSource FromVisual(Visual visual) => null;
    }

    public class UIElement : Visual, IInputElement
    {
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// IsFocused and IsVisible are always false and Focus returns false, even with Visibility
        /// set to Visible, since no element here is shown or can take focus.
        /// </summary>
        public bool IsFocused => false;
        public bool IsVisible => false;
        public Visibility Visibility { get; set; }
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

        public void UpdateLayout() { }

        /// <summary>
        /// The handler is not stored, so it is never called; WPF keeps it with the element for the
        /// event's routing.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler) { }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler) { }
    }
}

namespace System.Windows.Input
{
    public enum MouseButton { Right = 2 }
    public enum MouseButtonState { Pressed = 1 }

    public sealed class Cursor
    {
        internal Cursor() { }
    }

    public static class Cursors
    {
        public static Cursor Wait { get; } = new Cursor();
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
        public Key Key { get; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseButtonState LeftButton { get; }

        public Point GetPosition(IInputElement relativeTo) => new Point();
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButton ChangedButton { get; }
    }

    public class TextCompositionEventArgs : RoutedEventArgs
    {
        public string Text { get; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);
}

namespace System.Windows.Interop
{
    public enum RenderMode { SoftwareOnly = 1 }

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
    public enum AlignmentY { Top }
    public enum Stretch { None, Fill, UniformToFill = 3 }
    public enum TileMode { None }

    public class Visual : DependencyObject { }

    /// <summary>Nothing is laid out, so no element has visual children.</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => null;
    }

    public struct Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
    }

    public class ColorConverter
    {
        /// <summary>No colour text is parsed here: every text reads as the default colour.</summary>
        public static object ConvertFromString(string value) => new Color();
    }

    public class FontFamily
    {
        /// <summary>
        /// The family name is not kept; WPF's FontFamily keeps it as Source.
        /// </summary>
        public FontFamily(string familyName) { }
    }

    public abstract class Brush : Freezable { }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(default(Color)));

        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { SetValue(ColorProperty, color); }

        protected override Freezable CreateInstanceCore() => new SolidColorBrush();
    }

    public static class Brushes
    {
        /// <summary>
        /// Each get makes a new brush; WPF's Brushes give shared, frozen ones.
        /// </summary>
        public static SolidColorBrush Black => new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        public static SolidColorBrush Gray => new SolidColorBrush(Color.FromArgb(255, 0x80, 0x80, 0x80));
        public static SolidColorBrush Red => new SolidColorBrush(Color.FromArgb(255, 0xFF, 0, 0));
        public static SolidColorBrush White => new SolidColorBrush(Color.FromArgb(255, 0xFF, 0xFF, 0xFF));
    }

    public abstract class TileBrush : Brush
    {
        public AlignmentY AlignmentY { get; set; }
        public Stretch Stretch { get; set; }
        public TileMode TileMode { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageBrush(ImageSource image) { }

        protected override Freezable CreateInstanceCore() => new ImageBrush(null);
    }

    public abstract class ImageSource : Freezable { }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { OnLoad = 1 }

    [Flags]
    public enum BitmapCreateOptions { None = 0 }

    /// <summary>Nothing is drawn here, so no image is read.</summary>
    public abstract class BitmapSource : ImageSource { }

    public sealed class BitmapFrame : BitmapSource
    {
        public static BitmapFrame Create(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) => new BitmapFrame();

        protected override Freezable CreateInstanceCore() => new BitmapFrame();
    }

    public sealed class BitmapImage : BitmapSource, ComponentModel.ISupportInitialize
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }

        public void BeginInit() { }

        public void EndInit() { }

        protected override Freezable CreateInstanceCore() => new BitmapImage();
    }
}
