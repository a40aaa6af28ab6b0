/*
 * View model for one tool record. On load it turns the record's last-used time into display text
 * and copies its favorite flag. Save writes only the favorite flag back, and Clear resets usage
 * and asks the parent settings model to rebuild its recent list.
 */
using System;
using System.ComponentModel;
using SELLELIN.AppliancePluginLibrary.Toolbox;
using SELLELIN.Tools;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;

namespace SELLELIN.ApplianceManager.Main.Toolbox
{
    public class ToolViewModel : ViewModel<IToolRecord>
    {
        public ToolViewModel()
        {
        }

        public ToolboxSettingsViewModel Parent { get; set; }

        protected override void OnLoadModel()
        {
            if (Model != null)
            {
                // DateTime.MinValue marks a tool that was never used, and Clear stores the same
                // value.
                if (Model.LastUsed == DateTime.MinValue)
                {
                    LastUsedString = "Never";
                }
                else
                {
                    // Gives the hour without a leading zero, minutes and an AM/PM designator, then
                    // month/day/four-digit year. The designator follows the current culture.
                    LastUsedString = Model.LastUsed.ToString("h:mmtt M/d/yyyy");
                }

                Favorite = Model.Favorite;
            }
        }

        public bool Favorite
        {
            get { return m_favorite; }
            // Notifies only on a real change, reusing the cached static event args.
            set { if (m_favorite != value) { m_favorite = value; RaisePropertyChanged(_favoriteArgs); } }
        }
        private static PropertyChangedEventArgs _favoriteArgs = ObservableHelper.CreateArgs<ToolViewModel>(x => x.Favorite);
        private bool m_favorite;

        public string LastUsedString
        {
            get { return m_lastUsedStr; }
            set { if (m_lastUsedStr != value) { m_lastUsedStr = value; RaisePropertyChanged(_lastUsedStrArgs); } }
        }
        private static PropertyChangedEventArgs _lastUsedStrArgs = ObservableHelper.CreateArgs<ToolViewModel>(x => x.LastUsedString);
        private string m_lastUsedStr;

        public void Save()
        {
            if (Model != null)
            {
                Model.Favorite = Favorite;
            }
        }

        [Command]
        public void Clear()
        {
            Model.LastUsed = DateTime.MinValue;
            Model.Uses = 0;
            LastUsedString = "Never";

            // The recent tools list is rebuilt only when a parent is set.
            if (Parent != null)
                Parent.Model.UpdateRecentTools(true);
        }
    }
}
