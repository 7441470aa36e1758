/*
 * Carries a dialog's result together with whether its checkbox was ticked.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.Core.UI.Dialogs
{
    public class MessageResult
    {
        public bool CheckboxChecked { get; set; }
        public DialogMsg.DialogResult DlgResult { get; set; }
    }
}
