/*
 * View lifecycle callbacks for a view model covering initialization, loading, unloading and focus
 * changes, plus wiring and dispose-on-unload flags.
 */
namespace MvvmPearls.ViewModels
{
    public interface IViewLifetime
    {
        bool ViewWired { get; set; }
        bool DisposeOnUnload { get; set; }
        void ViewInitialized();
        void ViewLoaded();
        void ViewUnloaded();
        void ViewFocused();
        void ViewLostFocus();
    }
}
