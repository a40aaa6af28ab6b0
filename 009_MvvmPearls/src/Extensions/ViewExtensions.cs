using System.Windows;
using MvvmPearls.ViewModels;

namespace MvvmPearls.Extensions
{
	/// <summary>
	/// Provides a set of view lifetime extension methods to simplify their use when needed.
	/// </summary>
	public static class ViewExtensions
	{
		/// <summary>
		/// Wires the given view model to receive the UI lifetime callbacks based on the implemented interfaces.
		/// </summary>
		/// <param name="element">The element containing the lifetime callbacks to wire to.</param>
		/// <param name="lifetime">The lifetime to be called on the UI events.</param>
		public static void WireViewLifetime(this FrameworkElement element, IViewLifetime lifetime)
		{
			// Each handler is a lambda capturing lifetime, so it cannot be detached later, and
			// calling this twice wires every callback twice.
			element.Initialized += (s, e) => lifetime.ViewInitialized();
			element.Loaded += (s, e) => lifetime.ViewLoaded();
			element.Unloaded += (s, e) => lifetime.ViewUnloaded();
			element.GotFocus += (s, e) => lifetime.ViewFocused();
			element.LostFocus += (s, e) => lifetime.ViewLostFocus();

			// Set only after all five handlers are attached.
			lifetime.ViewWired = true;
		}
	}
}
