// Stand-in for Office core (Microsoft.Office.Core): the ribbon interfaces; a host plays Office's part by implementing IRibbonUI and IRibbonControl.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComVisible(true)]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    [Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void ActivateTabMso(string ControlID);
    }

    [Guid("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionRight = 2 }
    public enum MsoTriState { msoCTrue = 1 }
    public enum MsoLanguageID { msoLanguageIDEnglishUS = 1033 }
}
