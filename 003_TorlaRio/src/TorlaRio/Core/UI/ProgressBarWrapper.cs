using System;
using System.Threading;
using System.Windows.Threading;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.UI.Dialogs;

namespace TorlaRio.Core.UI
{
    /// <summary>
    /// Shows the Progress window while the caller's own thread works, as in
    /// <c>using (var p = new ProgressBarWrapper { ... }) { p.Show(); Work(); }</c>. The window
    /// runs on a thread of its own so that it keeps drawing; Dispose closes it.
    /// </summary>
    public class ProgressBarWrapper : IThreadHelper, IDisposable
    {
        public string ProgressBarWindowTitle { get; set; }

        public string ProgressBarWindowMessage { get; set; }

        /// <summary>
        /// Raised by Dispose; the Progress window closes on it.
        /// </summary>
        public event EventHandler Completed;

        public void Show()
        {
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                var window = new Progress(this, ProgressBarWindowMessage) { Title = ProgressBarWindowTitle };
                window.Closed += (s, e) => window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                window.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // The window has subscribed to Completed once it is shown, so a quick Dispose still
            // closes it.
            shown.Wait();
        }

        void IThreadHelper.Run()
        {
            Show();
        }

        public void Dispose()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
