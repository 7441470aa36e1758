/*
 * Declares the purposes an input dialog can serve: naming a new style set or style, saving
 * reusable content, or naming a table or template.
 */
using TorlaRio.Core.Store;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.UI.Dialogs;

namespace TorlaRio.FSPro.UI.Dialogs
{
    public enum InputPurpose
    {
        NewStyleSet, NewStyle, SaveAsReusableMap, SaveAsReusableBlock, SaveAsReusableSection,
        SaveAsReusableChapter, SaveAsReusablePart
    }
    public enum NamePurpose { Table,     Template }
}
