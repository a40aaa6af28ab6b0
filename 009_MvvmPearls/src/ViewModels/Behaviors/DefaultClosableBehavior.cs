using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmPearls.Commands;
using SELLELIN.Tools;

namespace MvvmPearls.ViewModels.Behaviors
{
	/// <summary>
	/// Abstracts out many of the simple properties and tasks for an IClosableBehavior.
	/// </summary>
	/// <remarks>
	/// This base allows a simple command to be exposed as well as implements an IsClosable property.
	/// For more extensive implementation needs, modify the logic below as needed.
	/// </remarks>
	public class DefaultClosableBehavior : ObservableUIObject, IClosableBehavior
	{
		/// <summary>
		/// The command to close this workspace.
		/// </summary>
		public ICommand CloseCommand
		{
			get
			{
				// Created once on first access. CanExecute reads IsClosable each time it is
				// queried.
				if (m_cmd == null)
					m_cmd = new DelegateCommand(Close, () => IsClosable);

				return m_cmd;
			}
		}
		private DelegateCommand m_cmd;


		/// <summary>
		/// Event to request the view to be closed.
		/// </summary>
		/// <remarks>
		/// Used when the ViewModel needs to close the view.
		/// </remarks>
		public event EventHandler RequestClose;

		/// <summary>
		/// Gets a value indicating whether the behavior can be closed or not.
		/// </summary>
		public bool IsClosable
		{
			get { return isClosable; }
			set
			{
				// PropertyChanged is raised on every set, even when the value is unchanged.
				isClosable = value;
				RaisePropertyChanged(isClosableArgs);
			}
		}
		private bool isClosable = true;


		/// <summary>
		/// Closes the behavior.
		/// </summary>
		/// <remarks>
		/// Just fires the close event.
		/// </remarks>
		public void Close()
		{
			try
			{
				// The check is needed because RequestClose is null until a handler subscribes.
				if (RequestClose != null)
					RequestClose(this, EventArgs.Empty);
			}
			catch
			{
				string err = "Error firing CloseWorkSpace event";
				Console.WriteLine(err);
			}
		}

		static DefaultClosableBehavior()
		{
			// The args are built once here and shared by every change notification, so no new
			// object is allocated per set.
			isClosableArgs = ObservableHelper.CreateArgs<DefaultClosableBehavior>(x => x.IsClosable);
		}

		private static PropertyChangedEventArgs isClosableArgs;
	}
}
