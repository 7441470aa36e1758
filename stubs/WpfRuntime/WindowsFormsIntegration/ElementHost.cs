// Run-time stand-in for WPF's WindowsFormsIntegration under Mono (see stubs/WpfRuntime/PresentationCore): the Windows
// Forms control that hosts a WPF element. It keeps the element; nothing is drawn.
namespace System.Windows.Forms.Integration
{
    public class ElementHost : Control
    {
        public UIElement Child { get; set; }
    }
}
