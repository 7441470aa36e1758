/*
 * A ToggleButton subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    public class TreeElementToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
    }
}
