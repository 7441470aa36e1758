/*
 * Shows a progress window with a message and an animated image while an IThreadHelper job runs.
 * When the job raises Completed, the window closes itself. On load it removes the title-bar system
 * menu, so it has no close button.
 */
using TorlaRio.Core.Store;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using TorlaRio.Core.Helpers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TorlaRio.Core.UI.Dialogs
{
    public partial class Progress : Window
    {
        /// <summary>
        /// Win32 index of the window style and the WS_SYSMENU style bit.
        /// </summary>
        private const int GWLStyle = -16;
        private const int WSSysMenu = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr win, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr win, int index, int newLong);

        internal Progress(IThreadHelper work, String message)
        {
            InitializeComponent();

            this.Title = "FS Pro";
            txtMessage.Text = message;
            this.DataContext = this;
            this.Loaded += new RoutedEventHandler(Progress_Loaded);
            work.Completed += new EventHandler(work_Completed);
            // The animation file is resolved through StoreRegistry rather than a fixed path.
            imgAnim.Source = new Uri(StoreRegistry.ProgFilesFile("Data\\working.gif", "Loading Animation"));
            WindowsHelper.SetWordOwner(this);
        }


        void Progress_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle only exists once the window has loaded, so the style change is
            // made here and not in the constructor.
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            int currentStyle = GetWindowLong(windowHandle, GWLStyle);
            SetWindowLong(windowHandle, GWLStyle, currentStyle & ~WSSysMenu);
        }

        void work_Completed(object sender, EventArgs e)
        {
            // BeginInvoke queues Close onto the window's own thread, whichever thread raises
            // Completed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { this.Close(); }));
        }

    }
}
