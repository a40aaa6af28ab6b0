using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace MvvmPearls.Threading
{
	/// <summary>
	/// Runs actions on the UI thread, the thread of the WPF application's dispatcher. Without a
	/// WPF application there is no UI thread to go to, and the action runs on the calling thread.
	/// </summary>
	public static class Execute
	{
		private static Dispatcher s_dispatcher;

		/// <summary>
		/// Runs the action on the UI thread and returns once it has run.
		/// </summary>
		public static void OnUIThread(Action action)
		{
			var dispatcher = UIDispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
				action();
			else
				dispatcher.Invoke((Delegate)action);
		}

		/// <summary>
		/// Queues the action on the UI thread and returns at once.
		/// </summary>
		public static void OnUIThreadAsync(Action action)
		{
			var dispatcher = UIDispatcher;
			if (dispatcher == null)
				action();
			else
				dispatcher.BeginInvoke(action);
		}

		private static Dispatcher UIDispatcher
		{
			get
			{
				// PresentationFramework is loaded in a WPF program only; elsewhere (Mono) the
				// Application type cannot even be loaded, so it is not asked for.
				if (s_dispatcher == null && AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
					s_dispatcher = ApplicationDispatcher();
				return s_dispatcher;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Dispatcher ApplicationDispatcher()
		{
			var app = System.Windows.Application.Current;
			return app != null ? app.Dispatcher : null;
		}
	}
}
