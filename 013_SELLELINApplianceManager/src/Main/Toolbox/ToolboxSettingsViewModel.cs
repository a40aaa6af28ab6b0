/*
 * Edits the toolbox settings in a closable dialog: how many handy tools to show, which of three
 * modes picks them, and per-tool settings through wrapped tool view models. Loading copies the
 * count and mode from the toolbox, and the three mode flags behave like radio buttons. Save writes
 * everything back to the toolbox and asks it to refresh its recent-tool list, while Cancel only
 * closes.
 */
using MvvmPearls;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Toolbox;


namespace SELLELIN.ApplianceManager.Main.Toolbox
{
	public class ToolboxSettingsViewModel
		: ViewModel<IToolbox>
	{
		public ToolboxSettingsViewModel()
			:	base(null)
		{
			// Each tool record in the toolbox gets a ToolViewModel whose Parent is this view
			// model, and Save later walks these wrappers.
			WrapCollection<ToolViewModel, IToolRecord>(toolbox => toolbox.Tools, tool => tool.Parent = this);
			ClosableBehavior = new DefaultClosableBehavior();
			return;
		}

		protected override void OnLoadModel()
		{
			if (Model != null)
			{
				HandyTools = Model.HandyTools;
                switch (Model.HandyMode)
                {
                case HandyToolsMode.Recent:
                    ShowRecentTools = true;
                    break;
                case HandyToolsMode.HighestUses:
                    ShowUsedTools = true;
                    break;
                case HandyToolsMode.Favorites:
                    ShowFavoriteTools = true;
                    break;
                // Any other mode falls back to the highest-uses view.
                default:
                    ShowUsedTools = true;
                    break;
                }
            }

			return;
		}

		#region Properties
		public int HandyTools
		{
			get
			{
				return m_handyTools;
			}

			set
			{
				if (m_handyTools != value)
				{
					m_handyTools = value;
					RaisePropertyChanged(_handyToolsArgs);
				}

				return;
			}
		}
		private static System.ComponentModel.PropertyChangedEventArgs _handyToolsArgs =
			ObservableHelper.CreateArgs<ToolboxSettingsViewModel>(x => x.HandyTools);

		public bool ShowRecentTools
		{
			get
			{
				return m_recentTools;
			}

			set
			{
				if (m_recentTools != value)
				{
					m_recentTools = value;
					// Setting a flag to true clears the other two flags. Setting one to false
					// clears nothing, so all three can end up false. The nested setters do not
					// call back here, because they are being set to false.
					if (m_recentTools)
					{
						ShowUsedTools = false;
						ShowFavoriteTools = false;
					}

					RaisePropertyChanged(_recentToolsArgs);
				}

				return;
			}
		}
		private static System.ComponentModel.PropertyChangedEventArgs _recentToolsArgs =
			ObservableHelper.CreateArgs<ToolboxSettingsViewModel>(x => x.ShowRecentTools);

		public bool ShowUsedTools
		{
			get
			{
				return m_usedTools;
			}

			set
			{
				if (m_usedTools != value)
				{
					m_usedTools = value;
					if (m_usedTools)
					{
						ShowRecentTools = false;
						ShowFavoriteTools = false;
					}

					RaisePropertyChanged(_usedToolsArgs);
				}

				return;
			}
		}
		private static System.ComponentModel.PropertyChangedEventArgs _usedToolsArgs =
			ObservableHelper.CreateArgs<ToolboxSettingsViewModel>(x => x.ShowUsedTools);

		public bool ShowFavoriteTools
		{
			get
			{
				return m_favoriteTools;
			}

			set
			{
				if (m_favoriteTools != value)
				{
					m_favoriteTools = value;
					if (m_favoriteTools)
					{
						ShowRecentTools = false;
						ShowUsedTools = false;
					}

					RaisePropertyChanged(_favoriteToolsArgs);
				}

				return;
			}
		}
		private static System.ComponentModel.PropertyChangedEventArgs _favoriteToolsArgs =
			ObservableHelper.CreateArgs<ToolboxSettingsViewModel>(x => x.ShowFavoriteTools);
		#endregion

		#region Commands

		[Command]
		public void Save()
        {
			// The dialog is closed before anything is written, and it is closed even when there is
			// no model.
			this.ClosableBehavior.Close();
            if (Model == null)
            {
                return;
            }

            foreach (ToolViewModel tool in GetWrappedCollection("Tools"))
			{
				tool.Save();
			}

			Model.HandyTools = HandyTools;
			if (ShowRecentTools)
			{
				Model.HandyMode = HandyToolsMode.Recent;
			}
			else if (ShowUsedTools)
			{
                Model.HandyMode = HandyToolsMode.HighestUses;
			}
			else
			{
                Model.HandyMode = HandyToolsMode.Favorites;
			}

			Model.UpdateRecentTools(true);
			return;
        }

        [Command]
        public void Cancel()
        {
			this.ClosableBehavior.Close();
        }
		#endregion

		#region Members

		/// <summary>
		/// Backs HandyTools, whose setter raises a change notification only when the value differs.
		/// </summary>
		private int m_handyTools;
		private bool m_recentTools;
		private bool m_usedTools;
		private bool m_favoriteTools;
		#endregion
	}
}
