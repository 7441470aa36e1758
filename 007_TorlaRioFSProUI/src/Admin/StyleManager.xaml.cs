/*
 * Defines event data that carries a style's name and its FontSet type group, a static table of
 * font point sizes, and the code-behind window class for managing styles.
 */
using TorlaRio.Core;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Store;
using System;
using System.Windows;
using System.Windows.Input;

namespace TorlaRio.FSPro.UI.Admin
{
    //=============================================================
    //
    // StyleRemovedEventArgs - Class
    //
    //=============================================================
    public class StyleRemovedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both values are set only here; the private setters keep them fixed for every listener
        /// once the arguments are created.
        /// </summary>
        public StyleRemovedEventArgs(string name, FontSet.TypeGroup group)
        {
            Name = name;
            Group = group;
        }
        public string Name { get; private set; }
        public FontSet.TypeGroup Group { get; private set; }
    }

    internal static class StyleDetailHelper
    {
        #region Properties
        /// <summary>
        /// Returns the shared array itself rather than a copy, so writing to any element changes
        /// the list every caller sees.
        /// </summary>
        public static float[] Sizes
        {
            get
            {
                return sizes;
            }
        }
        #endregion


        #region Fields
        /// <summary>
        /// The 54 sizes ascend strictly from 3 to 144 points: whole steps to 6, half-point steps up
        /// to 14, then steps of 1 to 20, 2 to 40, 4 to 80 and 8 to 144.
        /// </summary>
        private static float[] sizes = new float[]
            { 3F, 4F, 5F, 6F, 6.5F, 7F, 7.5F, 8F, 8.5F, 9F, 9.5F, 10F, 10.5F, 11F, 11.5F, 12F, 12.5F, 13F, 13.5F, 14F, 15F, 16F, 17F, 18F, 19F, 20F, 22F, 24F, 26F, 28F, 30F, 32F, 34F, 36F, 38F, 40F, 44F, 48F, 52F, 56F, 60F, 64F, 68F, 72F, 76F, 80F, 88F, 96F, 104F, 112F, 120F, 128F, 136F, 144F };
        #endregion
    }




    /// <summary>
    /// Interaction logic for StyleManager.xaml
    /// </summary>
    public partial class StyleManager : Window
    {

        public StyleManager()
        {
        }

        #region Private Methods (Event Handlers)

        private void dgFontSets_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
        }

        private void rdoFontSet_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }
    }


    
}
