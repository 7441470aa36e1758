// Stand-in for VSTO (Microsoft.Office.Tools, Microsoft.Office.Tools.Word): the add-in base, task panes and the application factory a host hands to ThisAddIn.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>What the host calls on an add-in, in this order: Initialize, RequestService (ribbon), FinishInitialization (Startup), and OnShutdown at the end.</summary>
    public interface IStartup
    {
        void Initialize();
        object RequestService(Guid serviceGuid);
        object RequestComAddInAutomationService();
        void FinishInitialization();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory { }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) { }
    }
}

namespace Microsoft.Office.Tools.Word
{
    /// <summary>Made by the host with the Word application it runs; ThisAddIn takes it in its constructor.</summary>
    public class ApplicationFactory
    {
        public ApplicationFactory(Microsoft.Office.Interop.Word.Application application) { Application = application; }
        internal Microsoft.Office.Interop.Word.Application Application { get; }
        public RibbonFactory GetRibbonFactory() => new RibbonFactory();
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection() => new CustomTaskPaneCollection();
    }
}

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase : IStartup
    {
        private readonly Microsoft.Office.Tools.Word.ApplicationFactory _factory;
        /// <summary>
        /// The service provider is dropped, and GetHostItem returns the factory's application
        /// whatever type or cookie it is given, where VSTO obtains the host item through the
        /// runtime's services.
        /// </summary>
        protected AddInBase(Microsoft.Office.Tools.Word.ApplicationFactory factory, IServiceProvider serviceProvider) { _factory = factory; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The host's Word application, as VSTO hands it to the generated ThisAddIn.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)(object)_factory.Application;

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() => OnStartup();
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;
        protected virtual object RequestComAddInAutomationService() => null;
        protected virtual object RequestService(Guid serviceGuid) => serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;

        void IStartup.Initialize() => Initialize();
        object IStartup.RequestService(Guid serviceGuid) => RequestService(serviceGuid);
        object IStartup.RequestComAddInAutomationService() => RequestComAddInAutomationService();
        void IStartup.FinishInitialization() => FinishInitialization();
        void IStartup.OnShutdown() => OnShutdown();
    }

    public class CustomTaskPane
    {
        internal CustomTaskPane(UserControl control, string title, object window) { Control = control; Title = title; Window = window; }
        internal UserControl Control { get; }
        internal string Title { get; }
        internal object Window { get; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public int Width { get; set; } = 300;
        private bool _visible;
        /// <summary>
        /// Visible only stores the flag and raises VisibleChanged when it changes; no pane is ever
        /// shown, where VSTO docks the control in Word's window.
        /// </summary>
        public bool Visible { get => _visible; set { if (_visible == value) return; _visible = value; VisibleChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler VisibleChanged;
    }

    public class CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var p = new CustomTaskPane(control, title, window);
            _panes.Add(p);
            return p;
        }
        public bool Remove(CustomTaskPane customTaskPane) => _panes.Remove(customTaskPane);
    }
}
