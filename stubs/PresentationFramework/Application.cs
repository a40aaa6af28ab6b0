// Stand-in for WPF's System.Windows.Application (PresentationFramework), which Mono does not have: 009's
// Execute.OnUIThread asks Application.Current for the UI dispatcher once PresentationFramework is loaded. No WPF
// application runs under Mono, so there is none (Current is null, as in WPF before an Application is made).
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current
        {
            get { return null; }
        }

        public Dispatcher Dispatcher
        {
            get { return null; }
        }
    }
}
