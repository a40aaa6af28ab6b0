using System;

namespace SELLELIN.valreNo.valreNoManager.Services
{
	/// <summary>
	/// What the view models ask of the main window: the current connection and a reconnect to a
	/// given address. MainWindow implements it.
	/// </summary>
	public interface IMainServices
	{
		bool IsConnected { get; }

		string ConnectedHost { get; }

		event EventHandler<EventArgs> ConnectionChanged;

		void Connect(string host, int port);

		void Reconnect(string addr, int port, string reason, TimeSpan duration, TimeSpan reconnectTime);
	}
}
