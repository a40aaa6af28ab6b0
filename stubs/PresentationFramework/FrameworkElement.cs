// Stand-in for WPF's System.Windows.FrameworkElement (PresentationFramework), which Mono does not have: 017's log
// settings export view models (SMTPExportViewModel, FTPExportViewModel) hold FrameworkElement/layout pairs for their
// dialogs, so they can be constructed under Mono only where this type resolves. Nothing here is drawn.
namespace System.Windows
{
    public class FrameworkElement
    {
    }
}
