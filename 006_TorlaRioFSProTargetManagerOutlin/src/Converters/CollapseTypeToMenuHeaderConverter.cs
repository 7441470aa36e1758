/*
 * Turns a CollapseType into the English menu caption shown for it, through the ConvertInternal
 * hook of ValueConverterBase.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using TorlaRio.FSPro.UI.Converters;

namespace TorlaRio.FSPro.TargetManagerOutline.Converters
{
    internal class CollapseTypeToMenuHeaderConverter : ValueConverterBase
    {        
        protected override object ConvertInternal(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing fails for null or for any value that is not a CollapseType, and the
                // catch below handles that case.
                CollapseType type = (CollapseType)value;
                switch (type)
                {
                    case CollapseType.ShowAll:
                        return "Show All";  
  
                    case CollapseType.CollapseToBlock:
                        return "Collapse To Block";
                                                       
                    case CollapseType.CollapseToMap:
                        return "Collapse To Map";
                                                                      
                    case CollapseType.CollapseToSection:
                        return "Collapse To Section";

                    case CollapseType.CollapseToChapter:
                        return "Collapse To Chapter";

                    case CollapseType.CollapseToPart:
                        return "Collapse To Part";
                    
                    // Reached by a cast number outside the six members, such as (CollapseType)42,
                    // which gets an empty caption.
                    default:
                        return "";                    

                }
            }
            catch
            {
                // Binding.DoNothing makes WPF leave the bound target's current value as it is
                // instead of setting it.
                return Binding.DoNothing;
            }
        }
    }
}
