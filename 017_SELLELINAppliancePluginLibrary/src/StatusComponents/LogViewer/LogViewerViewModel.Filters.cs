using System.Collections.ObjectModel;
using System.Linq;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// The filter lists of the log viewer and the tie to its log.
    /// </summary>
    public partial class LogViewerViewModel
    {
        private ObservableCollection<ILogFilter> m_activeFilters;
        private ObservableCollection<ILogFilter> m_availFilters = new ObservableCollection<ILogFilter>();

        /// <summary>
        /// Offers the log's filters, follows its files and entries, and lists its files.
        /// </summary>
        protected override void OnLoadModel()
        {
            base.OnLoadModel();

            if (Model != null)
            {
                m_activeFilters.Clear();
                m_availFilters.Clear();
                int i = 0;
                foreach (var filter in Model.Instance.SupportedFilters)
                {
                    InsertAvailableFilter(WrapFilter(filter), i++);
                }

                m_obs = new PropertyObserver<Log>(Model);
                m_obs.RegisterHandler(log => log.LogFiles, OnLogFilesChanged);
                m_obs.RegisterHandler(log => log.LogEntries, OnLogEntriesChanged);

                Refresh();
            }
        }
    }
}
