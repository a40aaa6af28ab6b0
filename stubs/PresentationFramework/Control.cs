// Stand-in for WPF's System.Windows.Controls.Control (PresentationFramework), which Mono does not have:
// 017's BasePlugin holds a Control[] field, so a plug-in can be constructed under Mono only where this
// type resolves. Nothing here is drawn.
namespace System.Windows.Controls
{
    public class Control
    {
    }
}
