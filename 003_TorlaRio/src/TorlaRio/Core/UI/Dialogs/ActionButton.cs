/*
 * Defines three named button choices: Yes, No and Cancel.
 */
namespace TorlaRio.Core.UI.Dialogs
{
    public enum ActionButton
    {
        Yes,
        No,
        Cancel
    }
}
