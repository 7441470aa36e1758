/*
 * Sets initial keyboard focus when WPF windows load. InitialFocusOn remembers one window and
 * focuses a chosen control when that control loads. FocusInitialElement, called afterwards for the
 * same window, then only clears the memory. For any other window it moves focus to the first
 * focusable element on load and runs DoEvents.
 */
using System.Runtime.Remoting.Contexts;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TorlaRio.Core.UI
{
    public static class WindowFocuser
    {
        /// <summary>
        /// Holds only one window at a time, so FocusInitialElement should run for that window
        /// before another window registers.
        /// </summary>
        private static Window FocusingFor;

        public static void InitialFocusOn<T, TC>(this T window, System.Func<T, TC> control)
            where T : Window
            where TC : FrameworkElement, IInputElement
        {
            FocusingFor = window;
            var firstControl = control.Invoke(window);
            // The handler stays attached, so focus is set again each time the control raises
            // Loaded.
            firstControl.Loaded += ctl_Loaded;
        }

        public static void FocusInitialElement(this Window window)
        {
            if (FocusingFor != window)
            {
                window.Loaded += window_Loaded;
            }
            else
            {
                FocusingFor = null;
            }
        }

        static void ctl_Loaded(object sender, RoutedEventArgs e)
        {
            var ctl = (FrameworkElement)sender;
            
            ctl.Focus();
            var isFocused = ctl.IsFocused;
        }

        static void window_Loaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            
            window.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            DoEvents();
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, so the nested frame processes
            // higher-priority queued work before it stops.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        public static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        public static void SetSoftwareOnlyRendering(this UserControl userControl)
        {
            // The control must already be hosted in a window, and the render mode applies to that
            // window's whole target.
            if (PresentationSource.FromVisual(userControl) is HwndSource source && source.CompositionTarget != null) source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }
    }
}
