using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TorlaRio.FSPro.UI.Converters
{
    /// <summary>
    /// Base of the one-way converters: Convert hands over to ConvertInternal. As a markup
    /// extension a converter can also be written inline in XAML.
    /// </summary>
    public abstract class ValueConverterBase : MarkupExtension, IValueConverter
    {
        protected abstract object ConvertInternal(object value, Type targetType, object parameter, CultureInfo culture);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertInternal(value, targetType, parameter, culture);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
