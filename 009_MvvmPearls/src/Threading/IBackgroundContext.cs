/*
 * What running background work can see: a cancellation flag and progress reporting, optionally
 * with user state.
 */
namespace MvvmPearls.Threading
{
    public interface IBackgroundContext
    {
        bool CancellationPending { get; }
        void ReportProgress(int percentage);
        void ReportProgress(int percentage, object userState);
    }
}
