/*
 * Two kinds of dialog root: a special folder or a path.
 */
namespace Avalon.Windows.Dialogs
{
    public enum RootType
    {
        SpecialFolder,

        Path
    }
}
