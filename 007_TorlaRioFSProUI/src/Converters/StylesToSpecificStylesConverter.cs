/*
 * Filters a list of style details for a binding and returns the matches as an array. When the
 * parameter is a TypeGroup, styles are filtered by group; otherwise the parameter is used as a
 * name fragment. Two groups widen the filter: List also takes Boilerplate styles, and Specialty
 * also takes TOC-group styles whose name contains "TOC". Any failure yields Binding.DoNothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using static TorlaRio.FSPro.Store.FontSet;
using static TorlaRio.FSPro.UI.Admin.StyleSetDetail;

namespace TorlaRio.FSPro.UI.Converters
{
    public class StylesToSpecificStylesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var res = value;

                if (parameter is TypeGroup)
                {
                    var typeGroup = (TypeGroup)parameter;
                    // The value must be exactly a List<StyleDetail>, since any other collection
                    // type throws on the cast.
                    var styles = (List<StyleDetail>)value;

                    // An empty list yields an empty array, not DoNothing.
                    if (typeGroup == TypeGroup.List)
                        res = styles.Where(s => s.StyleBase.Group == typeGroup || s.StyleBase.Group == TypeGroup.Boilerplate).ToArray();
                    else if (typeGroup == TypeGroup.Specialty)
                        res = styles.Where(s => s.StyleBase.Group == typeGroup || (s.StyleBase.Group == TypeGroup.TOC && s.StyleBase.Name.Contains("TOC"))).ToArray();
                    else
                        res = styles.Where(s => s.StyleBase.Group == typeGroup).ToArray();
                }
                else
                {
                    var styles = (List<StyleDetail>)value;
                    // A null parameter reaches this branch because the is-check fails.
                    // string.Contains(null) then throws while ToArray enumerates, which is still
                    // inside the try, so the catch handles it.
                    var partName = (string)parameter;
                    res = styles.Where(s => s.Name.Contains(partName)).ToArray();
                }

                return res;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
