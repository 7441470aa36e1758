// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): the up-down boxes and the colour picker that the XAML uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// A text box holding a value of type T: typing a number that parses sets Value, Value is
    /// kept at Minimum or above and is shown as text.
    /// </summary>
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        /// <summary>
        /// Only a lower bound exists here: there is no Maximum, Increment or spin buttons as the
        /// toolkit's up-down boxes have, and Minimum starts as null, so no bound applies until it
        /// is set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        /// <summary>
        /// This text box is never added to the control's visual tree or a template, so it is not
        /// shown; its text changes only through the Text property.
        /// </summary>
        private readonly TextBox _box = new TextBox();

        protected UpDownBase()
        {
            _box.TextChanged += (s, e) => { if (TryParse(_box.Text, out var v)) SetCurrentValue(ValueProperty, v); };
        }

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public string Text { get => _box.Text; set => _box.Text = value; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        protected abstract bool TryParse(string text, out T value);

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (UpDownBase<T>)d;
            if (value is IComparable c && box.Minimum != null && c.CompareTo(box.Minimum) < 0)
                return box.Minimum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            var text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            if (!box.TryParse(box._box.Text, out var shown) || !Equals(shown, e.NewValue))
                box._box.Text = text;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?>
    {
        protected override bool TryParse(string text, out int? value)
        {
            var ok = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var v);
            value = ok ? v : (int?)null;
            return ok;
        }
    }

    public class DecimalUpDown : UpDownBase<decimal?>
    {
        protected override bool TryParse(string text, out decimal? value)
        {
            var ok = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var v);
            value = ok ? v : (decimal?)null;
            return ok;
        }
    }

    /// <summary>
    /// The XAML only places and names it; no member of it is used.
    /// </summary>
    public class ColorPicker : Control
    {
    }
}
