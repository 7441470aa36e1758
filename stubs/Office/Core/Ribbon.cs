// Stand-in for Office core (Microsoft.Office.Core): the ribbon interfaces, and the plain RibbonControl and RibbonUI with which a host
// (WordHost, the Word tests) plays Office's part: a control as Office hands it to a callback, and a ribbon that draws nothing.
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

    public sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag = null) { Id = id; Tag = tag; }
        public string Id { get; }
        public string Tag { get; }
    }

    /// <summary>The ribbon as the add-in sees it; nothing is drawn, so there is nothing to refresh.</summary>
    public sealed class RibbonUI : IRibbonUI
    {
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
        public void ActivateTabMso(string ControlID) { }
    }

    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionRight = 2 }
    public enum MsoTriState { msoCTrue = 1 }
    public enum MsoLanguageID { msoLanguageIDEnglishUS = 1033 }
}
