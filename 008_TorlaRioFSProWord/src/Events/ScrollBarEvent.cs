/*
 * Calls VisibleOutlineElementHighlighter.Highlight at once, with no delay, after the subclassed
 * window has handled message 277 with WParam 8, or message 522.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using TorlaRio.FSPro.Word.Helpers;




namespace TorlaRio.FSPro.Word.Events
{
    public class ScrollBarEvent : NativeWindow
    {
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 277)
            {
                // Other WParam values of message 277 are passed on without highlighting.
                if (m.WParam == (System.IntPtr)8)
                {

                    VisibleOutlineElementHighlighter.Highlight();

                }
            }

            if (m.Msg == 522)
            {
                VisibleOutlineElementHighlighter.Highlight();
            }


        }
    }
}
