/*
 * Tells whether code is running inside a visual designer by reading the default value of the
 * IsInDesignMode dependency property as registered for FrameworkElement, caching the answer in a
 * nullable field.
 */
using System.ComponentModel;
using System.Windows;

namespace TorlaRio.Core.UI
{
    public static class DesignerHepler
    {
        #region Private Fields

        private static bool? _isInDesignMode;

        #endregion

        public static bool IsInDesignMode
        {
            get
            {
                // The null check makes the descriptor lookup run only on the first read; later
                // reads return the cached value and never refresh it.
                if (!_isInDesignMode.HasValue)
                {
                    var prop = DesignerProperties.IsInDesignModeProperty;

                    _isInDesignMode = (bool)DependencyPropertyDescriptor
                      .FromProperty(prop, typeof(FrameworkElement))
                      .Metadata.DefaultValue;
                }
                return (bool)_isInDesignMode;
            }
        }
    }
}
