/*
 * Debounces messages from a subclassed native window: each message 522 or 257 restarts a 500 ms
 * timer, and VisibleOutlineElementHighlighter.Highlight runs once, only after that timer elapses
 * with no further restart.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using TorlaRio.FSPro.Word.Helpers;


namespace TorlaRio.FSPro.Word.Events
{
    public class DocumentEvent : NativeWindow
    {

        Timer _timer = new Timer();

        public DocumentEvent()
        {

            _timer.Interval = 500;
            // Enabled here, so one highlight also runs about 500 ms after construction, even with
            // no message.
            _timer.Enabled = true;
            // Hook the timer's Tick event.
            _timer.Tick += new EventHandler(_timer_Tick);

        }

        private void _timer_Tick(object sender, EventArgs e)
        {

            VisibleOutlineElementHighlighter.Highlight();
            // Stopping the timer makes each burst of messages give a single highlight.
            _timer.Stop();

        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {

            base.WndProc(ref m);

            switch (m.Msg)
            {
                case 522:

                    _timer.Stop();
                    _timer.Start();
                    break;
                case 257:

                    _timer.Stop();
                    _timer.Start();
                    break;

            };
        }

    }
}
