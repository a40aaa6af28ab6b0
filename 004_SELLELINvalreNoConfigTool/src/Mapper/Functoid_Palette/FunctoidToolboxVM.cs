using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Functoid_Palette
{
	/// <summary>
	/// ViewModel for a UI element showing a catagorized set of functoids that is used
	/// as the user interface for selecting functoids to use in the Mapper.
	/// </summary>
	public class FunctoidToolboxVM : ViewModelBase, IBusySignaller
	{
		// Model
		private UIConfig m_config;
		private IEditHandler m_editHandler;
		private Dispatcher m_dispatcher;
		private FunctoidPaletteVM m_userPalette;

		// Widget/UI state data
		private FunctoidPaletteVM m_selPal;

		/// <summary>
		/// Invoked when the palette starts or is busy performing a task. Can be used
		/// as a semaphore to prevent changing the palette to an invalid state.
		/// </summary>
		public event Action<string> Busy;

		/// <summary>
		/// Invoked when the be palette is no longer busy.
		/// </summary>
		public event Action Finished;

		/// <summary>
		/// Initializes a new instance of the <see cref="FunctoidToolboxVM"/> class.
		/// </summary>
		/// <param name="config">The configuration.</param>
		/// <param name="app">Edit handler used for sending commands to the SCCProxy service.</param>
		/// <param name="dispatcher">Used to invoke code on the UI thread.</param>
		public FunctoidToolboxVM(UIConfig config, IEditHandler app, Dispatcher dispatcher)
		{
			m_config = config;
			// Each handler subscribed here is removed in OnDispose. Subscribing one without
			// removing it there keeps this view model reachable from the config after it closes.
			m_config.UserFunctoidCreated += OnUserFunctoidCreated;
			m_config.UserFunctoidDeleted += OnUserFunctoidDeleted;
			m_config.UserFunctoidEdited += OnUserFunctoidEdited;
			m_editHandler = app;
			m_dispatcher = dispatcher;
			// DisposeOnClose makes closing the toolbox run OnDispose, which is where the config
			// event subscriptions are dropped.
			ClosableBehavior = new ClosableBehavior(this) { DisposeOnClose = true };
			NotifyBehavior = new NotifyBehavior(this);
			QueryBehavior = new QueryBehavior(this);
			List<FunctoidPaletteVM> list = new List<FunctoidPaletteVM>();
			foreach (var pal in FunctoidManager.Instance.FunctoidPalettes)
			{
				list.Add(new FunctoidPaletteVM(pal));
			}
			// The user palette is always built and appended last, after the shared palettes, so
			// the list is never empty and m_userPalette is the only palette the user functoid
			// events change.
			m_userPalette = new FunctoidPaletteVM(config.UserFunctoids);
			list.Add(m_userPalette);
			Palettes = list;
			// Because the user palette is always added, this check only guards against the list
			// being changed above. The first palette becomes selected, which is a shared palette
			// whenever FunctoidManager has any.
			if (list.Any())
			{
				SelectedPalette = list[0];
			}
			RegisterCommand(ApplicationCommands.Delete,
				param => DeleteFunctoid(),
				param => CanDeleteFunctoid());
		}

		/// <summary>
		/// Called when this instance is disposed, used to unsubscribe events.
		/// </summary>
		protected override void OnDispose()
		{
			m_config.UserFunctoidCreated -= OnUserFunctoidCreated;
			m_config.UserFunctoidDeleted -= OnUserFunctoidDeleted;
			m_config.UserFunctoidEdited -= OnUserFunctoidEdited;
			base.OnDispose();
		}

		private void OnUserFunctoidEdited(object sender, UserFunctoidArgs e)
		{
			m_userPalette.Update(e.FunctoidName);
		}

		private void OnUserFunctoidDeleted(object sender, UserFunctoidArgs e)
		{
			// First throws when no entry has this name, so a delete notice for a functoid that is
			// not in the user palette ends in an exception.
			var funcVM = m_userPalette.Functoids.First(func => func.TypeName == e.FunctoidName);
			// Whether the entry was selected is read before removal, because removal can leave the
			// selection pointing at an entry no longer in the list.
			bool selected = funcVM == m_userPalette.SelectedFunctoid;
			m_userPalette.Functoids.Remove(funcVM);
			if (selected)
			{
				// After a removal the selection moves to the first remaining entry, or to null
				// when the palette is now empty, so it never refers to a deleted functoid.
				if (m_userPalette.Functoids.Any())
				{
					m_userPalette.SelectedFunctoid = m_userPalette.Functoids.First();
				}
				else
				{
					m_userPalette.SelectedFunctoid = null;
				}
			}
		}

		private void OnUserFunctoidCreated(object sender, UserFunctoidArgs e)
		{
			FunctoidEntry entry = new FunctoidEntry(e.FunctoidName);
			// References are resolved against the current config before the entry is wrapped, and
			// the out result is discarded.
			entry.ResolveReferences(m_config, out _);
			m_userPalette.Functoids.Add(new FunctoidViewModel(null, entry));
		}

		#region UI Properties

		/// <summary>
		/// Gets the palettes.
		/// </summary>
		/// <value>The palettes.</value>
		public IEnumerable<FunctoidPaletteVM> Palettes { get; private set; }

		/// <summary>
		/// Gets or sets the selected palette.
		/// </summary>
		/// <value>The selected palette.</value>
		public FunctoidPaletteVM SelectedPalette
		{
			get => m_selPal;
			set
			{
				if (m_selPal != value)
				{
					m_selPal = value;
					OnPropertyChanged(nameof(SelectedPalette));
				}
			}
		}

		#endregion

		#region UI Helpers

		/// <summary>
		/// Launches the dialog for the user to confirm deleting the currently selected
		/// functoid. After confirming it will send the delete command to the Web Service.
		/// </summary>
		public void DeleteFunctoid()
		{
			// The command binding already checks CanDeleteFunctoid, but this method is public, so
			// the check is repeated for direct calls.
			if (!CanDeleteFunctoid())
			{
				return;
			}
			// The name is captured before the dialog opens and is passed as the context object, so
			// OnDeleteComplete still gets it if the selection changes while the command runs.
			string funcName = SelectedPalette.SelectedFunctoid.TypeName;
			if (QueryBehavior.QueryService.Query(SELLELIN.Tools.Services.QueryType.Warning, "Delete Functoid", $"Are you sure you want to delete the user functoid \"{funcName}\"?"))
			{
				// Busy is raised only after the user confirms. OnDeleteComplete raises the
				// matching Finished.
				Busy?.Invoke("Deleting user functoid...");
				DeleteUserFunctoidCommand cmd = new DeleteUserFunctoidCommand(m_config.ConfigVersion, funcName);
				m_editHandler.ExecuteCommandWithResolveReferences(cmd,
					OnDeleteComplete,
					m_dispatcher,
					funcName);
			}
		}

		/// <summary>
		/// Determines whether this instance can delete functoid.
		/// </summary>
		/// <returns><c>true</c> if this instance can delete functoid; otherwise, <c>false</c>.</returns>
		public bool CanDeleteFunctoid()
		{
			if (SelectedPalette is FunctoidPaletteVM palVM)
			{
				FunctoidViewModel funcVM = palVM.SelectedFunctoid;
				// Only functoids listed in the config's UserFunctoids can be deleted, so built-in
				// functoids in other palettes are always refused.
				return funcVM != null && funcVM.TypeName != null && m_config.UserFunctoids.ContainsKey(funcVM.TypeName);
			}
			return false;
		}

		/// <summary>
		/// Called when the delete command has completed.
		/// </summary>
		public void OnDeleteComplete(CommandResponse resp, Command cmd, object contextObj)
		{
			// Finished is raised first and on every outcome, so the Busy state never stays on
			// after a failure.
			Finished?.Invoke();
			if (!resp.WasSuccessful())
			{
				NotifyBehavior.OnNotify(false, "Delete Failed", "Failed to delete user functoid. " + resp.FailureReason);
			}
			// The nested list entry is removed whether or not the service reported success.
			string funcName = (string)contextObj;
			if (!string.IsNullOrEmpty(funcName) && m_config.ListOfNestedUserFunctoids.Contains(funcName))
			{
				m_config.ListOfNestedUserFunctoids.Remove(funcName);
			}
		}

		#endregion

	}
}
